// Stand-in for Xamarin.Android's Android.Content.PM.ScreenOrientation (android:screenOrientation).
namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}

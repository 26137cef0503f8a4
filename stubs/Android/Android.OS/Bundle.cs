// Stand-in for Xamarin.Android's Android.OS.Bundle: the saved state an activity is created with.
// Nothing is saved here, so the device creates activities with none (null), as on a first launch.
namespace Android.OS
{
    public class Bundle
    {
    }
}

/*
 * Android launcher activity that starts Xamarin.Forms and loads the shared App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace alvaza.Droid
{
    /// <summary>
    /// The listed configuration changes keep the activity alive, so App is not rebuilt on rotation
    /// or resize.
    /// </summary>
    [Activity(Label = "alvaza", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Init must come before new App(), whose constructor already builds pages.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}

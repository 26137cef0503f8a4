// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts a
// Xamarin.Forms application. LoadApplication puts the application on the screen (AppPlatform), the
// first start sends Application.OnStart, and the back key goes to the pages before it leaves the app.
using System;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;
        private bool _started;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init() before LoadApplication.");
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            AppPlatform.Attach(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_started)
            {
                _started = true;
                _application.SendStart();
            }
        }

        public override void OnBackPressed()
        {
            if (AppPlatform.Current != null && AppPlatform.Current.Activity == this && AppPlatform.Current.SendBackPressed())
                return;
            base.OnBackPressed();
        }
    }
}

// Stand-in for Xamarin.Forms.Platform.Android's Forms class (namespace Xamarin.Forms, as in the real
// platform assembly): Init gives Xamarin.Forms its platform services and system resources.
using System;
using System.Threading;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Must run on the app's main thread: the thread and its SynchronizationContext become the
        /// main thread of Xamarin.Forms (Device.BeginInvokeOnMainThread posts to it).
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));

            var mainContext = SynchronizationContext.Current;
            if (mainContext == null)
                throw new InvalidOperationException(
                    "Forms.Init must be called on the main thread, which runs a SynchronizationContext.");

            Device.PlatformServices = new AndroidPlatformServices(activity, mainContext, Thread.CurrentThread);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();

            IsInitialized = true;
        }
    }
}

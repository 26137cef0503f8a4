// Part of the stand-in for Xamarin.Forms' Android platform: the platform services Xamarin.Forms runs
// on (Device.PlatformServices). The main thread is the thread Forms.Init ran on; its
// SynchronizationContext takes what is begun on the main thread, and timers call back there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly global::Android.App.Activity _activity;
        private readonly SynchronizationContext _mainContext;
        private readonly Thread _mainThread;
        // Running timers are kept here so that nothing collects them before they stop.
        private readonly HashSet<Timer> _timers = new HashSet<Timer>();

        public AndroidPlatformServices(global::Android.App.Activity activity, SynchronizationContext mainContext, Thread mainThread)
        {
            _activity = activity;
            _mainContext = mainContext;
            _mainThread = mainThread;

            // The app's assemblies are loaded now, so that GetAssemblies (DependencyService's
            // [assembly: Dependency] scan among others) finds them all.
            foreach (var reference in activity.GetType().Assembly.GetReferencedAssemblies())
            {
                try
                {
                    Assembly.Load(reference);
                }
                catch (IOException)
                {
                }
            }
        }

        public bool IsInvokeRequired => Thread.CurrentThread != _mainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// This stub always reports Light; the Xamarin.Forms Android platform follows the device's
        /// night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            _mainContext.Post(state => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new MainThreadTicker(this);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic).ToArray();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Android's text sizes in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (uri.IsFile)
                return File.OpenRead(uri.LocalPath);
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // This stub stores files in a folder under the temporary path, whereas Xamarin.Forms
            // on Android uses the app's own isolated storage.
            return new AppStorageFile(Path.Combine(Path.GetTempPath(), "alvaza-device", "files"));
        }

        /// <summary>
        /// The body is empty, so opening a URI does nothing here; on Android, Xamarin.Forms starts
        /// an activity that views the URI.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
        }

        /// <summary>
        /// Calls back on the main thread after each interval until the callback returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(state =>
            {
                BeginInvokeOnMainThread(() =>
                {
                    bool again;
                    try
                    {
                        again = callback();
                    }
                    catch
                    {
                        Stop(timer);
                        throw;
                    }
                    if (again)
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        Stop(timer);
                });
            });
            lock (_timers)
                _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        private void Stop(Timer timer)
        {
            lock (_timers)
                _timers.Remove(timer);
            timer.Dispose();
        }

        public void QuitApplication()
        {
            _activity.Finish();
        }

        /// <summary>
        /// No native view measures anything here.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // This stub always returns a zero size, while the Android platform measures the view's
            // native renderer.
            return new SizeRequest(Size.Zero);
        }

        /// <summary>
        /// Animation frames, sent on the main thread about 60 times a second while enabled.
        /// </summary>
        private sealed class MainThreadTicker : Ticker
        {
            private readonly AndroidPlatformServices _services;
            private Timer _timer;

            public MainThreadTicker(AndroidPlatformServices services)
            {
                _services = services;
            }

            protected override void EnableTimer()
            {
                _timer?.Dispose();
                // This stub fires on a fixed 16 ms timer, whereas the Android ticker is driven by
                // the system's animation frames.
                _timer = new Timer(state => _services.BeginInvokeOnMainThread(() => SendSignals(-1)), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}

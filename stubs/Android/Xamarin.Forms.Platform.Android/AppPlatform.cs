// Part of the stand-in for Xamarin.Forms' Android platform: what the real platform's renderers and
// popup manager do for an application on the screen, without drawing anything. It holds the modal
// pages (Application.NavigationProxy's platform navigation), makes the pages platform-enabled, sends
// Appearing/Disappearing as the page on the screen changes, and hands the system dialogs that pages
// ask for (alerts, action sheets, prompts) to whoever plays the system (the device).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class AppPlatform : INavigation
    {
        private readonly List<Page> _modals = new List<Page>();
        private IReadOnlyList<Page> _shownOverlays = Array.Empty<Page>();
        private Page _shownPage;
        private bool _refreshing;
        private bool _refreshAgain;
        private bool _detached;

        private AppPlatform(global::Android.App.Activity activity, Application application)
        {
            Activity = activity;
            Application = application;
        }

        /// <summary>
        /// The platform of the application loaded last.
        /// </summary>
        public static AppPlatform Current { get; private set; }

        /// <summary>
        /// Pages shown over everything else, oldest first (popups): set by the device, which knows
        /// the popup library. They appear and disappear as they come and go; the page beneath
        /// stays shown, as a popup window does not hide the activity's page.
        /// </summary>
        public static Func<IReadOnlyList<Page>> OverlayPages { get; set; }

        public static event EventHandler<AlertArguments> AlertRequested;

        public static event EventHandler<ActionSheetArguments> ActionSheetRequested;

        public static event EventHandler<PromptArguments> PromptRequested;

        public global::Android.App.Activity Activity { get; }

        public Application Application { get; }

        /// <summary>
        /// The page on the screen beneath any popup: the top modal page, else the main page, each
        /// down to the current page of its tabs and navigation stack.
        /// </summary>
        public Page CurrentPage => _shownPage;

        /// <summary>
        /// What a person sees: the top popup if one is open, else CurrentPage.
        /// </summary>
        public Page ShownPage => Overlays().LastOrDefault() ?? _shownPage;

        public IReadOnlyList<Page> ModalStack => _modals.ToArray();

        IReadOnlyList<Page> INavigation.NavigationStack => Array.Empty<Page>();

        internal static void Attach(global::Android.App.Activity activity, Application application)
        {
            Current?.Detach();
            var platform = new AppPlatform(activity, application);
            Current = platform;

            application.NavigationProxy.Inner = platform;
            application.PropertyChanged += platform.OnApplicationPropertyChanged;
            MessagingCenter.Subscribe<Page, AlertArguments>(platform, Page.AlertSignalName,
                (page, args) => platform.Show(() => AlertRequested?.Invoke(page, args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(platform, Page.ActionSheetSignalName,
                (page, args) => platform.Show(() => ActionSheetRequested?.Invoke(page, args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(platform, Page.PromptSignalName,
                (page, args) => platform.Show(() => PromptRequested?.Invoke(page, args)));

            platform.Refresh();
        }

        private void Detach()
        {
            _detached = true;
            Application.PropertyChanged -= OnApplicationPropertyChanged;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            if (Application.NavigationProxy.Inner == this)
                Application.NavigationProxy.Inner = null;
        }

        /// <summary>
        /// Dialogs are shown from the main thread, whatever thread asked for them.
        /// </summary>
        private void Show(Action show)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(show);
            else
                show();
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage))
                return;
            // A new main page replaces everything on the screen, modal pages included.
            _modals.Clear();
            Refresh();
        }

        /// <summary>
        /// Brings the platform in line with the pages: every page on the screen or in a stack is
        /// platform-enabled (so that its pending alerts are sent), popups that came or went appear
        /// or disappear, and if the page on the screen changed, the old one disappears and the new
        /// one appears. The device calls this after each piece of main-thread work.
        /// </summary>
        public void Refresh()
        {
            if (_detached)
                return;
            if (_refreshing)
            {
                _refreshAgain = true;
                return;
            }

            _refreshing = true;
            try
            {
                for (var pass = 0; pass < 20; pass++)
                {
                    _refreshAgain = false;

                    var overlays = Overlays();
                    foreach (var page in AllPages().Concat(overlays))
                    {
                        if (!page.IsPlatformEnabled)
                            page.IsPlatformEnabled = true;
                    }

                    var shown = Leaf(_modals.LastOrDefault() ?? Application.MainPage);
                    if (shown != _shownPage)
                    {
                        var old = _shownPage;
                        _shownPage = shown;
                        old?.SendDisappearing();
                        shown?.SendAppearing();
                    }

                    var gone = _shownOverlays.Where(page => !overlays.Contains(page)).ToList();
                    var come = overlays.Where(page => !_shownOverlays.Contains(page)).ToList();
                    _shownOverlays = overlays;
                    foreach (var page in gone)
                        page.SendDisappearing();
                    foreach (var page in come)
                        page.SendAppearing();

                    if (!_refreshAgain)
                        break;
                }
            }
            finally
            {
                _refreshing = false;
            }
        }

        /// <summary>
        /// The back key: the top modal page handles it or is closed; else the main page handles
        /// it (a navigation page pops). False when nothing handled it, so the app is left.
        /// </summary>
        internal bool SendBackPressed()
        {
            if (_modals.Count > 0)
            {
                var top = _modals[_modals.Count - 1];
                if (!top.SendBackButtonPressed())
                    Application.NavigationProxy.PopModalAsync();
                return true;
            }
            return Application.MainPage?.SendBackButtonPressed() ?? false;
        }

        private static IReadOnlyList<Page> Overlays()
        {
            return OverlayPages?.Invoke() ?? Array.Empty<Page>();
        }

        private IEnumerable<Page> AllPages()
        {
            var pages = new List<Page>();
            Collect(Application.MainPage, pages);
            foreach (var modal in _modals)
                Collect(modal, pages);
            return pages;
        }

        private static void Collect(Page page, List<Page> pages)
        {
            if (page == null || pages.Contains(page))
                return;
            pages.Add(page);
            switch (page)
            {
                case NavigationPage navigationPage:
                    foreach (var child in navigationPage.Navigation.NavigationStack)
                        Collect(child, pages);
                    break;
                case MultiPage<Page> multiPage:
                    foreach (var child in multiPage.Children)
                        Collect(child, pages);
                    break;
            }
        }

        /// <summary>
        /// The page a container shows, down to a page that is not a container.
        /// </summary>
        public static Page Leaf(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigationPage when navigationPage.CurrentPage != null:
                        page = navigationPage.CurrentPage;
                        continue;
                    case MultiPage<Page> multiPage when multiPage.CurrentPage != null:
                        page = multiPage.CurrentPage;
                        continue;
                    default:
                        return page;
                }
            }
        }

        Task INavigation.PushModalAsync(Page modal) => ((INavigation)this).PushModalAsync(modal, true);

        Task INavigation.PushModalAsync(Page modal, bool animated)
        {
            _modals.Add(modal);
            Refresh();
            return Task.CompletedTask;
        }

        Task<Page> INavigation.PopModalAsync() => ((INavigation)this).PopModalAsync(true);

        Task<Page> INavigation.PopModalAsync(bool animated)
        {
            if (_modals.Count == 0)
                throw new InvalidOperationException("There is no modal page to pop.");
            var modal = _modals[_modals.Count - 1];
            _modals.RemoveAt(_modals.Count - 1);
            Refresh();
            return Task.FromResult(modal);
        }

        private static Exception NotGlobal() =>
            new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        void INavigation.InsertPageBefore(Page page, Page before) => throw NotGlobal();

        Task<Page> INavigation.PopAsync() => throw NotGlobal();

        Task<Page> INavigation.PopAsync(bool animated) => throw NotGlobal();

        Task INavigation.PopToRootAsync() => throw NotGlobal();

        Task INavigation.PopToRootAsync(bool animated) => throw NotGlobal();

        Task INavigation.PushAsync(Page page) => throw NotGlobal();

        Task INavigation.PushAsync(Page page, bool animated) => throw NotGlobal();

        void INavigation.RemovePage(Page page) => throw NotGlobal();
    }
}

// The device that plays an Android phone with the app installed: it launches the app's MainLauncher
// activity on its main thread, shows the screen (Screen), lets a person (or a test) tap, type, pick,
// set, select, swipe, switch tabs, go back, pull to refresh and answer the system's dialogs, sets
// what a person sets on a phone (its location, permissions), and reports what leaves the app
// (opened addresses, composed e-mails, received push notifications, the settings page). One phone
// runs at a time: Xamarin.Forms' application and platform are process-wide.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Plugin.FirebasePushNotification;
using Plugin.Media;
using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
    public sealed class Phone : IDisposable
    {
        private readonly object _gate = new object();
        private readonly List<Dialog> _dialogs = new List<Dialog>();
        private readonly ItemViews _itemViews = new ItemViews();
        private readonly ConditionalWeakTable<IReactiveCommand, ExecutionWatch> _commandWatches = new ConditionalWeakTable<IReactiveCommand, ExecutionWatch>();
        private MainLooper _looper;
        private Activity _activity;
        private long _timerBaseline;
        private long _timerCount = -1;
        private DateTime _timerCountSince;
        private bool _disposed;

        public Phone()
        {
            QuietPeriod = TimeSpan.FromMilliseconds(150);
            DefaultTimeout = TimeSpan.FromSeconds(15);
        }

        /// <summary>
        /// The phone that runs now (the last one launched and not disposed).
        /// </summary>
        public static Phone Current { get; private set; }

        /// <summary>
        /// Every line the phone reports: what leaves the app, crashes, the app closing.
        /// </summary>
        public event Action<string> Output;

        /// <summary>
        /// How long nothing must happen for the app to count as idle.
        /// </summary>
        public TimeSpan QuietPeriod { get; }

        public TimeSpan DefaultTimeout { get; }

        /// <summary>
        /// When true (the default), each action waits until the app is idle before it returns.
        /// </summary>
        public bool WaitAfterActions { get; } = true;

        /// <summary>
        /// The installed package and version, from the app's AndroidManifest.xml.
        /// </summary>
        private string PackageName { get; set; } = "alvaza";

        public IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                lock (_gate)
                    return _dialogs.ToArray();
            }
        }

        /// <summary>
        /// The dialog on top, waiting for an answer; null if none.
        /// </summary>
        public Dialog Dialog => Dialogs.LastOrDefault();

        public IReadOnlyList<string> OpenedUris => EssentialsDevice.OpenedUris;

        public IReadOnlyList<EmailMessage> Emails => EssentialsDevice.ComposedEmails;

        public int SettingsOpenedCount => EssentialsDevice.SettingsOpenedCount;

        public IReadOnlyList<IDictionary<string, object>> Notifications =>
            (CrossFirebasePushNotification.Current as FirebasePushNotificationManager)?.ReceivedNotifications
            ?? Array.Empty<IDictionary<string, object>>();

        /// <summary>
        /// Creates a phone, launches the app on it and waits until the app is idle.
        /// </summary>
        public static Phone Start(Action<string> output = null)
        {
            var phone = new Phone();
            if (output != null)
                phone.Output += output;
            phone.Launch();
            return phone;
        }

        /// <summary>
        /// Launches the app as Android does: finds the activity marked MainLauncher in the
        /// alvaza.Android assembly, creates it on the main thread, then onCreate and onStart.
        /// A phone already running is switched off first. After the app was left (back on its
        /// first page), this launches it again: a new activity and a new App, as Android does.
        /// </summary>
        public void Launch()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(Phone));
            if (Current != null && Current != this)
                Current.Dispose();
            Current = this;
            if (_activity != null && !_activity.IsFinishing)
            {
                // Launching an app that is open brings it to the front.
                WaitUntilIdle();
                return;
            }

            if (_looper == null)
            {
                _looper = new MainLooper();
                _looper.UnhandledException += Crash;
                _looper.AfterEachItem = () =>
                {
                    var platform = AppPlatform.Current;
                    if (platform == null || platform.Activity != _activity)
                        return;
                    platform.Refresh();
                    ShowMaps(platform.ShownPage);
                };
                // A new phone runs a new app process: nothing the last one attached to the push
                // plugin survives.
                (CrossFirebasePushNotification.Current as FirebasePushNotificationManager)?.ClearHandlers();
                Attach();
            }

            ReadManifest();
            var activityType = FindLauncherActivity();
            _timerBaseline = Timer.ActiveCount;

            _looper.Invoke(() =>
            {
                _activity = (Activity)Activator.CreateInstance(activityType);
                _activity.Finished += (sender, e) =>
                {
                    if (sender == _activity)
                        Report(">> the app closed (the home screen shows)");
                };
                _activity.PerformCreate(null);
                _activity.PerformStart();
            });
            WaitUntilIdle();
        }

        private void Attach()
        {
            var mainThreadScheduler = new SynchronizationContextScheduler(_looper, true);
            RxApp.MainThreadScheduler = mainThreadScheduler;
            // Under a test runner ReactiveUI keeps this per thread; the app reads it on its main thread.
            _looper.Invoke(() => RxApp.MainThreadScheduler = mainThreadScheduler);
            RxApp.DefaultExceptionHandler = Observer.Create<Exception>(Crash);

            AppPlatform.OverlayPages = () => PopupNavigation.Instance.PopupStack;
            AppPlatform.AlertRequested += OnAlert;
            AppPlatform.ActionSheetRequested += OnActionSheet;
            AppPlatform.PromptRequested += OnPrompt;
            EssentialsDevice.PermissionRequested = AskPermission;
            EssentialsDevice.UriOpened += OnUriOpened;
            EssentialsDevice.EmailComposed += OnEmail;
            EssentialsDevice.SettingsOpened += OnSettings;
            MediaImplementation.PhotoRequested = AskPhoto;
            CrossFirebasePushNotification.Current.OnNotificationReceived += OnNotification;
        }

        private void Detach()
        {
            AppPlatform.AlertRequested -= OnAlert;
            AppPlatform.ActionSheetRequested -= OnActionSheet;
            AppPlatform.PromptRequested -= OnPrompt;
            EssentialsDevice.UriOpened -= OnUriOpened;
            EssentialsDevice.EmailComposed -= OnEmail;
            EssentialsDevice.SettingsOpened -= OnSettings;
            CrossFirebasePushNotification.Current.OnNotificationReceived -= OnNotification;
            if (EssentialsDevice.PermissionRequested == (Func<string, Task<bool>>)AskPermission)
                EssentialsDevice.PermissionRequested = null;
            if (MediaImplementation.PhotoRequested == (Func<MediaRequest, Task<string>>)AskPhoto)
                MediaImplementation.PhotoRequested = null;
        }

        /// <summary>
        /// Switches the phone off: the main thread stops; pending dialogs are dropped.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            Detach();
            _looper?.Dispose();
            if (Current == this)
                Current = null;
        }

        /// <summary>
        /// What a map's renderer does once the map is on the screen: the map shows the default
        /// camera's region (the whole world) until the app moves it, and reports that region.
        /// </summary>
        private static void ShowMaps(Element element)
        {
            switch (element)
            {
                case null:
                    return;
                case VisualElement visual when !visual.IsVisible:
                    return;
                case Map map:
                    if (map.VisibleRegion == null)
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(0, 0), Distance.FromKilometers(10000)));
                    return;
                case ContentPage page:
                    ShowMaps(page.Content);
                    return;
                case ContentView view:
                    ShowMaps(view.Content);
                    return;
                case ScrollView scrollView:
                    ShowMaps(scrollView.Content);
                    return;
                case Layout layout:
                    foreach (var child in ((IElementController)layout).LogicalChildren.ToArray())
                        ShowMaps(child);
                    return;
            }
        }

        private void ReadManifest()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (!File.Exists(path))
                return;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(path).Root;
            PackageName = (string)manifest?.Attribute("package") ?? PackageName;
            var version = (string)manifest?.Attribute(android + "versionName");
            if (!string.IsNullOrEmpty(version))
                EssentialsDevice.AppVersion = version;
        }

        private static Type FindLauncherActivity()
        {
            var assembly = Assembly.Load("alvaza.Android");
            var activities = assembly.GetTypes()
                .Where(type => typeof(Activity).IsAssignableFrom(type) && !type.IsAbstract)
                .Where(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                .ToList();
            if (activities.Count != 1)
                throw new InvalidOperationException($"alvaza.Android has {activities.Count} activities marked MainLauncher = true; Android needs one.");
            return activities[0];
        }

        // ---------------------------------------------------------------- what leaves the app

        private void Report(string line)
        {
            Output?.Invoke(line);
        }

        private void Crash(Exception exception)
        {
            Report("!! the app crashed: " + exception);
        }

        private void OnUriOpened(string uri) => Report(">> opened " + uri);

        private void OnSettings() => Report($">> the system's settings page for {PackageName} opened");

        private void OnEmail(EmailMessage message)
        {
            var body = (message.Body ?? string.Empty).Replace("\r", string.Empty).TrimEnd().Replace("\n", "\n     ");
            Report($">> e-mail composed to {string.Join(", ", message.To ?? new List<string>())}\n   subject: {message.Subject}\n   body:\n     {body}");
        }

        private void OnNotification(object sender, FirebasePushNotificationDataEventArgs e)
        {
            var count = Notifications.Count;
            var data = e.Data == null ? string.Empty : string.Join(", ", e.Data.Select(pair => $"{pair.Key}={pair.Value}"));
            Report($">> push notification {count} received: {data}");
        }

        // ---------------------------------------------------------------- dialogs

        private void Push(Dialog dialog)
        {
            lock (_gate)
                _dialogs.Add(dialog);
        }

        private void OnAlert(object sender, AlertArguments args) => Push(new AlertDialog(args));

        private void OnActionSheet(object sender, ActionSheetArguments args) => Push(new ActionSheetDialog(args));

        private void OnPrompt(object sender, PromptArguments args) => Push(new PromptDialog(args));

        private Task<bool> AskPermission(string permission)
        {
            var dialog = new PermissionDialog(permission);
            Push(dialog);
            return dialog.Result;
        }

        private Task<string> AskPhoto(MediaRequest request)
        {
            var dialog = new PhotoDialog(request);
            Push(dialog);
            return dialog.Result;
        }

        /// <summary>
        /// Answers the dialog on top: a button's number or text (alerts, action sheets), the text
        /// (prompts; empty cancels), allow/deny (permissions), an image file's path (camera,
        /// gallery; empty cancels).
        /// </summary>
        public void Answer(string answer)
        {
            _looper.Invoke(() =>
            {
                var dialog = Dialog ?? throw new InvalidOperationException("No dialog is waiting for an answer.");
                dialog.Answer(answer);
                lock (_gate)
                    _dialogs.Remove(dialog);
            });
            AfterAction();
        }

        // ---------------------------------------------------------------- the screen

        /// <summary>
        /// What is on the screen now.
        /// </summary>
        public Screen Screen => _looper.Invoke(() => new ScreenReader(_itemViews).Read(Dialogs));

        public string ScreenText => Screen.ToString();

        /// <summary>
        /// The page a person sees (the top popup, else the top modal, else the current tab's page).
        /// </summary>
        public Page ShownPage => _looper.Invoke(() => AppPlatform.Current?.ShownPage);

        /// <summary>
        /// Finds a control on the current screen by number or label (see Screen.Find).
        /// </summary>
        public ScreenControl Find(string target) => Screen.Find(target);

        /// <summary>
        /// Runs code on the app's main thread (to read or change the app's objects).
        /// </summary>
        public T OnMainThread<T>(Func<T> function) => _looper.Invoke(function);

        public void OnMainThread(Action action) => _looper.Invoke(action);

        // ---------------------------------------------------------------- actions

        /// <summary>
        /// A finger's tap: a button, image button, toolbar item, tap gesture, tab, list item
        /// (selects it), map pin, switch or check box (toggles it).
        /// </summary>
        public void Tap(string target) => Act(target, control => control.IsTappable, TapControl);

        /// <summary>
        /// Types into an entry or editor: its text becomes the given text.
        /// </summary>
        public void Type(string target, string text) => Act(target,
            control => control.Kind == ControlKind.Entry || control.Kind == ControlKind.Editor,
            control => TypeInto(control, text));

        public void Type(int index, string text) => Type(index.ToString(CultureInfo.InvariantCulture), text);

        /// <summary>
        /// Chooses an item of a picker, by its number (from 1) or text.
        /// </summary>
        public void Pick(string target, string option) => Act(target,
            control => control.Kind == ControlKind.Picker,
            control => PickIn(control, option));

        /// <summary>
        /// Sets a slider (a number), switch or check box (on/off), date (yyyy-MM-dd), entry (text),
        /// picker (item), carousel (position from 1) or map (latitude longitude [radius km]).
        /// </summary>
        public void Set(string target, string value) => Act(target,
            control => control.Kind != ControlKind.Label && control.Kind != ControlKind.Button,
            control => SetValue(control, value));

        /// <summary>
        /// Selects a list's item as a finger does (sets SelectedItem, or toggles it in a multiple
        /// selection). The target is the item (its number or text).
        /// </summary>
        public void Select(string item) => Act(item, control => control.Kind == ControlKind.Item, SelectItem);

        /// <summary>
        /// Swipes a list item open and taps one of its swipe items (number from 1, or text).
        /// For a carousel: next, previous or a position from 1. For a swipe gesture: its direction.
        /// </summary>
        public void Swipe(string target, string swipeItem) => Act(target,
            control => control.Kind == ControlKind.Item || control.Kind == ControlKind.Carousel || control.Kind == ControlKind.SwipeGesture,
            control => SwipeControl(control, swipeItem));

        /// <summary>
        /// Scrolls a list to its top ("up") or its end ("down"), as far as the list goes: the
        /// list reports the scroll, and near its end that the remaining items threshold was reached.
        /// </summary>
        public void Scroll(string list, string direction) => Act(list,
            control => control.Kind == ControlKind.List || control.Kind == ControlKind.Item,
            control => ScrollList(control, direction));

        /// <summary>
        /// Switches to a tab by its title or number among the tabs (from 1).
        /// </summary>
        public void SwitchTab(string tab)
        {
            var tabs = Screen.Controls.Where(control => control.Kind == ControlKind.Tab).ToList();
            if (int.TryParse(tab, out var number) && number >= 1 && number <= tabs.Count && !tabs.Any(t => t.Label == tab))
                tab = tabs[number - 1].Index.ToString(CultureInfo.InvariantCulture);
            Act(tab, control => control.Kind == ControlKind.Tab, TapControl);
        }

        /// <summary>
        /// Pull to refresh: the refresh view given (or the first on the screen); a page without
        /// one but with a downward swipe gesture gets that swipe.
        /// </summary>
        public void Refresh(string target = null)
        {
            if (target == null)
            {
                var screen = Screen;
                var control = screen.Controls.FirstOrDefault(c => c.Kind == ControlKind.Refresh)
                              ?? screen.Controls.FirstOrDefault(c => c.Kind == ControlKind.SwipeGesture && ((SwipeGestureRecognizer)c.Gesture).Direction.HasFlag(SwipeDirection.Down))
                              ?? throw new ArgumentException("Nothing on the screen refreshes.");
                target = control.Index.ToString(CultureInfo.InvariantCulture);
            }
            Act(target, control => control.Kind == ControlKind.Refresh || control.Kind == ControlKind.SwipeGesture, control =>
            {
                if (control.Kind == ControlKind.SwipeGesture)
                {
                    SwipeControl(control, "down");
                    return;
                }
                var refreshView = (RefreshView)control.Element;
                if (!refreshView.IsEnabled || refreshView.IsRefreshing)
                    return;
                SetFromUser(refreshView, RefreshView.IsRefreshingProperty, true);
            });
        }

        /// <summary>
        /// The back key: closes the dialog on top (cancelling it), else the top popup, else goes
        /// back in the app (the top modal page, the navigation stack), else leaves the app.
        /// </summary>
        public void Back()
        {
            _looper.Invoke(() =>
            {
                var dialog = Dialog;
                if (dialog != null)
                {
                    dialog.Dismiss();
                    lock (_gate)
                        _dialogs.Remove(dialog);
                    return;
                }

                var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
                if (popup != null)
                {
                    // As the popup library's back handling: the popup may keep itself open by
                    // handling the key; else it closes. (Page's own handling, meant for modal
                    // pages, is not asked.)
                    var handler = popup.GetType().GetMethod("OnBackButtonPressed", BindingFlags.NonPublic | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
                    var handled = handler != null && handler.DeclaringType != typeof(Page) && popup.SendBackButtonPressed();
                    if (!handled)
                        PopupNavigation.Instance.PopAsync();
                    return;
                }

                if (_activity == null || _activity.IsFinishing)
                    throw new InvalidOperationException("The app is not open.");
                _activity.OnBackPressed();
            });
            AfterAction();
        }

        /// <summary>
        /// Sets where the phone is (its location fix).
        /// </summary>
        public void SetLocation(double latitude, double longitude)
        {
            EssentialsDevice.Location = new Location(latitude, longitude);
            Report($"-- the phone is at {ScreenReader.Number(latitude)}, {ScreenReader.Number(longitude)}");
        }

        /// <summary>
        /// The phone loses its location fix.
        /// </summary>
        public void ClearLocation()
        {
            EssentialsDevice.Location = null;
            Report("-- the phone has no location");
        }

        /// <summary>
        /// What a person sets in the system's settings: the location permission granted or not.
        /// </summary>
        public void SetLocationPermission(bool granted)
        {
            EssentialsDevice.SetPermission(nameof(Permissions.LocationWhenInUse), granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            Report("-- location permission " + (granted ? "granted" : "denied"));
        }

        /// <summary>
        /// Taps a received push notification (number from 1; the newest by default): the app
        /// is told it was opened.
        /// </summary>
        public void OpenNotification(int number = 0)
        {
            var notifications = Notifications;
            if (notifications.Count == 0)
                throw new InvalidOperationException("No push notification was received.");
            if (number == 0)
                number = notifications.Count;
            if (number < 1 || number > notifications.Count)
                throw new ArgumentOutOfRangeException(nameof(number), $"There are {notifications.Count} notifications.");
            var manager = (FirebasePushNotificationManager)CrossFirebasePushNotification.Current;
            _looper.Invoke(() => manager.OpenNotification(notifications[number - 1]));
            AfterAction();
        }

        // ---------------------------------------------------------------- waiting

        /// <summary>
        /// Waits until the app is idle: nothing queued or running on the main thread, no async
        /// void method or ReactiveCommand of a shown page model running (unless a dialog waits for
        /// the person), no thread pool work queued and no timer pending (a throttle, a delay), all
        /// for QuietPeriod. Returns false if that did not happen within the timeout.
        /// </summary>
        public bool WaitUntilIdle(TimeSpan? timeout = null)
        {
            if (_looper.IsCurrent)
                throw new InvalidOperationException("Waiting on the main thread would block the app.");
            var deadline = DateTime.UtcNow + (timeout ?? DefaultTimeout);
            DateTime? quietSince = null;
            while (true)
            {
                var now = DateTime.UtcNow;
                if (IsIdle())
                {
                    quietSince = quietSince ?? now;
                    if (now - quietSince.Value >= QuietPeriod)
                        return true;
                }
                else
                {
                    quietSince = null;
                }
                if (now > deadline)
                    return false;
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Waits until the screen satisfies the condition; throws TimeoutException (with the
        /// screen) when it does not within the timeout.
        /// </summary>
        public Screen WaitUntil(Func<Screen, bool> condition, TimeSpan? timeout = null)
        {
            var deadline = DateTime.UtcNow + (timeout ?? DefaultTimeout);
            while (true)
            {
                var screen = Screen;
                if (condition(screen))
                    return screen;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The screen did not get there in time. It shows:\n" + screen);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits until the condition, evaluated on the main thread, holds; throws TimeoutException
        /// when it does not within the timeout.
        /// </summary>
        public void WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            var deadline = DateTime.UtcNow + (timeout ?? DefaultTimeout);
            while (!_looper.Invoke(condition))
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The condition did not hold in time. The screen shows:\n" + ScreenText);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits until the screen (a label, a control's text or value, or the title) contains the text.
        /// </summary>
        public Screen WaitFor(string text, TimeSpan? timeout = null) => WaitUntil(screen => screen.Contains(text), timeout);

        /// <summary>
        /// Waits until a dialog waits for the person and returns it.
        /// </summary>
        public Dialog WaitForDialog(TimeSpan? timeout = null) => WaitUntil(screen => screen.Dialog != null, timeout).Dialog;

        private bool IsIdle()
        {
            if (_looper.IsBusy || ThreadPool.PendingWorkItemCount > 0)
                return false;
            if (!TimersSettled())
                return false;
            if (Dialog != null)
                return true;
            return _looper.AsyncOperations <= 0 && !AnyCommandExecuting();
        }

        /// <summary>
        /// No timer pending beyond those running when the app started. A count that stays put for
        /// two seconds is taken as the new normal (a timer that repeats for good).
        /// </summary>
        private bool TimersSettled()
        {
            var count = Timer.ActiveCount;
            var now = DateTime.UtcNow;
            if (count != _timerCount)
            {
                _timerCount = count;
                _timerCountSince = now;
            }
            if (count < _timerBaseline || now - _timerCountSince > TimeSpan.FromSeconds(2))
                _timerBaseline = count;
            return count <= _timerBaseline;
        }

        private bool AnyCommandExecuting()
        {
            try
            {
                var models = _looper.Invoke(() => AllPages().Select(page => page.BindingContext).Where(model => model != null).Distinct().ToList());
                foreach (var model in models)
                {
                    foreach (var property in model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (!typeof(IReactiveCommand).IsAssignableFrom(property.PropertyType) || property.GetIndexParameters().Length > 0)
                            continue;
                        if (property.GetValue(model) is IReactiveCommand command && _commandWatches.GetValue(command, c => new ExecutionWatch(c)).IsExecuting)
                            return true;
                    }
                }
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        private static IEnumerable<Page> AllPages()
        {
            var platform = AppPlatform.Current;
            if (platform == null)
                return Array.Empty<Page>();
            var pages = new List<Page>();
            void Collect(Page page)
            {
                if (page == null || pages.Contains(page))
                    return;
                pages.Add(page);
                switch (page)
                {
                    case NavigationPage navigation:
                        foreach (var child in navigation.Navigation.NavigationStack)
                            Collect(child);
                        break;
                    case MultiPage<Page> tabs:
                        foreach (var child in tabs.Children)
                            Collect(child);
                        break;
                }
            }
            Collect(platform.Application.MainPage);
            foreach (var modal in platform.ModalStack)
                Collect(modal);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                Collect(popup);
            return pages;
        }

        private sealed class ExecutionWatch
        {
            private volatile bool _isExecuting;

            public ExecutionWatch(IReactiveCommand command)
            {
                command.IsExecuting.Subscribe(value => _isExecuting = value);
            }

            public bool IsExecuting => _isExecuting;
        }

        // ---------------------------------------------------------------- doing

        private void Act(string target, Func<ScreenControl, bool> filter, Action<ScreenControl> action)
        {
            _looper.Invoke(() =>
            {
                if (Dialog != null)
                    throw new InvalidOperationException("A dialog waits for an answer:\n" + Dialog);
                var screen = new ScreenReader(_itemViews).Read(Dialogs);
                var control = screen.Find(target, filter);
                action(control);
            });
            AfterAction();
        }

        private void AfterAction()
        {
            if (WaitAfterActions)
                WaitUntilIdle();
        }

        /// <summary>
        /// A value changed by the person, as a renderer changes it (bindings are kept).
        /// </summary>
        private static void SetFromUser(BindableObject element, BindableProperty property, object value)
        {
            ((IElementController)element).SetValueFromRenderer(property, value);
        }

        private void Nothing(ScreenControl control)
        {
            Report($"-- [{control.Index}] is disabled: nothing happens");
        }

        private void TapControl(ScreenControl control)
        {
            if (!control.IsEnabled)
            {
                Nothing(control);
                return;
            }
            switch (control.Kind)
            {
                case ControlKind.Button:
                    var button = (Button)control.Element;
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    break;
                case ControlKind.ImageButton:
                    var imageButton = (ImageButton)control.Element;
                    imageButton.SendPressed();
                    imageButton.SendReleased();
                    imageButton.SendClicked();
                    break;
                case ControlKind.ToolbarItem:
                    ((IMenuItemController)control.Element).Activate();
                    break;
                case ControlKind.Tap:
                    var sender = control.Owner as View ?? (View)control.Element;
                    ((TapGestureRecognizer)control.Gesture).SendTapped(sender);
                    break;
                case ControlKind.Tab:
                    ((MultiPage<Page>)control.Owner).CurrentPage = (Page)control.Element;
                    break;
                case ControlKind.Item:
                    SelectItem(control);
                    break;
                case ControlKind.Pin:
                    ((Pin)control.Element).SendMarkerClick();
                    break;
                case ControlKind.Switch:
                    SetFromUser(control.Element, Switch.IsToggledProperty, !((Switch)control.Element).IsToggled);
                    break;
                case ControlKind.CheckBox:
                    SetFromUser(control.Element, CheckBox.IsCheckedProperty, !((CheckBox)control.Element).IsChecked);
                    break;
                default:
                    throw new ArgumentException($"[{control.Index}] can't be tapped.");
            }
        }

        private void TypeInto(ScreenControl control, string text)
        {
            if (!control.IsEnabled)
            {
                Nothing(control);
                return;
            }
            var input = (InputView)control.Element;
            text = text ?? string.Empty;
            if (input.MaxLength >= 0 && text.Length > input.MaxLength)
                text = text.Substring(0, input.MaxLength);
            SetFromUser(input, control.Kind == ControlKind.Entry ? Entry.TextProperty : Editor.TextProperty, text);
        }

        private void PickIn(ScreenControl control, string option)
        {
            if (!control.IsEnabled)
            {
                Nothing(control);
                return;
            }
            var picker = (Picker)control.Element;
            var index = Choose(control.Options, option, "picker");
            SetFromUser(picker, Picker.SelectedIndexProperty, index);
        }

        private static int Choose(IReadOnlyList<string> options, string option, string what)
        {
            var trimmed = (option ?? string.Empty).Trim();
            var exact = options.ToList().FindIndex(o => string.Equals(o, trimmed, StringComparison.OrdinalIgnoreCase));
            if (exact >= 0)
                return exact;
            if (int.TryParse(trimmed, out var number) && number >= 1 && number <= options.Count)
                return number - 1;
            var partial = options.Select((o, i) => (o, i)).Where(p => p.o.IndexOf(trimmed, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (partial.Count == 1)
                return partial[0].i;
            throw new ArgumentException($"The {what} has no item '{trimmed}' (it has: {string.Join(" | ", options)}).");
        }

        private void SetValue(ScreenControl control, string value)
        {
            if (!control.IsEnabled)
            {
                Nothing(control);
                return;
            }
            switch (control.Kind)
            {
                case ControlKind.Entry:
                case ControlKind.Editor:
                    TypeInto(control, value);
                    break;
                case ControlKind.Picker:
                    PickIn(control, value);
                    break;
                case ControlKind.Slider:
                    var slider = (Slider)control.Element;
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                        throw new ArgumentException($"'{value}' is not a number.");
                    SetFromUser(slider, Slider.ValueProperty, Math.Max(slider.Minimum, Math.Min(slider.Maximum, number)));
                    break;
                case ControlKind.Switch:
                    SetFromUser(control.Element, Switch.IsToggledProperty, OnOff(value));
                    break;
                case ControlKind.CheckBox:
                    SetFromUser(control.Element, CheckBox.IsCheckedProperty, OnOff(value));
                    break;
                case ControlKind.DatePicker:
                    var datePicker = (DatePicker)control.Element;
                    if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        throw new ArgumentException($"'{value}' is not a date (yyyy-MM-dd).");
                    date = date.Date;
                    if (date < datePicker.MinimumDate || date > datePicker.MaximumDate)
                        throw new ArgumentException($"The date picker only goes from {datePicker.MinimumDate:yyyy-MM-dd} to {datePicker.MaximumDate:yyyy-MM-dd}.");
                    SetFromUser(datePicker, DatePicker.DateProperty, date);
                    break;
                case ControlKind.Carousel:
                    SwipeControl(control, value);
                    break;
                case ControlKind.Map:
                    var parts = (value ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2 ||
                        !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude) ||
                        !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                        throw new ArgumentException("Give the map's new centre: latitude longitude [radius in km].");
                    var map = (Map)control.Element;
                    var radius = parts.Length > 2 && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var km)
                        ? km
                        : map.VisibleRegion?.Radius.Kilometers ?? 10;
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitude, longitude), Distance.FromKilometers(radius)));
                    break;
                default:
                    throw new ArgumentException($"[{control.Index}] ({control.Kind}) has no value to set.");
            }
        }

        private static bool OnOff(string value)
        {
            switch ((value ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "on":
                case "true":
                case "yes":
                case "1":
                case "checked":
                    return true;
                case "off":
                case "false":
                case "no":
                case "0":
                case "unchecked":
                    return false;
                default:
                    throw new ArgumentException($"'{value}': say on or off.");
            }
        }

        private void SelectItem(ScreenControl control)
        {
            switch (control.Owner)
            {
                case SelectableItemsView list:
                    switch (list.SelectionMode)
                    {
                        case SelectionMode.Single:
                            SetFromUser(list, SelectableItemsView.SelectedItemProperty, control.Item);
                            break;
                        case SelectionMode.Multiple:
                            var selected = list.SelectedItems;
                            if (selected.Contains(control.Item))
                                selected.Remove(control.Item);
                            else
                                selected.Add(control.Item);
                            break;
                        default:
                            Report($"-- [{control.Index}] can't be selected: the list doesn't select");
                            break;
                    }
                    break;
                default:
                    throw new ArgumentException($"[{control.Index}] is not in a list that selects.");
            }
        }

        private void SwipeControl(ScreenControl control, string what)
        {
            switch (control.Kind)
            {
                case ControlKind.Item:
                    if (control.SwipeItems.Count == 0)
                        throw new ArgumentException($"[{control.Index}] has no swipe items.");
                    var swipeItem = control.SwipeItems[Choose(control.Options, what, "item's swipe")];
                    if (!swipeItem.IsEnabled)
                    {
                        Nothing(control);
                        return;
                    }
                    swipeItem.OnInvoked();
                    break;
                case ControlKind.Carousel:
                    var carousel = (CarouselView)control.Element;
                    var count = control.Options.Count;
                    var position = (int)control.Item;
                    var lower = (what ?? string.Empty).Trim().ToLowerInvariant();
                    if (lower == "next" || lower == "left")
                        position++;
                    else if (lower == "previous" || lower == "prev" || lower == "right")
                        position--;
                    else if (int.TryParse(lower, out var number))
                        position = number - 1;
                    else
                        throw new ArgumentException("Swipe a carousel to next, previous or a position (from 1).");
                    if (position < 0 || position >= count)
                    {
                        Report("-- the carousel goes no further");
                        return;
                    }
                    var items = ScreenReader.Items(carousel.ItemsSource);
                    SetFromUser(carousel, CarouselView.PositionProperty, position);
                    if (!Equals(carousel.CurrentItem, items[position]))
                        SetFromUser(carousel, CarouselView.CurrentItemProperty, items[position]);
                    break;
                case ControlKind.SwipeGesture:
                    var recognizer = (SwipeGestureRecognizer)control.Gesture;
                    var direction = what == null ? recognizer.Direction : (SwipeDirection)Enum.Parse(typeof(SwipeDirection), what, true);
                    recognizer.SendSwiped((View)control.Element, direction);
                    break;
            }
        }

        private void ScrollList(ScreenControl control, string direction)
        {
            var list = control.Kind == ControlKind.List ? (ItemsView)control.Element : (ItemsView)control.Owner;
            var count = ScreenReader.Items(list.ItemsSource).Count;
            var down = (direction ?? "down").Trim().ToLowerInvariant();
            if (down != "down" && down != "up" && down != "end" && down != "top")
                throw new ArgumentException("Scroll up (to the top) or down (to the end).");
            var toEnd = down == "down" || down == "end";
            const int visible = 5;
            var args = toEnd
                ? new ItemsViewScrolledEventArgs
                {
                    VerticalDelta = 1000,
                    VerticalOffset = 1000,
                    FirstVisibleItemIndex = Math.Max(0, count - visible),
                    CenterItemIndex = Math.Max(0, count - (visible + 1) / 2),
                    LastVisibleItemIndex = Math.Max(0, count - 1),
                }
                : new ItemsViewScrolledEventArgs
                {
                    VerticalDelta = -1000,
                    VerticalOffset = 0,
                    FirstVisibleItemIndex = 0,
                    CenterItemIndex = Math.Min(count - 1, visible / 2),
                    LastVisibleItemIndex = Math.Min(count - 1, visible - 1),
                };
            list.SendScrolled(args);
            if (toEnd && list.RemainingItemsThreshold >= 0 && count - 1 - args.LastVisibleItemIndex <= list.RemainingItemsThreshold)
                list.SendRemainingItemsThresholdReached();
        }
    }
}

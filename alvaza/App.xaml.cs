using System.Linq;
using FreshMvvm;
using alvaza.Helpers;
using alvaza.Models;
using alvaza.PageModels;
using alvaza.PageModels.LoginAndRegistration;
using alvaza.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace alvaza
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // Services are singletons: NotificationService attaches push handlers in its
            // constructor, and the page models share the signed-in state they hold.
            FreshIOC.Container.Register<AuthService>();
            FreshIOC.Container.Register<UserService>();
            FreshIOC.Container.Register<MessageService>();
            FreshIOC.Container.Register<LocationService>();
            FreshIOC.Container.Register<NotificationService>();
            FreshIOC.Container.Register<RemoteStorageService>();
            FreshIOC.Container.Register<ReportingService>();

            // The first page is set at once rather than queued, so the platform has a MainPage
            // as soon as the App exists.
            if (FreshIOC.Container.Resolve<AuthService>().CurrentUser != null)
            {
                ShowMainLayout();
            }
            else
            {
                ShowLoginAndRegistration();
            }
        }

        /// <summary>
        /// Onboarding on an install's first start, else the login page. Safe to call off the main thread.
        /// </summary>
        public static void SetupLoginAndRegistration()
        {
            Device.BeginInvokeOnMainThread(ShowLoginAndRegistration);
        }

        /// <summary>
        /// The Dashboard, Map, Messages and Profile tabs, then push registration. Safe to call off
        /// the main thread.
        /// </summary>
        public static void SetupMainLayout()
        {
            Device.BeginInvokeOnMainThread(ShowMainLayout);
        }

        /// <summary>
        /// Opens the chat of a tapped notification on the Messages tab. Does nothing while the
        /// tabs are not shown, i.e. when nobody is signed in.
        /// </summary>
        public static void NavigateToMessageDetails(Chatroom chatroom)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!(Current?.MainPage is FreshTabbedNavigationContainer tabs))
                {
                    return;
                }

                // Each tab is a navigation container whose root page is bound to the tab's page model.
                var messagesTab = tabs.Children.FirstOrDefault(tab => RootPageModel(tab) is MessagesPageModel);
                if (messagesTab == null)
                {
                    return;
                }

                tabs.CurrentPage = messagesTab;
                await RootPageModel(messagesTab).CoreMethods.PushPageModel<MessageDetailPageModel>(chatroom);
            });
        }

        static FreshBasePageModel RootPageModel(Page tab)
        {
            var rootPage = (tab as NavigationPage)?.RootPage ?? tab;
            return rootPage.BindingContext as FreshBasePageModel;
        }

        static void ShowLoginAndRegistration()
        {
            var page = Utils.HasSeenOnboarding()
                ? FreshPageModelResolver.ResolvePageModel<LoginPageModel>()
                : FreshPageModelResolver.ResolvePageModel<OnboardingPageModel>();

            Current.MainPage = new FreshNavigationContainer(page);
        }

        static void ShowMainLayout()
        {
            var tabs = new FreshTabbedNavigationContainer();
            tabs.AddTab<DashboardPageModel>("Dashboard", null);
            tabs.AddTab<MapPageModel>("Map", null);
            tabs.AddTab<MessagesPageModel>("Messages", null);
            tabs.AddTab<ProfilePageModel>("Profile", null);

            Current.MainPage = tabs;

            FreshIOC.Container.Resolve<NotificationService>().RegisterForPushNotifications();
        }
    }
}

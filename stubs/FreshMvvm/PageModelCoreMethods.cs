// Stand-in for FreshMvvm's PageModelCoreMethods: alerts go through the page model's page (Xamarin.Forms
// hands them to the platform), page models are pushed and popped on that page's navigation page, and
// new navigations are presented modally on the application's main page.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    internal class PageModelCoreMethods : IPageModelCoreMethods
    {
        private readonly Page _page;

        public PageModelCoreMethods(Page page)
        {
            _page = page ?? throw new ArgumentNullException(nameof(page));
        }

        public Task DisplayAlert(string title, string message, string cancel) =>
            _page.DisplayAlert(title, message, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            _page.DisplayAlert(title, message, accept, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) =>
            _page.DisplayActionSheet(title, cancel, destruction, buttons);

        public Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel =>
            PushPage(FreshPageModelResolver.ResolvePageModel<T>(data), modal, animate);

        public Task PushPageModel<T>(bool animate = true, bool ignoreSameTypeOfPage = false) where T : FreshBasePageModel
        {
            if (ignoreSameTypeOfPage && _page.Navigation.NavigationStack.LastOrDefault()?.BindingContext is T)
                return Task.CompletedTask;

            return PushPage(FreshPageModelResolver.ResolvePageModel<T>(), false, animate);
        }

        public async Task<string> PushPageModelWithNewNavigation<T>(object data, bool animate = true) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            var container = new FreshNavigationContainer(page);
            await ApplicationNavigation().PushModalAsync(container, animate);
            // In this stub the returned name is not registered anywhere. FreshMvvm's
            // FreshNavigationContainer registers itself in FreshIOC under its navigation name.
            return container.NavigationServiceName;
        }

        public Task PopPageModel(bool modal = false, bool animate = true) =>
            modal ? PopModal(animate) : _page.Navigation.PopAsync(animate);

        public Task PopModalNavigationService(bool animate = true) => PopModal(animate);

        private Task PushPage(Page page, bool modal, bool animate)
        {
            if (modal)
                return ApplicationNavigation().PushModalAsync(new FreshNavigationContainer(page), animate);

            return _page.Navigation.PushAsync(page, animate);
        }

        private static Task PopModal(bool animate)
        {
            var navigation = ApplicationNavigation();
            if (navigation.ModalStack.Count == 0)
                return Task.CompletedTask;
            return navigation.PopModalAsync(animate);
        }

        private static INavigation ApplicationNavigation()
        {
            var mainPage = Application.Current?.MainPage;
            if (mainPage == null)
                throw new InvalidOperationException("There is no application main page to present a modal navigation on.");
            return mainPage.Navigation;
        }
    }
}

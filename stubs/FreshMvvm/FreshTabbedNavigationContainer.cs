// Stand-in for FreshMvvm's FreshTabbedNavigationContainer: tabs, each a navigation container
// around a page model's page.
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshTabbedNavigationContainer : TabbedPage
    {
        /// <summary>
        /// Adds a tab holding T's page in its own navigation container, and returns that container.
        /// </summary>
        public Page AddTab<T>(string title, string icon, object data = null) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            var container = new FreshNavigationContainer(page) { Title = title };
            Children.Add(container);
            return container;
        }
    }
}

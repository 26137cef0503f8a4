// Stand-in for FreshMvvm's FreshNavigationContainer: the navigation page that page models push on.
using System;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page page) : base(page)
        {
        }

        internal string NavigationServiceName { get; } = Guid.NewGuid().ToString();
    }
}

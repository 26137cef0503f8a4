/*
 * Base page for the app's screens: it blanks the back button title and sets a white background.
 * When shown, it puts a logo in the navigation bar for untitled pages and adds a close button to
 * modal pages that have a previous navigation stack.
 */
using System.Linq;
using FreshMvvm;
using alvaza.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace alvaza.Pages
{
    public class BasePage : ContentPage
    {
        public BasePage()
        {
			NavigationPage.SetBackButtonTitle(this, "");
			BackgroundColor = Color.White;
        }

		protected override void OnAppearing()
		{
            base.OnAppearing();

            if (string.IsNullOrEmpty(Title))
            {
	            NavigationPage.SetTitleView(this, new Image { Source = "navlogo.png", Margin = 10 });
            }


            var pageModel = BindingContext as FreshBasePageModel;
            // Pages without a FreshMvvm page model get no close button.
            if (pageModel == null)
                return;

		     	// Modal pages with a previous stack get the close button once.
		     	if (pageModel.IsModalAndHasPreviousNavigationStack() && !ToolbarItems.Any(item => item.Text == "Close Modal"))
		     	{
                var closeButton = new ToolbarItem("Close Modal", "", () => {
                    pageModel.CoreMethods.PopModalNavigationService();
                }, ToolbarItemOrder.Default, 0);
					ToolbarItems.Add(closeButton);
				}


		}



    }
}

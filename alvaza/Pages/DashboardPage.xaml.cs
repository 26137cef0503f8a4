/*
 * Dashboard page code-behind, deriving from BasePage, whose constructor builds its layout from
 * XAML.
 */
using alvaza.Helpers;
using alvaza.Services;
using alvaza.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages
{
    public partial class DashboardPage: BasePage
    {
        /// <summary>
        /// InitializeComponent creates the XAML-declared controls; skipping it leaves the page
        /// empty.
        /// </summary>
        public DashboardPage() => InitializeComponent();
    }
}

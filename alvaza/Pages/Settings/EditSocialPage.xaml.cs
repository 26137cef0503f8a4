/*
 * Settings page on BasePage; its layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditSocialPage : BasePage
    {
        public EditSocialPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}

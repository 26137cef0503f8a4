/*
 * Code-behind for a XAML page derived from BasePage; its constructor only builds the XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FreshMvvm;
using alvaza.Services;
using Xamarin.Essentials;
using alvaza.PageModels.Settings;

namespace alvaza.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditEmployementPage : BasePage
    {
        public EditEmployementPage()
        {
            // Builds the controls declared in XAML, whose named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}

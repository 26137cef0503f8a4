/*
 * Code-behind for a settings page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace alvaza.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPersonalInfoPage : BasePage
    {
        public EditPersonalInfoPage()
        {
            // Builds the XAML-defined controls; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a build-time-compiled XAML page that adds nothing to BasePage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPhotosPage : BasePage
    {
        public EditPhotosPage()
        {
            // Builds the XAML-defined layout; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}

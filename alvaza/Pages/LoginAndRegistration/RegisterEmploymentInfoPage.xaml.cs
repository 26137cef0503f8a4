/*
 * Code-behind page deriving from BasePage, its layout declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages.LoginAndRegistration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterEmploymentInfoPage : BasePage
    {
        public RegisterEmploymentInfoPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

/*
 * Login screen whose XAML layout is compiled at build time, built on BasePage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages.LoginAndRegistration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BasePage
    {
        public LoginPage()
        {
            // Builds the controls declared in the page's XAML, which exist only after this call.
            InitializeComponent();
        }
    }
}

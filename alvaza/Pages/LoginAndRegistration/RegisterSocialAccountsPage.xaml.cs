using Xamarin.Forms.Xaml;

namespace alvaza.Pages.LoginAndRegistration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterSocialAccountsPage : BasePage
    {
        public RegisterSocialAccountsPage()
        {
            // Builds the XAML entries, whose bindings expect Social and both commands.
            InitializeComponent();
        }
    }
}

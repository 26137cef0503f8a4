/*
 * Page derived from BasePage; its constructor only loads the XAML layout, which is compiled at
 * build time.
 */
using Xamarin.Forms.Xaml;

namespace alvaza.Pages.LoginAndRegistration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : BasePage
    {
        public ResetPasswordPage()
        {
            InitializeComponent();
        }
    }
}

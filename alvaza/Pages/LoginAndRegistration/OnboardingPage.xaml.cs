/*
 * Code-behind for a BasePage subclass whose constructor builds its layout from XAML compiled at
 * build time.
 */
using Xamarin.Forms.Xaml;

namespace alvaza.Pages.LoginAndRegistration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage : BasePage
    {
        public OnboardingPage()
        {
            InitializeComponent();
        }
    }
}

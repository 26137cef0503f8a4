/*
 * Code-behind for a compiled XAML page derived from BasePage that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages.LoginAndRegistration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPersonalInfoPage : BasePage
    {
        public RegisterPersonalInfoPage()
        {
            // Builds the controls declared in XAML before any named element can be used.
            InitializeComponent();
        }
    }
}

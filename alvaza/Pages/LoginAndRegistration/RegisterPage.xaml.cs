/*
 * Page code-behind that adds no behavior of its own and only loads its compiled XAML layout.
 */
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages.LoginAndRegistration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : BasePage
    {
        public RegisterPage ()
        {
            // Builds the XAML-declared elements; they do not exist until this call runs.
            InitializeComponent();
        }
    }
}

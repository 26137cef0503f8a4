/*
 * Code-behind for a XAML-compiled page whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : BasePage {
        public ChangePasswordPage() {
            // Builds the controls declared in the XAML before the page is used.
            InitializeComponent();
        }
    }
}

/*
 * Xamarin.Forms page inheriting BasePage whose constructor only builds its XAML-declared layout.
 */
using Xamarin.Forms;

namespace alvaza.Pages.Settings
{
    public partial class EditBasicInfoPage : BasePage
    {
        public EditBasicInfoPage()
        {
            InitializeComponent();
        }
    }
}

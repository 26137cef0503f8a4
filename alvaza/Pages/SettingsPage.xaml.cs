/*
 * A BasePage subclass whose only code loads its XAML layout, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FreshMvvm;
using Xamarin.Essentials;

namespace alvaza.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BasePage
    {
        public SettingsPage()
        {
            // Builds the XAML-declared elements; they don't exist until this call.
            InitializeComponent();
        }
    }
}

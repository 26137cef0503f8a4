/*
 * Map page whose content is defined in XAML compiled at build time.
 */
using alvaza.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : BasePage
    {
        public MapPage()
        {
            // Creates the XAML-declared controls before anything can use them.
            InitializeComponent();
        }
    }
}

/*
 * A page deriving from BasePage, with compiled XAML, whose constructor only builds its
 * markup-defined content.
 */
using alvaza.Behaviors;
using alvaza.Pages;
using Plugin.CloudFirestore;
using Plugin.MaterialDesignControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagesPage : BasePage
    {
        public MessagesPage()
        {
            // Loads the XAML-declared controls; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}

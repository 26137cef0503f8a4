/*
 * A XAML-compiled page derived from BasePage, whose constructor only loads its markup.
 */
using alvaza.Helpers;
using alvaza.Interfaces;
using alvaza.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageDetailPage : BasePage
    {
        public MessageDetailPage()
        {
            // Builds the controls declared in the page's XAML; without this call the page stays
            // empty.
            InitializeComponent();
        }
    }
}

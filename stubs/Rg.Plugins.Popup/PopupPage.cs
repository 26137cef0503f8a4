// Stand-in for Rg.Plugins.Popup's PopupPage: a page shown over everything else while it is on the
// popup stack.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

using alvaza.ViewModels.Popups;
using Rg.Plugins.Popup.Pages;

namespace alvaza.Views.Popups
{
    /// <summary>
    /// The map's filters: showing oneself on the map, the distance, the signs, the genders and the
    /// orientations, all bound to the MapPageModel's MapFilterPopupViewModel.
    /// </summary>
    public partial class MapFilterPopup : PopupPage
    {
        public MapFilterPopup(MapFilterPopupViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}

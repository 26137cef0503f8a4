/*
 * Backs the map filter popup by holding the filter choices the view binds to: map visibility,
 * distance, horoscopes, and gender and orientation selections. It also holds a command that closes
 * the popup. A subscription made in the constructor keeps LocationDetailText in step with
 * LocationEnabled, so the text always says whether the user is shown on the map.
 */
using System;
using System.Reactive;
using ReactiveUI;
using Rg.Plugins.Popup.Services;

namespace alvaza.ViewModels.Popups
{
    public class MapFilterPopupViewModel : ReactiveObject
    {
        public ReactiveCommand<Unit, Unit> CloseCommand
        {
            get => _closeCommand;
            // Assigned in the constructor; the Equals check skips the change notification when the
            // same command is assigned again.
            private set { if (Equals(CloseCommand, value)) { return; } _closeCommand = value; this.RaisePropertyChanged(nameof(CloseCommand)); }
        }

        public bool LocationEnabled
        {
            get => _locationEnabled;
            set { if (_locationEnabled == value) { return; } this.RaiseAndSetIfChanged(ref _locationEnabled, value); this.RaisePropertyChanged(nameof(LocationEnabled)); }
        }

        public string LocationDetailText
        {
            get => _locationDetailText;
            set { if (string.Equals(_locationDetailText, value, StringComparison.Ordinal)) { return; } this.RaiseAndSetIfChanged(ref _locationDetailText, value); this.RaisePropertyChanged(nameof(LocationDetailText)); }
        }

        public int Distance
        {
            get => _distance;
            set { if (_distance == value) { return; } this.RaiseAndSetIfChanged(ref _distance, value); this.RaisePropertyChanged(nameof(Distance)); }
        }

        public SelectableHoroscopesViewModel Horoscopes
        {
            get => _horoscopes;
            set { if (Equals(_horoscopes, value)) { return; } this.RaiseAndSetIfChanged(ref _horoscopes, value); this.RaisePropertyChanged(nameof(Horoscopes)); }
        }

        public SelectableGenderAndOrientationFiltersViewModel GenderAndOrientationFilters
        {
            get => _genderAndOrientationFilters;
            set { if (Equals(_genderAndOrientationFilters, value)) { return; } this.RaiseAndSetIfChanged(ref _genderAndOrientationFilters, value); this.RaisePropertyChanged(nameof(GenderAndOrientationFilters)); }
        }

        /// <summary>
        /// Defaults: location visible, distance 5, and fresh selection models for horoscopes and
        /// for gender and orientation.
        /// </summary>
        private bool _locationEnabled = true;
        private string _locationDetailText;
        private int _distance = 5;
        private SelectableHoroscopesViewModel _horoscopes = new SelectableHoroscopesViewModel();
        private SelectableGenderAndOrientationFiltersViewModel _genderAndOrientationFilters = new SelectableGenderAndOrientationFiltersViewModel();
        private ReactiveCommand<Unit, Unit> _closeCommand;

        public MapFilterPopupViewModel()
        {
            // Pops the topmost page from the Rg popup navigation stack.
            CloseCommand = ReactiveCommand.CreateFromTask(async () => await PopupNavigation.Instance.PopAsync());

            // WhenAny emits the current value as soon as it is subscribed, so with LocationEnabled
            // starting true the text is set to the on-map message right away and is rewritten on
            // each later change.
            this.WhenAny(vm => vm.LocationEnabled, location => location)
                .Subscribe(_ =>
                {
                    if (LocationEnabled)
                    {
                        LocationDetailText = "(You are on the map!)";
                    }
                    else
                    {
                        LocationDetailText = "(Not showing on map)";
                    }
                });
        }
    }
}

using System.Reactive;
using System.Windows.Input;
using alvaza.Models;
using ReactiveUI;
using Xamarin.Forms.Maps;

namespace alvaza.Views
{
    /// <summary>
    /// A map pin for one user; tapping its marker runs SeeProfileCommand with the pin.
    /// </summary>
    public class CustomMapPin : Pin
    {
        public UserSmall User { get; set; }

        public ReactiveCommand<CustomMapPin, Unit> SeeProfileCommand { get; set; }

        public CustomMapPin()
        {
            MarkerClicked += (sender, e) =>
            {
                ICommand command = SeeProfileCommand;
                if (command != null && command.CanExecute(this))
                {
                    command.Execute(this);
                }
            };
        }
    }
}

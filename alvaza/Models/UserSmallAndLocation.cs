/*
 * Holds a user together with a map position and raises change notifications when either property
 * is reassigned. It also builds a map pin from the pair, whose command navigates to the
 * other-profile page model and passes this whole object as the navigation data.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FreshMvvm;
using alvaza.PageModels;
using alvaza.Views;
using ReactiveUI;
using Xamarin.Forms.Maps;

namespace alvaza.Models
{
    public class UserSmallAndLocation : INotifyPropertyChanged
    {
        private UserSmall _user;
        private Position _location;

        public event PropertyChangedEventHandler PropertyChanged;

        public UserSmall User
        {
            get { return _user; }
            set
            {
                // Static Equals also covers null, so setting null again over null raises no event.
                if (Equals(_user, value)) return;
                _user = value;
                OnPropertyChanged();
            }
        }
        public Position Location
        {
            get { return _location; }
            set
            {
                // Comparison is by coordinates, so reassigning an equal position stays silent.
                if (_location == value) return;
                _location = value;
                OnPropertyChanged();
            }
        }

        public CustomMapPin ToMapPin(IPageModelCoreMethods coreMethods)
        {
            // User must be non-null here, because the label reads its ProfileNameAge.
            return new CustomMapPin
            {
                User = User,
                Position = Location,
                Label = User.ProfileNameAge,
                SeeProfileCommand = ReactiveCommand.CreateFromTask<CustomMapPin>(async pin =>
                {
                    // The command ignores its pin argument and passes this object as the
                    // navigation data.
                    await coreMethods.PushPageModel<OtherProfilePageModel>(this);
                })
            };
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying to a local keeps a subscriber that detaches after the null check from
            // causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

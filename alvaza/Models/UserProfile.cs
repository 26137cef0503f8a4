/*
 * UserProfile adds profile details to UserSmall and converts between a Firestore document snapshot
 * and a NewUserRequest. Each setter compares the new value with the stored one, so setting an
 * equal value raises no change notice. FromFirebaseData reads fields from the snapshot's Data
 * dictionary, builds the model, and then maps the orientation and gender strings onto enums.
 * ToUpdateRequest does the reverse: it turns Birthday into a UTC Unix time and the enums into
 * their names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alvaza.Enums;
using alvaza.Extensions;
using alvaza.Helpers;
using alvaza.Models.Requests;
using Plugin.CloudFirestore;

namespace alvaza.Models
{
    public class UserProfile : UserSmall
    {
        public string LastName
        {
            get => _lastName;
            set
            {
                // Ordinal comparison is case-sensitive, and two nulls count as equal, so assigning
                // null over null returns early.
                if (string.Equals(_lastName, value, StringComparison.Ordinal)) return;
                _lastName = value;
                RaisePropertyChanged(nameof(LastName));
            }
        }

        public string About
        {
            get => _about;
            set
            {
                if (string.Equals(_about, value, StringComparison.Ordinal)) return;
                _about = value;
                RaisePropertyChanged(nameof(About));
            }
        }
        
        public string HeightInches
        {
            get => _heightInches;
            set
            {
                if (string.Equals(_heightInches, value, StringComparison.Ordinal)) return;
                _heightInches = value;
                // Height is built from both height parts, so it is notified as well, letting
                // anything bound to it refresh.
                RaisePropertyChanged(nameof(Height));
                RaisePropertyChanged(nameof(HeightInches));
            }
        }
        public string HeightFeet
        {
            get => _heightFeet;
            set
            {
                if (string.Equals(_heightFeet, value, StringComparison.Ordinal)) return;
                _heightFeet = value;
                RaisePropertyChanged(nameof(Height));
                RaisePropertyChanged(nameof(HeightFeet));
            }
        }
        
        public SocialMediaAccounts SocialAccounts
        {
            get => _socialAccounts;
            set
            {
                if (Equals(_socialAccounts, value)) return;
                _socialAccounts = value;
                RaisePropertyChanged(nameof(SocialAccounts));
            }
        }

        public List<string> Photos
        {
            get => _photos;
            set
            {
                // List equality is by reference. Assigning a new list with the same items still
                // notifies, while changing the existing list in place does not.
                if (Equals(_photos, value)) return;
                _photos = value;
                RaisePropertyChanged(nameof(Photos));
            }
        }
        
        private string _lastName;
        private string _about;
        private string _heightInches;
        private string _heightFeet;
        private List<string> _photos;
        private SocialMediaAccounts _socialAccounts;

        #region Derived Properties
        
        /// <summary>
        /// The parts are joined with no separator, so feet "5" and inches "11" give "511". A null
        /// part contributes nothing.
        /// </summary>
        public string Height => $"{HeightFeet}{HeightInches}";
        public string BirthdayString => $"Birthday: {Birthday.ToString("MMM d, yyyy")}";
        
        #endregion
        
        public static UserProfile FromFirebaseData(IDocumentSnapshot profile)
        {
            // The direct casts expect every key to hold a value of that exact type, and a
            // mismatched type throws. The stored timestamp is converted to local time, and
            // ToUpdateRequest converts it back to UTC.
            var bday = ((Timestamp) profile.Data[FirebaseConstants.Birthday]).ToDateTime().ToLocalTime();
            var first = (string) profile.Data[FirebaseConstants.FirstName];
            var last = (string) profile.Data[FirebaseConstants.LastName];
            var avatar = (string) profile.Data[FirebaseConstants.Avatar];
            var about = (string) profile.Data[FirebaseConstants.About];
            var college = (string) profile.Data[FirebaseConstants.College];
            var employeer = (string) profile.Data[FirebaseConstants.Employeer];
            var feet = (string) profile.Data[FirebaseConstants.HeightFeet];
            var inches = (string) profile.Data[FirebaseConstants.HeightInches];
            var job = (string) profile.Data[FirebaseConstants.Job];
            
            // Only string items in the gallery are kept, and any other entries are dropped.
            var photos = ((List<object>)profile.Data[FirebaseConstants.PhotoGallery]).Where(o => o is string).Select(s => s as string).ToList();
            
            if (photos == null) photos = new List<string>();

            // City is the only field checked for presence first. A document without it yields an
            // empty string rather than failing.
            var city = "";
            if (profile.Data.ContainsKey(FirebaseConstants.City))
            {
                city = (string)profile.Data[FirebaseConstants.City];
            }

            var model = new UserProfile()
            {
                UserId = profile.Id,
                FirstName = first,
                LastName = last,
                Avatar = avatar,
                Birthday = bday,
                About = about,
                College = college,
                City = city,
                Employeer = employeer,
                HeightFeet = feet,
                HeightInches = inches,
                Job = job,
                SocialAccounts = SocialMediaAccounts.FromFirebaseData(profile),
                Photos = photos,
            };

            // A non-string value here becomes null through "as". The match below is
            // case-sensitive, so empty or unrecognised text leaves Orientation unset.
            var orientation = profile.Data[FirebaseConstants.Orientation] as string;

            if (!string.IsNullOrEmpty(orientation))
            {
                if("Bi" == orientation) model.Orientation = Enums.Orientation.Bi;
                if("Gay" == orientation) model.Orientation = Enums.Orientation.Gay;
                if("Straight" == orientation) model.Orientation = Enums.Orientation.Straight;
            }
            
            
           var gender  =profile.Data[FirebaseConstants.Gender] as string;

            if (!string.IsNullOrEmpty(gender))
            {
                // Only the exact strings "Male" and "Female" are mapped, and any other value
                // leaves Gender unset.
                if(gender == "Male") model.Gender = Enums.Gender.Male;
                if(gender == "Female") model.Gender = Enums.Gender.Female;
            }
            
            return model;
        }

        public NewUserRequest ToUpdateRequest()
        {
            return new NewUserRequest()
            {
                Avatar = Avatar,
                About = About,
                BirthdayTimestamp = Birthday.ToUniversalTime().ToUnixtime(true), 
                College = College,
                Employeer = Employeer,
                FirstName = FirstName,
                LastName = LastName,
                City = City,
                HeightFeet = HeightFeet,
                HeightInches = HeightInches,
                Job = Job,
                Photos = Photos,
                Social = SocialAccounts,
                Gender = Gender.HasValue ? Gender.Value.ToString() : "",
                Orientation = Orientation.HasValue ? Orientation.Value.ToString() : "",
            };
        }
    }
}

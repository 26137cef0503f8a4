/*
 * A compact user profile read from a Firestore document: FromFirebaseData copies the stored fields
 * and maps the orientation and gender strings onto enums, while read-only properties derive
 * display text, age and zodiac sign from those fields.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData;
using Plugin.CloudFirestore;
using Plugin.FirebaseAuth;
using Plugin.FirebaseStorage;
using PropertyChanged;
using ReactiveUI;
using Splat;
using Horoscopes = Horoscope;
using alvaza.Enums;
using alvaza.Helpers;
using Xamarin.Essentials;

namespace alvaza.Models
{
    [AddINotifyPropertyChangedInterface]
    public class UserSmall : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public string UserId { get; set; }

        public string FirstName { get; set; }

        public string Avatar { get; set; }

        public DateTime Birthday { get; set; }
        
        public string City { get; set; }

        public string College { get; set; }

        public string Job { get; set; }
        
        public string Employeer { get; set; }
        
        public Orientation? Orientation { get; set; }

        public Gender? Gender { get; set; }

        /// <summary>
        /// ProfileNameAge, Age and Horoscope are recomputed from FirstName and Birthday on every
        /// read, so they follow later changes to those properties.
        /// </summary>
        public string ProfileNameAge => FirstName + ", " + Age;
        public int Age => Utils.GetAgeFromDate(Birthday);
        public Horoscope Horoscope => new Horoscope {Name = (Horoscopes.Zodiac.GetZodiacSignForDate(Birthday)).ZodiacName};

        /// <summary>
        /// Treats null and empty alike: Job "Chef" with Employeer "Cafe" gives "Chef @ Cafe", only
        /// Employeer gives "Employed @ Cafe", only Job gives "Chef", neither gives null.
        /// </summary>
        public string FullEmployment
        {
            get
            {
                if (string.IsNullOrEmpty(Job) && string.IsNullOrEmpty(Employeer)) return null;
                if (string.IsNullOrEmpty(Job)) return "Employed @ " + Employeer;
                if (string.IsNullOrEmpty(Employeer)) return Job;
                return Job + " @ " + Employeer;
            }
        }

        public static UserSmall FromFirebaseData(IDocumentSnapshot small) 
        {
            // Birthday must be stored as a Firestore Timestamp; it is converted to DateTime and
            // shifted to the device's local time before age and zodiac use it.
            var birthday = ((Timestamp)small.Data[FirebaseConstants.Birthday]).ToDateTime().ToLocalTime();
            var firstName = (string)small.Data[FirebaseConstants.FirstName];
            var avatar = (string)small.Data[FirebaseConstants.Avatar];
            string city;
            // City is the one optional key and becomes an empty string when absent; the other
            // fields are indexed directly and throw if missing.
            if (small.Data.ContainsKey(FirebaseConstants.City))
            {
                city = (string) small.Data[FirebaseConstants.City];
            }
            else city = "";
            var college = (string)small.Data[FirebaseConstants.College];
            var employeer = (string)small.Data[FirebaseConstants.Employeer];
            var job = (string)small.Data[FirebaseConstants.Job];
            var user = new UserSmall
            {
                UserId = small.Id, FirstName = firstName, Avatar = avatar,
                Birthday = birthday, City = city, College = college,
                Employeer = employeer, Job = job
            };
            // Only the exact, case-sensitive strings Bi, Gay and Straight set Orientation; an
            // empty, unrecognized or non-string value leaves it null.
            if (small.Data[FirebaseConstants.Orientation] is string orientation)
            {
                if (!string.IsNullOrEmpty(orientation))
                {
                    if ("Bi" == orientation) user.Orientation = Enums.Orientation.Bi;
                    if ("Gay" == orientation) user.Orientation = Enums.Orientation.Gay;
                    if ("Straight" == orientation) user.Orientation = Enums.Orientation.Straight;
                }
            }
            // Likewise only Male or Female set Gender; any other value leaves it null.
            if (small.Data[FirebaseConstants.Gender] is string gender)
            {
                if (!string.IsNullOrEmpty(gender))
                {
                    if (gender == "Male") user.Gender = Enums.Gender.Male;
                    if (gender == "Female") user.Gender = Enums.Gender.Female;
                }
            }
            return user;
        }
    }
}

using System;
using System.Text.RegularExpressions;
using alvaza.Models;

namespace alvaza.Helpers
{
    /// <summary>
    /// Each check returns null when the input is valid, else the message to show. Checks run in
    /// the order of the arguments and stop at the first failure.
    /// </summary>
    public static class Validators
    {
        /// <summary>
        /// Firebase refuses passwords shorter than this.
        /// </summary>
        const int MinimumPasswordLength = 6;
        public const int MinimumAge = 18;

        static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static string EmailErrorMessage(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return "Please enter your email address.";
            }
            if (!EmailPattern.IsMatch(email.Trim()))
            {
                return "Please enter a valid email address.";
            }
            return null;
        }

        public static string NewPasswordErrorMessage(string password, string confirmPassword)
        {
            if (string.IsNullOrEmpty(password))
            {
                return "Please enter a password.";
            }
            if (password.Length < MinimumPasswordLength)
            {
                return $"Your password must be at least {MinimumPasswordLength} characters long.";
            }
            if (password != confirmPassword)
            {
                return "Your passwords do not match.";
            }
            return null;
        }

        /// <summary>
        /// The avatar counts when a picked image or an already uploaded one is set.
        /// </summary>
        public static string UserProfileErrorMessage(SelectedImage avatar, string firstName, DateTime birthdate, string city)
        {
            if (avatar == null || (avatar.CustomImage == null && string.IsNullOrEmpty(avatar.RemoteFile)))
            {
                return "Please add a profile picture.";
            }
            if (string.IsNullOrWhiteSpace(firstName))
            {
                return "Please enter your first name.";
            }
            if (Utils.GetAgeFromDate(birthdate) < MinimumAge)
            {
                return $"You must be at least {MinimumAge} years old.";
            }
            if (string.IsNullOrWhiteSpace(city))
            {
                return "Please enter your city.";
            }
            return null;
        }

        public static string ChangePasswordErrorMessage(string currentPassword, string newPassword, string confirmNewPassword)
        {
            if (string.IsNullOrEmpty(currentPassword))
            {
                return "Please enter your current password.";
            }
            return NewPasswordErrorMessage(newPassword, confirmNewPassword);
        }
    }
}

/*
 * Tests the Settings page and the pages it opens by driving the app through Phone as a user would,
 * then checking both the screen and what the backend holds in the Firestore profile and Firebase
 * Auth. Each test begins with OpenSettings, which creates a new user through the backend,
 * optionally replaces their gallery, signs in and goes Profile, then "...", to reach Settings.
 * OpenSettings also sets _email, which PasswordIs reads later, so it must run before any password
 * check. The other helpers read the stored profile, answer dialogs in a fixed title and message
 * order, and list the photo items shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidDevice;
using alvaza.Helpers;
using Firebase.Server;
using Plugin.CloudFirestore;
using Plugin.FirebaseAuth;
using Xamarin.Essentials;
using Xunit;

namespace alvaza.Tests
{
    public class SettingsTests : PhoneTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this starts null every time and holds only
        /// the address OpenSettings made for the current test.
        /// </summary>
        private string _email;

        /// <summary>
        /// Signs a new user (Sam, Female, Straight, one photo) in and opens Settings from the
        /// Profile tab's settings button. Returns the uid.
        /// </summary>
        private string OpenSettings(params string[] photos)
        {
            // NewEmail adds a counter and a random suffix, so each test gets a user not yet in the
            // backend store, which lasts for the whole process.
            _email = NewEmail("Settings");
            var uid = CreateUser(_email, "Sam");
            // The gallery is replaced only when photos are given; otherwise the single p1.jpg URL
            // set by CreateUser stays, and the tests that select "p1.jpg" depend on it.
            if (photos.Length > 0)
                FirebaseServer.CallFunctionAs(uid, FirebaseConstants.Functions.EditPhotoGallery,
                    new Dictionary<string, object> { [FirebaseConstants.PhotoGallery] = photos.Cast<object>().ToList() }).GetAwaiter().GetResult();
            // Signing in after the profile is written means the app loads the full profile from
            // the start.
            StartSignedIn(_email);
            Phone.SwitchTab("Profile");
            // "Sam, " is the header's name followed by the age, so waiting for it makes sure the
            // profile has loaded before the settings button is tapped.
            Phone.WaitFor("Sam, ");
            Phone.Tap("...");
            Assert.Equal("SettingsPage", PageName);
            return uid;
        }

        /// <summary>
        /// "Profile Information" opens the Edit Profile action menu; answering with one of its
        /// choices should navigate straight to the named page.
        /// </summary>
        private void OpenEditPage(string option, string pageName)
        {
            Phone.Tap("Profile Information");
            Phone.Answer(option);
            Assert.Equal(pageName, PageName);
        }

        /// <summary>
        /// The shown page is read through OnMainThread so the lookup runs on the app's UI thread;
        /// tests compare the result to page class names such as "SettingsPage".
        /// </summary>
        private string PageName => Phone.OnMainThread(() => Phone.ShownPage.GetType().Name);

        /// <summary>
        /// Reads the profile document directly from Firestore rather than through the app; once the
        /// document is deleted, Data is expected to be null, which the delete-account test checks.
        /// </summary>
        private static IDictionary<string, object> Stored(string uid) =>
            CrossCloudFirestore.Current.Instance.Collection(FirebaseConstants.Firestore.UserProfileCollection)
                .Document(uid).GetAsync().GetAwaiter().GetResult().Data;

        /// <summary>
        /// The gallery field comes back as a List&lt;object&gt;; each entry is cast to string so it
        /// can be compared with the URL arrays the tests use.
        /// </summary>
        private static List<string> StoredPhotos(string uid) =>
            ((List<object>)Stored(uid)[FirebaseConstants.PhotoGallery]).Cast<string>().ToList();

        /// <summary>
        /// The next dialog must be an alert with exactly this title and message; the default answer
        /// "ok" dismisses plain notices, and confirmations pass "Yes" or "No".
        /// </summary>
        private void AnswerAlert(string title, string message, string answer = "ok")
        {
            var dialog = Phone.WaitForDialog();
            Assert.Equal(DialogKind.Alert, dialog.Kind);
            Assert.Equal(title, dialog.Title);
            Assert.Equal(message, dialog.Message);
            Phone.Answer(answer);
        }

        /// <summary>
        /// Saves the edit page with Update, checks it closed back to Settings, then goes back to
        /// the profile, which reloads as it appears.
        /// </summary>
        private void UpdateAndBackToProfile()
        {
            // Update both saves and pops the edit page, so the check that follows shows the page
            // closed back to Settings.
            Phone.Tap("Update");
            Assert.Equal("SettingsPage", PageName);
            // Returning to Profile makes it reload as it appears, so the checks that follow see
            // the saved values rather than the old ones.
            Phone.Back();
            Assert.Equal("ProfilePage", PageName);
        }

        /// <summary>
        /// Each social link shows as an image button labelled with the network name; a handle left
        /// empty should leave its button out.
        /// </summary>
        private bool ProfileShows(string socialButton) =>
            Phone.Screen.Controls.Any(c => c.Kind == ControlKind.ImageButton && c.Label == socialButton);

        private static string PhotoFile()
        {
            // A new temp file name for each call keeps repeated picks from overwriting one
            // another.
            var path = Path.Combine(Path.GetTempPath(), $"settings-{Guid.NewGuid():N}.jpg");
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
            return path;
        }

        private List<string> PhotoItems() =>
            Phone.Screen.Controls.Where(c => c.Kind == ControlKind.Item).Select(c => c.Label).ToList();

        /// <summary>
        /// Picking takes two dialogs in a fixed order: first the "Choose Photo" action sheet, then
        /// the gallery picker, which is answered with the file path.
        /// </summary>
        private void PickPhoto(string path)
        {
            Assert.Equal("Choose Photo", Phone.WaitForDialog().Title);
            Phone.Answer("Pick Image from Gallery");
            Assert.Equal(DialogKind.PickPhoto, Phone.WaitForDialog().Kind);
            Phone.Answer(path);
        }

        private bool PasswordIs(string password)
        {
            // Reauthenticating the signed-in user with this password shows whether it is the
            // current one; a FirebaseAuthException means it was refused. This needs a user to be
            // signed in.
            var credential = CrossFirebaseAuth.Current.EmailAuthProvider.GetCredential(_email, password);
            try
            {
                CrossFirebaseAuth.Current.Instance.CurrentUser.ReauthenticateAndRetrieveDataAsync(credential).GetAwaiter().GetResult();
                return true;
            }
            catch (FirebaseAuthException)
            {
                return false;
            }
        }

        // ------------------------------------------------------------------ settings

        [Fact]
        public void SettingsRows_OpenTheEditMenuAlertsAndOutsidePages()
        {
            var uid = OpenSettings();
            // The Settings page shows the app version string.
            Assert.True(Phone.Screen.Contains(AppInfo.VersionString));

            Phone.Tap("Profile Information");
            var menu = Phone.WaitForDialog();
            Assert.Equal("Edit Profile", menu.Title);
            // The menu's choices are checked in order, with Cancel last; answering Cancel must
            // leave the app on Settings.
            Assert.Equal(new[] { "Basic Info", "Personal Info", "Employment and Education", "Social Accounts", "Change Password", "Cancel" }, menu.Choices);
            Phone.Answer("Cancel");
            Assert.Equal("SettingsPage", PageName);

            Phone.Tap("Edit Photos");
            Assert.Equal("EditPhotosPage", PageName);
            Phone.Back();

            Phone.Tap("Push Notifications");
            // This alert has an empty title.
            AnswerAlert("", "Feature yet to be completed");

            // The count is read before the tap because the counter keeps rising through the test,
            // so only the increase of one is checked.
            var settingsOpened = Phone.SettingsOpenedCount;
            Phone.Tap("Location Settings");
            Assert.Equal(settingsOpened + 1, Phone.SettingsOpenedCount);

            var emails = Phone.Emails.Count;
            Phone.Tap("Send Report");
            // The email is sent asynchronously, so the test waits for the count to go up by one
            // before reading the last email.
            Phone.WaitUntil(() => Phone.Emails.Count == emails + 1);
            var report = Phone.Emails.Last();
            Assert.Equal("Settings Report", report.Subject);
            Assert.Equal(new[] { "reports@support.example" }, report.To);
            // The report body carries the uid of the signed-in user.
            Assert.Contains("UserId: " + uid, report.Body);

            Phone.Tap("Legal");
            Assert.Equal(new[] { "Terms and Conditions", "Privacy Policy", "End User License Agreement", "Cancel" }, Phone.WaitForDialog().Choices);
            Phone.Answer("Privacy Policy");
            // The chosen legal entry opens its URL outside the app, and the app stays on Settings.
            Assert.Equal(Constants.PrivacyPolicyUrl, Phone.OpenedUris.Last());
            Assert.Equal("SettingsPage", PageName);
        }

        [Fact]
        public void LogOut_ShowsLoginSignedOut()
        {
            OpenSettings();

            Phone.Tap("Log Out");

            // Navigation after sign-out is not immediate, so the test waits for LoginPage before
            // checking that no user is signed in.
            Phone.WaitUntil(() => Phone.ShownPage.GetType().Name == "LoginPage");
            Assert.Null(CrossFirebaseAuth.Current.Instance.CurrentUser);
        }

        [Fact]
        public void DeleteAccount_AfterConfirmingWithThePassword_RemovesAccountAndProfile()
        {
            var uid = OpenSettings();

            Phone.Tap("Delete");
            // Deleting takes a Yes on the confirmation alert and then the password typed into a
            // prompt.
            AnswerAlert("Delete Account", "Are you sure you want to delete your account? This cannot be undone.", "Yes");
            Assert.Equal(DialogKind.Prompt, Phone.WaitForDialog().Kind);
            Phone.Answer(Password);

            Phone.WaitUntil(() => Phone.ShownPage.GetType().Name == "LoginPage");
            // The profile document is gone.
            Assert.Null(Stored(uid));
            // Signing in again with the old details must fail, which shows the Auth account was
            // removed as well as the profile.
            Assert.ThrowsAny<FirebaseAuthException>(() =>
                CrossFirebaseAuth.Current.Instance.SignInWithEmailAndPasswordAsync(_email, Password).GetAwaiter().GetResult());
        }

        // ------------------------------------------------------------------ edit pages

        [Fact]
        public void EditBasicInfo_SavesNewAvatarNamesBirthdateAndCity()
        {
            var uid = OpenSettings();
            OpenEditPage("Basic Info", "EditBasicInfoPage");

            Phone.Tap("Change Avatar");
            PickPhoto(PhotoFile());
            Phone.Type("First Name", "Samuel");
            Phone.Type("Last Name", "Smith");
            Phone.Set("Birthdate", "1990-01-15");
            Phone.Type("City", "Lyon");
            UpdateAndBackToProfile();

            var stored = Stored(uid);
            Assert.Equal("Samuel", stored[FirebaseConstants.FirstName]);
            Assert.Equal("Smith", stored[FirebaseConstants.LastName]);
            Assert.Equal("Lyon", stored[FirebaseConstants.City]);
            // The birthday is stored as a Timestamp; converting it to local time and taking the
            // Date gives back the day that was picked, 1990-01-15.
            Assert.Equal(new DateTime(1990, 1, 15), ((Timestamp)stored[FirebaseConstants.Birthday]).ToDateTime().ToLocalTime().Date);
            var avatar = (string)stored[FirebaseConstants.Avatar];
            Assert.StartsWith("file://", avatar);
            Assert.True(File.Exists(new Uri(avatar).LocalPath));
            // The header shows "first name, age", and the age is worked out with the same Utils
            // helper the app uses.
            Phone.WaitFor($"Samuel, {Utils.GetAgeFromDate(new DateTime(1990, 1, 15))}");
            Assert.True(Phone.Screen.Contains("City: Lyon"));
        }

        [Fact]
        public void EditPersonalInfo_SavesAboutHeightGenderAndOrientation()
        {
            var uid = OpenSettings();
            OpenEditPage("Personal Info", "EditPersonalInfoPage");

            // Height uses two pickers; "Height (2)" is the inches picker. They are stored as "6'"
            // and "2\"" and shown joined as 6'2".
            Phone.Pick("Height", "6'");
            Phone.Pick("Height (2)", "2\"");
            Phone.Pick("Gender", "Male");
            Phone.Pick("Orientation", "Gay");
            Phone.Type("About You", "Likes long walks");
            UpdateAndBackToProfile();

            var stored = Stored(uid);
            Assert.Equal("Likes long walks", stored[FirebaseConstants.About]);
            Assert.Equal("6'", stored[FirebaseConstants.HeightFeet]);
            Assert.Equal("2\"", stored[FirebaseConstants.HeightInches]);
            Assert.Equal("Male", stored[FirebaseConstants.Gender]);
            Assert.Equal("Gay", stored[FirebaseConstants.Orientation]);
            Phone.WaitFor("Likes long walks");
            Assert.True(Phone.Screen.Contains("6'2\""));
            Assert.True(Phone.Screen.Contains("Gay"));
        }

        [Fact]
        public void EditEmployment_SavesCollegeJobAndEmployer()
        {
            var uid = OpenSettings();
            OpenEditPage("Employment and Education", "EditEmployementPage");

            Phone.Type("College", "MIT");
            Phone.Type("Job Position", "Pilot");
            Phone.Type("Employeer", "Air Lines");
            UpdateAndBackToProfile();

            var stored = Stored(uid);
            Assert.Equal("MIT", stored[FirebaseConstants.College]);
            Assert.Equal("Pilot", stored[FirebaseConstants.Job]);
            Assert.Equal("Air Lines", stored[FirebaseConstants.Employeer]);
            Phone.WaitFor("College: MIT");
            // Job and employer are shown joined as "job @ employer".
            Assert.True(Phone.Screen.Contains("Pilot @ Air Lines"));
        }

        [Fact]
        public void EditSocial_SavesTheHandles()
        {
            var uid = OpenSettings();
            OpenEditPage("Social Accounts", "EditSocialPage");

            // Clearing Instagram should store an empty or null handle and remove its button from
            // the profile.
            Phone.Type("Instagram Username", "");
            Phone.Type("Twitter Username", "sam_tw");
            Phone.Type("TikTok Username", "sam_tt");
            UpdateAndBackToProfile();

            var social = (IDictionary<string, object>)Stored(uid)[FirebaseConstants.SocialMediaAccounts];
            Assert.Equal("sam_tw", social[FirebaseConstants.Twitter]);
            Assert.Equal("sam_tt", social[FirebaseConstants.TikTok]);
            Assert.True(string.IsNullOrEmpty((string)social[FirebaseConstants.Instagram]));
            // The profile reloads asynchronously, so the test waits for the Twitter button before
            // checking the others.
            Phone.WaitUntil(screen => ProfileShows("twitter"));
            Assert.True(ProfileShows("tiktok"));
            Assert.False(ProfileShows("instagram"));
        }

        // ------------------------------------------------------------------ change password

        [Fact]
        public void ChangePassword_WrongCurrentPasswordIsRefused_ThenTheRightOneChangesIt()
        {
            OpenSettings();
            OpenEditPage("Change Password", "ChangePasswordPage");
            Phone.Tap("Update");
            // With the current password empty, Update is refused before any password check.
            AnswerAlert("Error", "Please enter your current password.");

            Phone.Type("Current Password", "not-it");
            Phone.Type("New Password", "newpass1");
            Phone.Type("Confirm New Password", "newpass1");
            Phone.Tap("Update");
            AnswerAlert("Error", "You did not enter your current password correctly");
            Assert.Equal("ChangePasswordPage", PageName);
            // After the wrong current password the page stays open and the account's password is
            // unchanged.
            Assert.True(PasswordIs(Password));

            // The new and confirm fields keep what was typed before, so only the current password
            // is typed again.
            Phone.Type("Current Password", Password);
            Phone.Tap("Update");
            AnswerAlert("Success", "Password successfully updated");

            Assert.Equal("SettingsPage", PageName);
            Assert.True(PasswordIs("newpass1"));
            // Once changed, the new password reauthenticates and the old one is refused.
            Assert.False(PasswordIs(Password));
        }

        // ------------------------------------------------------------------ edit photos

        [Fact]
        public void EditPhotos_AddsAPhotoAndDeletesTheSelectedOneAfterConfirming()
        {
            var uid = OpenSettings();
            Phone.Tap("Edit Photos");

            Phone.Tap("add");
            PickPhoto(PhotoFile());
            var photos = StoredPhotos(uid);
            Assert.Equal(2, photos.Count);
            Assert.Equal("https://alvaza.app/p1.jpg", photos[0]);
            Assert.StartsWith("file://", photos[1]);
            Phone.WaitUntil(screen => PhotoItems().Count == 2);

            Phone.Tap("delete");
            Phone.Select("p1.jpg");
            Phone.Tap("Confirm Delete");
            // Delete enters selection mode, where the "Confirm Delete" button appears; the alert
            // counts what is selected, here "1 photos".
            AnswerAlert("Confirm Delete", "Are you sure you want to delete 1 photos?", "Yes");

            Assert.Equal(new[] { photos[1] }, StoredPhotos(uid));
            Assert.Single(PhotoItems());
            Assert.False(Phone.Screen.Contains("p1.jpg"));
            // After deleting, the selection mode is left and its button is hidden.
            Assert.False(Phone.Screen.Contains("Confirm Delete"));
        }

        // ------------------------------------------------------------------ rules

        /// <summary>
        /// HasChanges counts a gender or orientation other than the profile's as a change; the
        /// "no answer" entries (Gender, Orientation) are sent as "".
        /// </summary>
        [Theory]
        [InlineData("Gender", "Orientation", "New about", "", "", "New about")]
        [InlineData("Gender", "Bi", null, "", "Bi", "About Sam")]
        [InlineData("Male", "Orientation", null, "Male", "", "About Sam")]
        public void EditPersonalInfo_NoAnswerEntries(string gender, string orientation, string about,
            string storedGender, string storedOrientation, string storedAbout)
        {
            var uid = OpenSettings();
            OpenEditPage("Personal Info", "EditPersonalInfoPage");

            // In the second row, "Gender" is the no-answer entry, so gender is stored as "",
            // orientation becomes "Bi" and About stays "About Sam".
            Phone.Pick("Gender", gender);
            Phone.Pick("Orientation", orientation);
            if (about != null)
                Phone.Type("About You", about);
            Phone.Tap("Update");

            // Every row differs from the profile, so each counts as a change, saves, and returns
            // to Settings.
            Assert.Equal("SettingsPage", PageName);
            var stored = Stored(uid);
            Assert.Equal(storedGender, stored[FirebaseConstants.Gender]);
            Assert.Equal(storedOrientation, stored[FirebaseConstants.Orientation]);
            Assert.Equal(storedAbout, stored[FirebaseConstants.About]);
        }

        /// <summary>
        /// The second press of delete asks only when something is selected, deletes only when
        /// confirmed, and always leaves selection mode.
        /// </summary>
        [Theory]
        [InlineData(0, null)]
        [InlineData(2, "No")]
        public void EditPhotos_DeleteWithoutSelectionOrConfirmationKeepsThePhotos(int selected, string answer)
        {
            var photos = new[] { "https://alvaza.app/g1.jpg", "https://alvaza.app/g2.jpg", "https://alvaza.app/g3.jpg" };
            var uid = OpenSettings(photos);
            Phone.Tap("Edit Photos");

            Phone.Tap("delete");
            // Selects the first selected photos: none for the row with 0, g1 and g2 for the row
            // with 2.
            foreach (var photo in photos.Take(selected))
                Phone.Select(photo);
            Phone.Tap("Confirm Delete");
            // With nothing selected, no alert appears; with two selected, the alert says "2
            // photos" and "No" keeps them.
            if (answer == null)
                Assert.Null(Phone.Dialog);
            else
                AnswerAlert("Confirm Delete", $"Are you sure you want to delete {selected} photos?", answer);

            Assert.Equal(photos, StoredPhotos(uid));
            // Each URL is still shown on screen and all three remain stored.
            Assert.All(photos, photo => Assert.True(Phone.Screen.Contains(photo)));
            Assert.False(Phone.Screen.Contains("Confirm Delete"));
        }

        /// <summary>
        /// A failed save takes the change back on the screen and shows the error.
        /// </summary>
        [Theory]
        [InlineData("add")]
        [InlineData("delete")]
        public async Task EditPhotos_FailedSaveRestoresTheList(string action)
        {
            var uid = OpenSettings();
            Phone.Tap("Edit Photos");
            // The profile document is deleted before acting, so the save that follows fails and
            // the app shows an Error alert.
            await CrossCloudFirestore.Current.Instance.Collection(FirebaseConstants.Firestore.UserProfileCollection)
                .Document(uid).DeleteAsync();

            Phone.Tap(action);
            if (action == "add")
            {
                PickPhoto(PhotoFile());
            }
            else
            {
                Phone.Select("p1.jpg");
                Phone.Tap("Confirm Delete");
                // This answers the delete confirmation alert.
                Phone.Answer("Yes");
            }

            Assert.Equal("Error", Phone.WaitForDialog().Title);
            Phone.Answer("ok");
            // Whether adding or deleting, the screen goes back to the one original photo.
            Assert.Equal(new[] { "https://alvaza.app/p1.jpg" }, PhotoItems());
        }
    }
}

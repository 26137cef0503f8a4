/*
 * End-to-end tests that drive the app through the simulated Phone from PhoneTest: launch and
 * onboarding, login, password reset, account creation, and the registration steps of personal
 * info, employment, social accounts and photos. Each test acts by control label (tap, type, pick,
 * set, swipe), waits for a page or dialog, and then checks state in several places: the partial
 * registration kept by Utils (read on the main thread), the Firebase Auth current user, the reset
 * e-mails recorded by FirebaseServer, and the Firestore profile. The helpers chain, each starting
 * from the one before: RegisterUntilPhotos, RegisterUntilPersonalInfo, FillRegisterForm,
 * StartSignedOut. A dialog must be answered before the next action, which is why AssertAlert
 * answers it.
 */
using System;
using System.IO;
using System.Linq;
using AndroidDevice;
using alvaza.Helpers;
using alvaza.Models.Requests;
using alvaza.Pages;
using alvaza.Pages.LoginAndRegistration;
using Firebase.Server;
using Plugin.CloudFirestore;
using Plugin.FirebaseAuth;
using Xunit;

namespace alvaza.Tests
{
    public class LoginAndRegistrationTests : PhoneTest
    {
        // ------------------------------------------------------------ jobs

        [Fact]
        public void Start_ShowsOnboardingFirstThenLoginAndForASignedInUserTheMainTabs()
        {
            // Starting with onboarding not yet seen shows onboarding, while the default start
            // (next) goes straight to login.
            StartSignedOut(onboardingSeen: false);
            Assert.IsType<OnboardingPage>(Phone.ShownPage);

            StartSignedOut();
            Assert.IsType<LoginPage>(Phone.ShownPage);

            var email = NewEmail("start");
            CreateUser(email, "Stella");
            // A signed-in user is launched again with Phone.Start; the using statement disposes
            // that second session when the test ends.
            StartSignedIn(email);
            using var relaunched = Phone.Start();
            relaunched.WaitUntil(screen => screen.Page is DashboardPage);
            // The Messages tab shows that the tabbed dashboard is up, not just some page.
            Assert.Contains(relaunched.Screen.Controls, c => c.Kind == ControlKind.Tab && c.Label == "Messages");
        }

        [Fact]
        public void Onboarding_SwipingToTheLastPageLeadsToLogin()
        {
            StartSignedOut(onboardingSeen: false);
            Phone.Swipe("carousel", "next");
            // One swipe does not yet leave onboarding; the second one does.
            Assert.IsType<OnboardingPage>(Phone.ShownPage);
            Phone.Swipe("carousel", "next");

            Phone.WaitUntil(screen => screen.Page is LoginPage);
            // Reaching login also records that onboarding was seen.
            Assert.True(Utils.HasSeenOnboarding());
        }

        [Fact]
        public void Login_RightCredentialsOpenTheTabs_WrongPasswordOrEmptyFieldAlert()
        {
            var email = NewEmail("login");
            CreateUser(email, "Lola");
            StartSignedOut();

            // With both fields empty, the email is checked first; then, with only the email typed,
            // the password.
            Phone.Tap("Login");
            AssertAlert("Missing Data", "Please enter your email address.");
            Phone.Type("Email", email);
            Phone.Tap("Login");
            AssertAlert("Missing Data", "Please enter your password.");
            Phone.Type("Password", "wrong-password");
            Phone.Tap("Login");
            // A wrong password gives an Error dialog, leaves nobody signed in and stays on the
            // login page.
            Assert.Equal("Error", Phone.WaitForDialog().Title);
            Phone.Answer("Ok");
            Assert.Null(CrossFirebaseAuth.Current.Instance.CurrentUser);
            Assert.IsType<LoginPage>(Phone.ShownPage);

            Phone.Type("Password", Password);
            Phone.Tap("Login");
            Phone.WaitUntil(screen => screen.Page is DashboardPage);
            Assert.Equal(email, CrossFirebaseAuth.Current.Instance.CurrentUser.Email);
        }

        [Fact]
        public void ResetPassword_SendsTheEmail_OrAlertsOnABadAddress()
        {
            var email = NewEmail("reset");
            CreateUser(email, "Rita");
            StartSignedOut();
            Phone.Tap("Recover password");
            Assert.IsType<ResetPasswordPage>(Phone.ShownPage);

            // A malformed address is rejected by the app before anything reaches the server, so no
            // reset e-mail is recorded for it.
            Phone.Type("Email", "not-an-address");
            Phone.Tap("Send Email");
            AssertAlert("Missing Data", "Please enter a valid email address.");
            Assert.DoesNotContain(FirebaseServer.SentPasswordResetEmails, sent => sent.Email == "not-an-address");

            Phone.Type("Email", email);
            Phone.Tap("Send Email");
            // Success is alerted and then login is shown again.
            AssertAlert("Success", "A password reset email has been sent to " + email);
            Assert.Contains(FirebaseServer.SentPasswordResetEmails, sent => sent.Email == email);
            Phone.WaitUntil(screen => screen.Page is LoginPage);
        }

        [Fact]
        public void CreateAccount_ChecksEachFieldInOrder_OpensLegalDocs_CreatesAccountAndKeepsRegistration()
        {
            StartSignedOut();
            Phone.Tap("Create Account");
            Assert.IsType<RegisterPage>(Phone.ShownPage);
            Phone.Tap("Privacy Policy");
            Phone.Tap("Terms and Conditions");
            Phone.Tap("End User License Agreement");
            // TakeLast(3) compares only the three links tapped here, in tap order.
            Assert.Equal(new[] { Constants.PrivacyPolicyUrl, Constants.TermsConditionsUrl, Constants.EULAUrl },
                Phone.OpenedUris.TakeLast(3));

            var email = NewEmail("create");
            // Each ExpectCreateAlert taps Create Account and expects the error for the first field
            // still wrong. Fixing the fields one at a time proves this order: terms, email,
            // password, length, match, avatar, first name, age, city.
            ExpectCreateAlert("You must agree to terms and conditions to register.");
            Phone.Set("By clicking this box", "on");
            ExpectCreateAlert("Please enter your email address.");
            Phone.Type("Email (Required)", email);
            ExpectCreateAlert("Please enter a password.");
            // Five characters, one short of the six-character minimum.
            Phone.Type("Password (Required)", "12345");
            ExpectCreateAlert("Your password must be at least 6 characters long.");
            Phone.Type("Password (Required)", Password);
            ExpectCreateAlert("Your passwords do not match.");
            Phone.Type("Confirm Password (Required)", Password);
            ExpectCreateAlert("Please add a profile picture.");
            var avatar = PickPhoto("Choose Avatar", "avatar");
            ExpectCreateAlert("Please enter your first name.");
            Phone.Type("First Name (Required)", "Ann");
            // Today minus 18 years plus one day is one day before the 18th birthday, so the age
            // check fails; the next date, decades earlier, passes.
            Phone.Set("Birthdate (Required)", DateTime.Today.AddYears(-18).AddDays(1).ToString("yyyy-MM-dd"));
            ExpectCreateAlert("You must be at least 18 years old.");
            Phone.Set("Birthdate (Required)", "1990-04-02");
            ExpectCreateAlert("Please enter your city.");
            Phone.Type("City (Required)", "Lyon");

            Phone.Tap("Create Account");
            Phone.WaitUntil(screen => screen.Page is RegisterPersonalInfoPage);
            // Creating the account signs the new user in, and the first registration step is kept
            // in the partial registration.
            Assert.Equal(email, CrossFirebaseAuth.Current.Instance.CurrentUser.Email);
            var kept = PartialRegistration();
            Assert.Equal(("Ann", "Lyon"), (kept.FirstName, kept.City));
            // The kept avatar is a file URI whose file holds the same bytes as the picked photo,
            // with "avatars" in its address.
            Assert.Equal(File.ReadAllBytes(avatar), File.ReadAllBytes(new Uri(kept.Avatar).LocalPath));
            Assert.Contains("avatars", kept.Avatar);
        }

        [Fact]
        public void RegisterPersonalInfo_ContinueKeepsAboutHeightGenderAndOrientation()
        {
            RegisterUntilPersonalInfo();
            Phone.Type("About You", "Loves maps");
            // Height is picked in two pickers, feet then inches, and kept as the picked text, '
            // and " included.
            Phone.Pick("Height", "5'");
            Phone.Pick("Height (2)", "10\"");
            Phone.Pick("Gender", "Female");
            Phone.Pick("Orientation", "Bi");
            Phone.Tap("Continue");

            Phone.WaitUntil(screen => screen.Page is RegisterEmploymentInfoPage);
            var kept = PartialRegistration();
            Assert.Equal(("Loves maps", "5'", "10\"", "Female", "Bi"),
                (kept.About, kept.HeightFeet, kept.HeightInches, kept.Gender, kept.Orientation));
            // The first name from the register page survives this step.
            Assert.Equal("Ann", kept.FirstName);

            // The modal steps have one close button, also after coming back to a step.
            Phone.Back();
            Phone.WaitUntil(screen => screen.Page is RegisterPersonalInfoPage);
            // Single fails on zero close buttons as well as on a duplicate one.
            Assert.Single(Phone.Screen.Controls, c => c.Kind == ControlKind.ToolbarItem && c.Label == "Close Modal");
            Phone.Tap("Close Modal");
            Phone.WaitUntil(screen => screen.Page is RegisterPage);
        }

        [Fact]
        public void RegisterEmployment_ContinueKeepsCollegeJobAndEmployer()
        {
            RegisterUntilPersonalInfo();
            // One skip passes the personal info step to reach employment.
            Phone.Tap("Skip for now");
            Phone.Type("College", "Sorbonne");
            Phone.Type("Job Position", "Baker");
            Phone.Type("Employeer", "Boulangerie");
            Phone.Tap("Continue");

            Phone.WaitUntil(screen => screen.Page is RegisterSocialAccountsPage);
            var kept = PartialRegistration();
            Assert.Equal(("Sorbonne", "Baker", "Boulangerie"), (kept.College, kept.Job, kept.Employeer));
        }

        [Fact]
        public void RegisterSocialAccounts_ContinueKeepsTheSixHandles()
        {
            RegisterUntilPersonalInfo();
            Phone.Tap("Skip for now");
            Phone.Tap("Skip for now");
            var names = new[] { "Facebook", "Instagram", "LinkedIn", "Snapchat", "TikTok", "Twitter" };
            foreach (var name in names)
                Phone.Type(name + " Username", "ann_" + name.ToLowerInvariant());
            Phone.Tap("Continue");

            Phone.WaitUntil(screen => screen.Page is RegisterPhotosPage);
            var social = PartialRegistration().Social;
            // The six handles are compared in the order of names.
            Assert.Equal(names.Select(name => "ann_" + name.ToLowerInvariant()),
                new[] { social.Facebook, social.Instagram, social.LinkedIn, social.Snapchat, social.TikTok, social.Twitter });
        }

        [Fact]
        public void RegisterPhotos_AddRemoveSelectedAfterConfirming_FinishCreatesProfileAndOpensTabs()
        {
            // RegisterUntilPhotos returns the uid of the signed-in user, used to read the profile
            // afterwards.
            var uid = RegisterUntilPhotos();
            var first = PickPhoto("Add Photo", "first");
            PickPhoto("Add Photo", "second");
            // Photos are kept as URLs in pick order, so photos[0] is the first pick.
            var photos = PartialRegistration().Photos;
            Assert.Equal(2, photos.Count);
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(new Uri(photos[0]).LocalPath));

            // Remove mode is entered, the second photo is selected, and the confirmation counts
            // the selection ("1 photos").
            Phone.Tap("Remove Photos");
            Phone.Select(PhotoItem(photos[1]));
            Phone.Tap("Confirm Delete");
            var confirm = Phone.WaitForDialog();
            Assert.Equal("Are you sure you want to delete 1 photos?", confirm.Message);
            Phone.Answer("Yes");
            Assert.Equal(new[] { photos[0] }, PartialRegistration().Photos);

            // Finishing writes the Firestore profile with only the remaining photo and empties the
            // partial registration, so FirstName reads null.
            Phone.Tap("Finish Registration");
            Phone.WaitUntil(screen => screen.Page is DashboardPage);
            var profile = Profile(uid);
            Assert.Equal("Ann", profile[FirebaseConstants.FirstName]);
            // The gallery comes back from Firestore as an untyped sequence, so it is cast to
            // objects before comparing.
            Assert.Equal(new object[] { photos[0] }, ((System.Collections.IEnumerable)profile[FirebaseConstants.PhotoGallery]).Cast<object>());
            Assert.Null(PartialRegistration().FirstName);
        }

        // ------------------------------------------------------------ rules

        [Theory]
        [InlineData(nameof(RegisterPersonalInfoPage))]
        [InlineData(nameof(RegisterEmploymentInfoPage))]
        [InlineData(nameof(RegisterSocialAccountsPage))]
        public void Registration_SkipMovesOnWithoutKeepingWhatWasTyped(string step)
        {
            // The step name sets the number of skips: none for personal info, one for employment,
            // two for social accounts.
            RegisterUntilPersonalInfo();
            if (step != nameof(RegisterPersonalInfoPage))
                Phone.Tap("Skip for now");
            if (step == nameof(RegisterSocialAccountsPage))
                Phone.Tap("Skip for now");
            var entry = Phone.Screen.Controls.First(c => c.Kind == ControlKind.Entry || c.Kind == ControlKind.Editor);
            // Text goes into the first entry or editor on the step, whatever its label, by its
            // index.
            Phone.Type(entry.Index, "typed then skipped");
            // The registration is snapshotted as JSON so that any changed field shows up in one
            // comparison.
            var before = Newtonsoft.Json.JsonConvert.SerializeObject(PartialRegistration());

            Phone.Tap("Skip for now");
            // The wait ends as soon as the page type is no longer the skipped step.
            Phone.WaitUntil(screen => screen.Page.GetType().Name != step);
            Assert.Equal(before, Newtonsoft.Json.JsonConvert.SerializeObject(PartialRegistration()));
            // Typing alone stores nothing, and skipping stores nothing either.
            Assert.DoesNotContain("typed then skipped", before);
        }

        /// <summary>
        /// The pickers' prompt items ("Gender", "Orientation") are stored as null. In the second
        /// row, Male is picked and Orientation left at its prompt, giving (Male, null).
        /// </summary>
        [Theory]
        [InlineData("Gender", "Orientation", null, null)]
        [InlineData("Male", "Orientation", "Male", null)]
        [InlineData("Gender", "Straight", null, "Straight")]
        public void RegisterPersonalInfo_NoAnswerEntriesAreStoredAsNull(string gender, string orientation, string storedGender, string storedOrientation)
        {
            RegisterUntilPersonalInfo();
            Phone.Pick("Gender", gender);
            Phone.Pick("Orientation", orientation);
            Phone.Tap("Continue");

            Phone.WaitUntil(screen => screen.Page is RegisterEmploymentInfoPage);
            var kept = PartialRegistration();
            Assert.Equal((storedGender, storedOrientation), (kept.Gender, kept.Orientation));
        }

        [Fact]
        public void CreateAccount_WithAnEmailAlreadyRegistered_AlertsAndStaysSignedOut()
        {
            var email = NewEmail("taken");
            CreateUser(email, "Tia");
            // FillRegisterForm ends by tapping Create Account with an e-mail that is already
            // registered.
            FillRegisterForm(email);

            Assert.Equal("Error", Phone.WaitForDialog().Title);
            Phone.Answer("Ok");
            Assert.IsType<RegisterPage>(Phone.ShownPage);
            Assert.Null(CrossFirebaseAuth.Current.Instance.CurrentUser);
        }

        [Fact]
        public void RegisterPhotos_AnsweringNoKeepsTheSelectedPhotos()
        {
            RegisterUntilPhotos();
            PickPhoto("Add Photo", "kept");
            var photos = PartialRegistration().Photos;

            Phone.Tap("Remove Photos");
            Phone.Select(PhotoItem(photos[0]));
            Phone.Tap("Confirm Delete");
            Phone.WaitForDialog();
            Phone.Answer("No");

            // Answering No changes no photo, the photo item is still listed, and Confirm Delete is
            // no longer on screen.
            Assert.Equal(photos, PartialRegistration().Photos);
            Assert.Contains(Phone.Screen.Controls, c => c.Kind == ControlKind.Item);
            Assert.DoesNotContain(Phone.Screen.Controls, c => c.Label == "Confirm Delete");
        }

        // ------------------------------------------------------------ helpers

        private void AssertAlert(string title, string message)
        {
            // Checks title and message together, then answers Ok so the dialog does not block the
            // next action.
            var dialog = Phone.WaitForDialog();
            Assert.Equal((title, message), (dialog.Title, dialog.Message));
            Phone.Answer("Ok");
        }

        private void ExpectCreateAlert(string message)
        {
            Phone.Tap("Create Account");
            AssertAlert("Error", message);
        }

        private static string PhotoFile(string name)
        {
            // A fresh Guid in the name keeps temp files from clashing across runs and calls.
            var path = Path.Combine(Path.GetTempPath(), $"t1-{name}-{Guid.NewGuid():N}.jpg");
            // Each file holds a new Guid's 16 random bytes, so the byte comparisons tell one photo
            // from another.
            File.WriteAllBytes(path, Guid.NewGuid().ToByteArray());
            return path;
        }

        private string PickPhoto(string button, string name)
        {
            var path = PhotoFile(name);
            // The button opens a choice dialog, where the gallery is picked; the following dialog
            // is the file picker, answered with the path.
            Phone.Tap(button);
            Phone.WaitForDialog();
            Phone.Answer("Pick Image from Gallery");
            Phone.WaitForDialog();
            Phone.Answer(path);
            return path;
        }

        private string PhotoItem(string url) =>
            Phone.Screen.Controls.Single(c => c.Kind == ControlKind.Item && Equals(c.Item, url)).Index.ToString();

        /// <summary>
        /// Utils is read through Phone.OnMainThread, on the app's main thread.
        /// </summary>
        private NewUserRequest PartialRegistration() => Phone.OnMainThread(Utils.GetPartialRegistration);

        private static System.Collections.Generic.IDictionary<string, object> Profile(string uid) =>
            CrossCloudFirestore.Current.Instance.Collection(FirebaseConstants.Firestore.UserProfileCollection)
                .Document(uid).GetAsync().GetAwaiter().GetResult().Data;

        /// <summary>
        /// Creates an account named Ann through the register page; returns its e-mail.
        /// </summary>
        private string RegisterUntilPersonalInfo()
        {
            var email = NewEmail("ann");
            FillRegisterForm(email);
            Phone.WaitUntil(screen => screen.Page is RegisterPersonalInfoPage);
            return email;
        }

        private void FillRegisterForm(string email)
        {
            // Fills every field with a valid value and taps Create Account without waiting, so
            // callers wait for whatever page or dialog they expect.
            StartSignedOut();
            Phone.Tap("Create Account");
            PickPhoto("Choose Avatar", "avatar");
            Phone.Type("Email (Required)", email);
            Phone.Type("Password (Required)", Password);
            Phone.Type("Confirm Password (Required)", Password);
            Phone.Type("First Name (Required)", "Ann");
            Phone.Set("Birthdate (Required)", "1990-04-02");
            Phone.Type("City (Required)", "Lyon");
            Phone.Set("By clicking this box", "on");
            Phone.Tap("Create Account");
        }

        private string RegisterUntilPhotos()
        {
            RegisterUntilPersonalInfo();
            // Three skips move past personal info, employment and social accounts.
            Phone.Tap("Skip for now");
            Phone.Tap("Skip for now");
            Phone.Tap("Skip for now");
            Phone.WaitUntil(screen => screen.Page is RegisterPhotosPage);
            return CrossFirebaseAuth.Current.Instance.CurrentUser.Uid;
        }
    }
}

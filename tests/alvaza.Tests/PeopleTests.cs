/*
 * Checks the discovery features end to end: the dashboard list, the map, other users' profiles,
 * the user's own profile and the photo page. Each test creates users at a fresh random place from
 * `NewPlace` so that users made by other tests are not nearby. It then signs in there and drives
 * the app through `Phone`. Screens are read back as control labels through `ShownNames` and
 * `Names`, and stored data through `Document`. The theories at the end pin the gender, orientation
 * and sign filters, and how profile documents are read into `UserSmall` and `UserProfile` and sent
 * back in an update request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidDevice;
using alvaza.Enums;
using alvaza.Models;
using alvaza.PageModels;
using alvaza.Pages;
using alvaza.Services;
using Firebase.Server;
using FreshMvvm;
using Plugin.CloudFirestore;
using Xunit;

namespace alvaza.Tests
{
    /// <summary>
    /// Each test builds its own users and place, so no state passes between tests besides the
    /// shared `Random`.
    /// </summary>
    public class PeopleTests : PhoneTest
    {
        /// <summary>
        /// Shared by all tests; `NewPlace` locks it, since `System.Random` is not safe to use from
        /// several threads at once.
        /// </summary>
        private static readonly Random Random = new Random();

        // ------------------------------------------------------------ jobs

        [Fact]
        public void Dashboard_ListsNearbyPeopleOfTheSoughtGenderWithinTheRadius_RefreshesAndOpensAProfile()
        {
            var (lat, lon) = NewPlace();
            var me = NewEmail("dash");
            // Mia is a straight woman, so of the nearby users only men should be listed.
            CreateUser(me, "Mia", "Female", "Straight");
            // Bob and Eve are 0.02 degrees of latitude away, about 1.4 miles. Carl is 0.15 degrees
            // away, about 10.4 miles: outside the 5-mile default but inside 20.
            CreateUser(NewEmail("bob"), "Bob", "Male", latitude: lat + 0.02, longitude: lon);
            CreateUser(NewEmail("eve"), "Eve", "Female", latitude: lat + 0.02, longitude: lon);
            CreateUser(NewEmail("carl"), "Carl", "Male", latitude: lat + 0.15, longitude: lon);

            var uid = StartSignedIn(me, lat, lon);
            // The end-of-list text names the radius in use. Once it shows, the list has finished
            // loading, and Eve is left out as a woman.
            Phone.WaitFor("No more users within 5 miles");
            Assert.Equal(new[] { "Bob" }, Names(ControlKind.Item));
            // Loading the dashboard stores the user's own location.
            Assert.NotNull(Document("userLocation", uid));

            // The list is filled on the main thread, as its view needs.
            var offMainThread = new List<bool>();
            // Each change to the list records whether it happened off the main thread. A result of
            // exactly `{ false }` proves there was at least one change and that every change was
            // on the main thread.
            Phone.OnMainThread(() => ((DashboardPageModel)Phone.ShownPage.BindingContext).Users.CollectionChanged +=
                (sender, e) => offMainThread.Add(Xamarin.Forms.Device.IsInvokeRequired));
            Phone.Set("comfort zone", "20");
            Phone.WaitFor("No more users within 20 miles");
            Assert.Equal(new[] { "Bob", "Carl" }, Names(ControlKind.Item));
            Assert.Equal(new[] { false }, offMainThread.Distinct());

            // Dan is only 0.01 degrees of longitude away, under 0.7 miles at any latitude, so
            // after a pull-to-refresh he should lead the list.
            CreateUser(NewEmail("dan"), "Dan", "Male", latitude: lat, longitude: lon + 0.01);
            Phone.Refresh();
            Phone.WaitFor("Dan");
            // Nearest first.
            Assert.Equal(new[] { "Dan", "Bob", "Carl" }, ShownNames(ControlKind.Item));

            Phone.Tap("Bob");
            Phone.WaitFor("About Bob");
            Assert.IsType<OtherProfilePage>(Phone.ShownPage);
        }

        [Fact]
        public void Dashboard_WithoutLocationPermission_ShowsTheNoticeThatOpensSettings()
        {
            var (lat, lon) = NewPlace();
            var me = NewEmail("nolocation");
            CreateUser(me, "Nora");
            var uid = StartSignedIn(me, lat, lon);
            Phone.WaitFor("Singles around you");

            // With location permission taken away, a refresh asks for it through the system
            // dialog; denying it must leave the notice and store no location for the user.
            Phone.SetLocationPermission(false);
            Phone.Refresh();
            Assert.Equal(DialogKind.Permission, Phone.WaitForDialog().Kind);
            Phone.Answer("deny");

            Phone.WaitFor("User location is required to see others close to you");
            Assert.Null(Document("userLocation", uid));
            Phone.Tap("Open Settings");
            // The notice's button opens the system settings exactly once.
            Assert.Equal(1, Phone.SettingsOpenedCount);
        }

        [Fact]
        public void Map_AsksOnceToShowTheUser_PinsNearbyPeople_FilterMovesAndHides_PinOpensProfile()
        {
            var (lat, lon) = NewPlace();
            var me = NewEmail("map");
            CreateUser(me, "Mia");
            // Bob (0.02 degrees north) and Eve (0.03 degrees east) are within the default map
            // distance. Carl, 0.2 degrees north or about 13.8 miles away, is not.
            CreateUser(NewEmail("bob"), "Bob", "Male", latitude: lat + 0.02, longitude: lon);
            CreateUser(NewEmail("eve"), "Eve", "Female", latitude: lat, longitude: lon + 0.03);
            CreateUser(NewEmail("carl"), "Carl", "Male", latitude: lat + 0.2, longitude: lon);
            var uid = StartSignedIn(me, lat, lon);

            Phone.SwitchTab("Map");
            // The map's first visit asks whether to show the user. "Yes!" sets `showOnMap` on the
            // user's location document.
            Assert.Equal("Would you like to show on the map?", Phone.WaitForDialog().Title);
            Phone.Answer("Yes!");
            Assert.Equal(true, Document("userLocation", uid)["showOnMap"]);
            // The test waits for the pin count before comparing names, because pins arrive after
            // the map shows.
            Phone.WaitUntil(screen => Names(ControlKind.Pin).Length == 2);
            Assert.Equal(new[] { "Bob", "Eve" }, Names(ControlKind.Pin));

            // Dan, 0.02 degrees south, is added and the map refreshed. The test waits for both the
            // loading text to go and the third pin to come.
            CreateUser(NewEmail("dan"), "Dan", "Male", latitude: lat - 0.02, longitude: lon);
            Phone.Refresh();
            Phone.WaitUntil(screen => !screen.Contains("Loading Users...") && Names(ControlKind.Pin).Length == 3);
            Assert.Equal(new[] { "Bob", "Dan", "Eve" }, Names(ControlKind.Pin));

            // The pins are set on the main thread, as the map needs.
            var offMainThread = new List<bool>();
            // Records only the changes of `MapPins`. As on the dashboard, `{ false }` means they
            // happened, and only on the main thread.
            Phone.OnMainThread(() => ((MapPageModel)Phone.ShownPage.BindingContext).PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(MapPageModel.MapPins))
                    offMainThread.Add(Xamarin.Forms.Device.IsInvokeRequired);
            });
            // In the filter, switching off "Show me on the map" clears `showOnMap`. Raising the
            // distance to 20 miles brings in Carl once the filter closes.
            Phone.Tap("filter");
            Phone.Tap("Show me on the map");
            Phone.WaitFor("(Not showing on map)");
            Assert.Equal(false, Document("userLocation", uid)["showOnMap"]);
            Phone.Set("Distance", "20");
            Phone.Tap("Close");
            Phone.WaitUntil(screen => Names(ControlKind.Pin).Length == 4);
            Assert.Equal(new[] { "Bob", "Carl", "Dan", "Eve" }, Names(ControlKind.Pin));
            Assert.Equal(new[] { false }, offMainThread.Distinct());

            // Leaving the map and coming back must not ask again about showing the user.
            Phone.SwitchTab("Dashboard");
            Phone.SwitchTab("Map");
            Assert.Null(Phone.Dialog);

            Phone.Tap("Bob");
            Phone.WaitFor("About Bob");
            Assert.IsType<OtherProfilePage>(Phone.ShownPage);
        }

        [Fact]
        public void OtherProfile_ShowsDetails_SocialButtonOpensTheWebPage_SendAMessageOpensTheChat()
        {
            OpenBobsProfile();
            Assert.Equal("Bob", Phone.Screen.Title);
            // Each expected text is passed as the assertion message, so a failure names the
            // missing detail. Height is shown as feet and inches joined.
            foreach (var text in new[] { "Sorbonne", "Chef @ Cafe", "5'10\"", "Gemini", "Straight", "City: Paris" })
                Assert.True(Phone.Screen.Contains(text), text);

            // Tapping the social icon opens Bob's account page in the browser.
            Phone.Tap("instagram");
            Assert.Contains("https://instagram.com/insta_Bob", Phone.OpenedUris);

            Phone.Tap("Send a Message");
            Phone.WaitUntil(screen => screen.Page is MessageDetailPage);
        }

        [Fact]
        public void OtherProfile_BlocksAfterConfirming_UnblocksAndReports()
        {
            var bob = OpenBobsProfile();

            // Blocking from a profile asks for confirmation, then swaps the button to "Unblock
            // User" and hides "Send a Message".
            Phone.Tap("Block User");
            Assert.Equal("Confirm Block", Phone.WaitForDialog().Title);
            Phone.Answer("Yes");
            Assert.Equal("You have succssfully blocked this user.", Phone.WaitForDialog().Message);
            Phone.Answer("Ok");
            Assert.True(Phone.Screen.Contains("Unblock User"));
            Assert.False(Phone.Screen.Contains("Send a Message"));

            // Reopening Bob's profile from the dashboard still shows him as blocked, so the block
            // was stored rather than kept only on the page.
            Phone.Back();
            Phone.Tap("Bob");
            Phone.WaitFor("Unblock User");
            // Unblocking needs no confirmation and brings both buttons back.
            Phone.Tap("Unblock User");
            Assert.Equal("You have succssfully unblocked this user.", Phone.WaitForDialog().Message);
            Phone.Answer("Ok");
            Assert.True(Phone.Screen.Contains("Block User"));
            Assert.True(Phone.Screen.Contains("Send a Message"));

            Phone.Tap("Report User");
            // `Last` is used because the report email is the newest of those the phone has sent.
            Assert.Contains("Other User Id: " + bob, Phone.Emails.Last().Body);
        }

        [Fact]
        public async Task OwnProfile_ShowsDetailsSocialAndPhoto_SettingsButton_ReloadsOnReturn()
        {
            var me = NewEmail("own");
            var uid = CreateUser(me, "Olga");
            // Only the latitude of a fresh place is used, with longitude 0.
            StartSignedIn(me, NewPlace().Latitude, 0);
            Phone.SwitchTab("Profile");
            Phone.WaitFor("About Olga");
            // A user made without birthday, height or job details still shows the defaults
            // `CreateUser` gives, Gemini included.
            foreach (var text in new[] { "City: Paris", "College: Sorbonne", "Chef @ Cafe", "5'10\"", "Gemini", "Straight" })
                Assert.True(Phone.Screen.Contains(text), text);

            Phone.Tap("instagram");
            Assert.Contains("https://instagram.com/insta_Olga", Phone.OpenedUris);

            // Tapping a gallery photo opens it on its own page; `ShownPhoto` reads the image
            // address from that page.
            Phone.Tap("p1.jpg");
            Assert.Equal("https://alvaza.app/p1.jpg", ShownPhoto());
            Phone.Back();

            Phone.Tap("...");
            Assert.IsType<SettingsPage>(Phone.ShownPage);
            // The profile is changed on the server while the settings page is on top. Coming back
            // must show the new text, so the profile reloads when it reappears.
            await FirebaseServer.CallFunctionAs(uid, "editUserProfile", new Dictionary<string, object> { ["about"] = "Changed my mind" });
            Phone.Back();
            Phone.WaitFor("Changed my mind");
        }

        [Fact]
        public void PhotoPage_ShowsTheTappedPhotoAlone_AndTheSamePhotoOpensAgain()
        {
            // Bob gets two photos, and the second one is opened.
            var bob = OpenBobsProfile(photos: new List<object> { "https://alvaza.app/p1.jpg", "https://alvaza.app/p2.jpg" });

            Phone.Tap("p2.jpg");
            Assert.Equal("https://alvaza.app/p2.jpg", ShownPhoto());
            // The photo page shows nothing but the tab bar besides the image, so the photo is
            // alone.
            Assert.All(Phone.Screen.Controls, c => Assert.Equal(ControlKind.Tab, c.Kind));

            // Going back and tapping the same photo must open it again with the same address.
            Phone.Back();
            Assert.IsType<OtherProfilePage>(Phone.ShownPage);
            Phone.Tap("p2.jpg");
            Assert.Equal("https://alvaza.app/p2.jpg", ShownPhoto());
        }

        // ------------------------------------------------------------ rules

        [Theory]
        [InlineData("Male", "Straight", "Beth,Dora")]
        [InlineData("Male", "Gay", "Adam,Carl")]
        [InlineData("Female", "Gay", "Beth,Dora")]
        [InlineData("Male", "Bi", "Adam,Beth,Carl,Dora")]
        [InlineData("Gender", "Straight", "Adam,Beth,Carl,Dora")]
        public void Dashboard_FiltersPeopleByTheUsersGenderAndOrientation(string gender, string orientation, string expected)
        {
            // Four users 0.01 to 0.04 degrees north, all inside 5 miles. A straight man sees the
            // women, a gay man the men, a bi man everyone, and a gay woman the women. A gender of
            // "Gender" is not a known gender and filters nobody out.
            var (lat, lon) = NewPlace();
            CreateUser(NewEmail("adam"), "Adam", "Male", "Straight", latitude: lat + 0.01, longitude: lon);
            CreateUser(NewEmail("beth"), "Beth", "Female", "Straight", latitude: lat + 0.02, longitude: lon);
            CreateUser(NewEmail("carl"), "Carl", "Male", "Gay", latitude: lat + 0.03, longitude: lon);
            CreateUser(NewEmail("dora"), "Dora", "Female", "Bi", latitude: lat + 0.04, longitude: lon);
            var me = NewEmail("seeker");
            CreateUser(me, "Sam", gender, orientation);

            StartSignedIn(me, lat, lon);
            Phone.WaitFor("No more users within 5 miles");

            Assert.Equal(expected.Split(','), Names(ControlKind.Item));
        }

        [Theory]
        [InlineData("", "Adam,Beth,Carl,Dora,Eli")]
        [InlineData("All genders", "Adam,Beth,Carl,Dora")]
        [InlineData("All orientations|Straight", "Beth,Carl")]
        [InlineData("All genders|Men|All orientations|Bi", "Beth,Dora")]
        [InlineData("Gemini|Leo", "Beth,Dora")]
        [InlineData("All genders|Men|Women", "")]
        public void MapFilter_SwitchesOffGendersOrientationsAndSigns(string switchedOff, string expected)
        {
            // Eli has no gender and no orientation. Adam and Eli, made without a birthday, show as
            // Gemini as elsewhere in these tests, and Carl's birthday falls in Leo.
            var (lat, lon) = NewPlace();
            CreateUser(NewEmail("adam"), "Adam", "Male", "Straight", latitude: lat + 0.01, longitude: lon);
            CreateUser(NewEmail("beth"), "Beth", "Female", "Gay", Born(1996, 1, 1), lat + 0.02, lon);
            CreateUser(NewEmail("carl"), "Carl", "Male", "Bi", Born(1994, 8, 1), lat + 0.03, lon);
            CreateUser(NewEmail("dora"), "Dora", "Female", "Straight", Born(1993, 3, 1), lat, lon + 0.01);
            CreateUser(NewEmail("eli"), "Eli", "", "", latitude: lat, longitude: lon + 0.02);
            var me = NewEmail("mapper");
            CreateUser(me, "Max");
            StartSignedIn(me, lat, lon);
            Phone.SwitchTab("Map");
            // Whatever the show-on-map question says, it is declined so that all five pins appear.
            Phone.WaitForDialog();
            Phone.Answer("Not right now");
            Phone.WaitUntil(screen => Names(ControlKind.Pin).Length == 5);

            Phone.Tap("filter");
            // "All genders" and "All orientations" act as the switch for people with no known
            // gender or orientation: "All genders" alone hides only Eli. "All orientations" then
            // "Straight" hides Eli, Adam and Dora and leaves Beth and Carl. "Gemini" and "Leo"
            // hide Adam, Eli and Carl. Switching off all genders leaves no pins.
            foreach (var name in switchedOff.Split('|', StringSplitOptions.RemoveEmptyEntries))
                Phone.Tap(name);
            Phone.Tap("Close");

            Assert.Equal(expected.Split(',', StringSplitOptions.RemoveEmptyEntries), Names(ControlKind.Pin));
        }

        [Theory]
        [InlineData(null, "Gay", "Male", "", Orientation.Gay, Gender.Male)]
        [InlineData("Lyon", "Bi", "Female", "Lyon", Orientation.Bi, Gender.Female)]
        [InlineData("Lyon", "Straight", "Gender", "Lyon", Orientation.Straight, null)]
        [InlineData("Lyon", "Homosexual", "male", "Lyon", null, null)]
        [InlineData("Lyon", "", "", "Lyon", null, null)]
        public void UserAndProfileDocuments_ReadOptionalCityAndOnlyKnownOrientationsAndGenders(
            string city, string orientation, string gender, string expectedCity, Orientation? expectedOrientation, Gender? expectedGender)
        {
            // A null city leaves the field out, and it must read back as an empty string. Gender
            // and orientation must match a known value exactly, so "male" and "Homosexual" read as
            // null.
            var data = ProfileDocument();
            if (city != null)
                data["city"] = city;
            data["orientation"] = orientation;
            data["gender"] = gender;
            var document = Write("userProfile", data);

            // Both readers are checked on the same stored document, since `UserProfile` is used as
            // a `UserSmall`.
            foreach (UserSmall user in new[] { UserSmall.FromFirebaseData(document), UserProfile.FromFirebaseData(document) })
            {
                Assert.Equal(document.Id, user.UserId);
                Assert.Equal(expectedCity, user.City);
                Assert.Equal(expectedOrientation, user.Orientation);
                Assert.Equal(expectedGender, user.Gender);
            }
        }

        [Fact]
        public void ProfileDocument_KeepsOnlyTextPhotos_ReadsSocialAccountsHeightAndSign()
        {
            var data = ProfileDocument();
            // Of the gallery, the number and the null must be dropped and only the two strings
            // kept, in order.
            data["photoGallery"] = new List<object> { "https://alvaza.app/1.jpg", 5L, null, "https://alvaza.app/2.jpg" };
            data["socialMediaAccounts"] = new Dictionary<string, object>
            {
                ["facebook"] = "fb.name", ["instagram"] = null, ["linkedIn"] = "li-name",
                ["snapchat"] = null, ["tiktok"] = "tt", ["twitter"] = null,
            };

            var profile = UserProfile.FromFirebaseData(Write("userProfile", data));

            Assert.Equal(new[] { "https://alvaza.app/1.jpg", "https://alvaza.app/2.jpg" }, profile.Photos);
            var social = profile.SocialAccounts;
            // Social accounts stored as null stay null rather than becoming empty strings.
            Assert.Equal(new[] { "fb.name", null, "li-name", null, "tt", null },
                new[] { social.Facebook, social.Instagram, social.LinkedIn, social.Snapchat, social.TikTok, social.Twitter });
            // The birthday is compared in UTC because the read value is in local time.
            Assert.Equal(Born(1995, 6, 1), profile.Birthday.ToUniversalTime());
            Assert.Equal(("Ann", "Lee", "Hi"), (profile.FirstName, profile.LastName, profile.About));
        }

        [Theory]
        [InlineData("Male", "Gay", "Male", "Gay")]
        [InlineData("Other", "Pansexual", "", "")]
        public async Task UpdateRequest_OfAStoredProfile_SendsItBackUnchanged_ExceptUnknownGenderAndOrientation(
            string gender, string orientation, string sentGender, string sentOrientation)
        {
            var me = NewEmail("update");
            // Stores a profile and takes the server's copy as the expected result. Only gender and
            // orientation are replaced: a known pair is sent back as is, an unknown pair ("Other",
            // "Pansexual") as empty strings.
            CreateUser(me, "Uma", gender, orientation, Born(1990, 12, 31));
            var uid = StartSignedIn(me, NewPlace().Latitude, 0);
            var expected = new Dictionary<string, object>(Document("userProfile", uid))
            {
                ["gender"] = sentGender,
                ["orientation"] = sentOrientation,
            };

            // Reads the profile and sends its update request through the app's own `UserService`
            // from the FreshMvvm container, on the main thread. Every other field must come back
            // unchanged.
            var result = await Phone.OnMainThread(async () =>
            {
                var users = FreshIOC.Container.Resolve<UserService>();
                var profile = await users.GetUserProfile();
                return await users.EditUserProfile(profile.ToUpdateRequest());
            });

            Assert.True(result.IsSuccessful, result.ErrorMessage);
            Assert.Equal(expected, Document("userProfile", uid));
        }

        // ------------------------------------------------------------ helpers

        /// <summary>
        /// A place of its own, so that people made by other tests are not nearby.
        /// </summary>
        private static (double Latitude, double Longitude) NewPlace()
        {
            // Latitude falls in [-50, 50) and longitude in [-150, 150), which leaves room for the
            // small offsets the tests add without passing the poles or the date line.
            lock (Random)
                return (Random.NextDouble() * 100 - 50, Random.NextDouble() * 300 - 150);
        }

        /// <summary>
        /// Midday UTC keeps the calendar day unchanged after conversion to any local offset within
        /// twelve hours.
        /// </summary>
        private static DateTime Born(int year, int month, int day) => new DateTime(year, month, day, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Signs in as a woman with Bob nearby and opens his profile from the dashboard; returns his uid.
        /// </summary>
        private string OpenBobsProfile(List<object> photos = null)
        {
            // Vera is made with the defaults, and Bob is 0.01 degrees north of her, so he is
            // listed on her dashboard.
            var (lat, lon) = NewPlace();
            var me = NewEmail("viewer");
            CreateUser(me, "Vera");
            var bob = CreateUser(NewEmail("bob"), "Bob", "Male", latitude: lat + 0.01, longitude: lon);
            // Bob's gallery is replaced before sign-in, so his profile opens with those photos.
            if (photos != null)
                FirebaseServer.CallFunctionAs(bob, "editPhotoGallery", new Dictionary<string, object> { ["photoGallery"] = photos })
                    .GetAwaiter().GetResult();
            StartSignedIn(me, lat, lon);
            Phone.WaitFor("Bob");
            Phone.Tap("Bob");
            Phone.WaitFor("About Bob");
            return bob;
        }

        /// <summary>
        /// The first names of the shown list items or map pins ("Bob, 31 / Paris" gives Bob), in screen order.
        /// </summary>
        private string[] ShownNames(ControlKind kind) => Phone.Screen.Controls.Where(c => c.Kind == kind)
            .Select(c => c.Label.Split(',')[0].Trim()).ToArray();

        /// <summary>
        /// The same names, sorted.
        /// </summary>
        private string[] Names(ControlKind kind) => ShownNames(kind).OrderBy(name => name, StringComparer.Ordinal).ToArray();

        private string ShownPhoto()
        {
            // Waits for the photo page, then reads the image's address from its page model on the
            // main thread.
            Phone.WaitUntil(screen => screen.Page is PhotoDetailPage);
            return Phone.OnMainThread(() =>
                ((Xamarin.Forms.UriImageSource)((PhotoDetailPageModel)Phone.ShownPage.BindingContext).Image).Uri.ToString());
        }

        /// <summary>
        /// A complete profile document used as the base for the read theories, with every social
        /// account null and an empty gallery.
        /// </summary>
        private static Dictionary<string, object> ProfileDocument() => new Dictionary<string, object>
        {
            ["birthday"] = new Timestamp(Born(1995, 6, 1)), ["firstName"] = "Ann", ["lastName"] = "Lee",
            ["avatar"] = "https://alvaza.app/a.jpg", ["about"] = "Hi", ["college"] = "MIT", ["employeer"] = "Cafe",
            ["job"] = "Chef", ["heightFeet"] = "5'", ["heightInches"] = "10\"", ["orientation"] = "Straight",
            ["gender"] = "Female", ["photoGallery"] = new List<object>(),
            ["socialMediaAccounts"] = new Dictionary<string, object>
            {
                ["facebook"] = null, ["instagram"] = null, ["linkedIn"] = null,
                ["snapchat"] = null, ["tiktok"] = null, ["twitter"] = null,
            },
        };

        private static IDocumentSnapshot Write(string collection, Dictionary<string, object> data)
        {
            // A fresh random id gives each written document its own place. The write is then read
            // back, because the readers take a snapshot.
            var reference = CrossCloudFirestore.Current.Instance.Collection(collection).Document(Guid.NewGuid().ToString("N"));
            reference.SetAsync(data).GetAwaiter().GetResult();
            return reference.GetAsync().GetAwaiter().GetResult();
        }

        private static IDictionary<string, object> Document(string collection, string id)
        {
            var snapshot = CrossCloudFirestore.Current.Instance.Collection(collection).Document(id).GetAsync().GetAwaiter().GetResult();
            // A missing document gives null, so tests can assert that nothing was stored.
            return snapshot.Exists ? snapshot.Data : null;
        }
    }
}

/*
 * Profile data serialized under these JsonProperty keys, both for the backend and for the draft
 * Utils keeps in Preferences. Changing a key leaves that field empty when an older draft is read
 * back.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace alvaza.Models.Requests
{
    public class NewUserRequest
    {
        [JsonProperty("avatar")]
        public string Avatar { get; set; }
        [JsonProperty("about")]
        public string About { get; set; }
        /// <summary>
        /// This is a number rather than a date string; a new draft from Utils holds 0 here.
        /// </summary>
        [JsonProperty("birthday")]
        public long BirthdayTimestamp { get; set; }
        [JsonProperty("college")]
        public string College { get; set; }
        [JsonProperty("employeer")]
        public string Employeer { get; set; }
        [JsonProperty("firstName")]
        public string FirstName { get; set; }
        [JsonProperty("lastName")]
        public string LastName { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        /// <summary>
        /// Height is held as text, e.g. 5' and 10" from the Constants lists, not as numbers.
        /// </summary>
        [JsonProperty("heightFeet")]
        public string HeightFeet { get; set; }
        [JsonProperty("heightInches")]
        public string HeightInches { get; set; }
        [JsonProperty("job")]
        public string Job { get; set; }
        [JsonProperty("photoGallery")]
        public List<string> Photos { get; set; }
        [JsonProperty("socialMediaAccounts")]
        public SocialMediaAccounts Social { get; set; }
        [JsonProperty("gender")]
        public string Gender { get; set; }
        [JsonProperty("orientation")]
        public string Orientation { get; set; }
    }
}

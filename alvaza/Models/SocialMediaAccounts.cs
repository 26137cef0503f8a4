/*
 * Holds a user's handles on six social networks and moves them between Firestore and the app:
 * FromFirebaseData reads the nested map from a profile snapshot, FromDict rebuilds from a plain
 * dictionary, and ToDict produces the map to write back, all keyed by the same FirebaseConstants
 * names. DisplayProfile builds an app link and a web address from one handle and opens one of them
 * through Xamarin.Essentials' Launcher.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.CloudFirestore;
using PropertyChanged;
using ReactiveUI;
using alvaza.Helpers;
using Xamarin.Essentials;

namespace alvaza.Models
{
    [AddINotifyPropertyChangedInterface]
    public class SocialMediaAccounts
    {
        [JsonProperty("facebook", NullValueHandling = NullValueHandling.Include, Required = Required.AllowNull)]
        public string Facebook { get; set; }
        [JsonProperty("instagram", NullValueHandling = NullValueHandling.Include, Required = Required.AllowNull)]
        public string Instagram { get; set; }
        [JsonProperty("linkedIn", NullValueHandling = NullValueHandling.Include, Required = Required.AllowNull)]
        public string LinkedIn { get; set; }
        [JsonProperty("snapchat", NullValueHandling = NullValueHandling.Include, Required = Required.AllowNull)]
        public string Snapchat { get; set; }
        [JsonProperty("tiktok", NullValueHandling = NullValueHandling.Include, Required = Required.AllowNull)]
        public string TikTok { get; set; }
        /// <summary>
        /// Unlike the other five handles, which use Required.AllowNull so Json.NET demands the key
        /// but accepts null, Twitter uses Required.Default, so JSON lacking a twitter key still
        /// deserializes with Twitter left null.
        /// </summary>
        [JsonProperty("twitter", NullValueHandling = NullValueHandling.Include, Required = Required.Default)]
        public string Twitter { get; set; }

        /// <summary>
        /// The as-cast yields null when the social field is not a Dictionary&lt;string, object&gt;,
        /// and the next lookup then throws. Each of the six keys must be present and each value
        /// must be null or a string, or the direct casts throw.
        /// </summary>
        public static SocialMediaAccounts FromFirebaseData(IDocumentSnapshot profile) 
        {
            var socialData = profile.Data[FirebaseConstants.SocialMediaAccounts] as Dictionary<string, object>;
            var facebook = (string)socialData[FirebaseConstants.Facebook];
            var instagram = (string)socialData[FirebaseConstants.Instagram];
            var linkedin = (string)socialData[FirebaseConstants.LinkedIn];
            var snapchat = (string)socialData[FirebaseConstants.Snapchat];
            var tiktok = (string)socialData[FirebaseConstants.TikTok];
            var twitter = (string)socialData[FirebaseConstants.Twitter];
            return new SocialMediaAccounts
            {
                Facebook = facebook, Instagram = instagram,
                LinkedIn = linkedin, Snapchat = snapchat,
                TikTok = tiktok, Twitter = twitter
            };
        }

        /// <summary>
        /// Each entry is written even when its handle is null, so the map always carries all six
        /// keys that FromFirebaseData and FromDict index directly.
        /// </summary>
        public Dictionary<string, object> ToDict() =>
            new Dictionary<string, object>
            {
                {FirebaseConstants.Facebook, Facebook},
                {FirebaseConstants.Instagram, Instagram},
                {FirebaseConstants.LinkedIn, LinkedIn},
                {FirebaseConstants.Snapchat, Snapchat},
                {FirebaseConstants.TikTok, TikTok},
                {FirebaseConstants.Twitter, Twitter},
            };
        
        /// <summary>
        /// More lenient than FromFirebaseData on values: a non-string value such as a number
        /// becomes a null handle instead of throwing. Keys are still read with the indexer, so each
        /// of the six must exist.
        /// </summary>
        public static SocialMediaAccounts FromDict(Dictionary<string, object> socialDict)
        {
            string facebook = null;
            if (socialDict[FirebaseConstants.Facebook] is string fb)
            {
                facebook = fb;
            }

            string instagram = null;
            if (socialDict[FirebaseConstants.Instagram] is string ig)
            {
                instagram = ig;
            }

            string linkedIn = null;
            if (socialDict[FirebaseConstants.LinkedIn] is string li)
            {
                linkedIn = li;
            }

            string snapchat = null;
            if (socialDict[FirebaseConstants.Snapchat] is string sc)
            {
                snapchat = sc;
            }

            string tikTok = null;
            if (socialDict[FirebaseConstants.TikTok] is string tt)
            {
                tikTok = tt;
            }

            string twitter = null;
            if (socialDict[FirebaseConstants.Twitter] is string tw)
            {
                twitter = tw;
            }

            return new SocialMediaAccounts
            {
                Facebook = facebook, Instagram = instagram,
                LinkedIn = linkedIn, Snapchat = snapchat,
                TikTok = tikTok, Twitter = twitter
            };
        }
        
        public async Task DisplayProfile(string type)
        {
            string tryUri;
            string fallbackUri;
            if (type == "facebook")
            {
                tryUri = "fb://profile/" + Facebook;
                fallbackUri = "https://www.facebook.com/" + Facebook;
            }
            else if (type == "instagram")
            {
                tryUri = "instagram://user?username=" + Instagram;
                fallbackUri = "https://instagram.com/" + Instagram;
            }
            else if (type == "linkedin")
            {
                tryUri = "linkedin://profile/" + LinkedIn;
                fallbackUri = "https://www.linkedin.com/in/" + LinkedIn;
            }
            else if (type == "snapchat")
            {
                // Snapchat and TikTok use the same https address for both URIs, so either path
                // below opens that address.
                tryUri = "https://snapchat.com/add/" + Snapchat;
                fallbackUri = "https://snapchat.com/add/" + Snapchat;
            }
            else if (type == "tiktok")
            {
                tryUri = "https://www.tiktok.com/@" + TikTok;
                fallbackUri = "https://www.tiktok.com/@" + TikTok;
            }
            else
            {
                tryUri = "twitter://user?screen_name=" + Twitter;
                fallbackUri = "https://twitter.com/" + Twitter;
            }
            
            // CanOpenAsync reports whether the device can handle the URI; if so it opens,
            // otherwise the web address is launched instead.
            if (await Launcher.CanOpenAsync(tryUri))
            { 
                await Launcher.OpenAsync(tryUri);
            }
            else
            {
                await Launcher.OpenAsync(fallbackUri);
            }
        }
    }
}

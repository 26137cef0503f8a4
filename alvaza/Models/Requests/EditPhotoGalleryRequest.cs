/*
 * Request body carrying the photo list under the photoGallery key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace alvaza.Models.Requests
{
    public class EditPhotoGalleryRequest
    {
        [JsonProperty("photoGallery")]
        public List<string> Photos { get; set; }
    }
}

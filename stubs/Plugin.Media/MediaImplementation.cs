// Stand-in for Plugin.Media's Android implementation: the camera and the gallery are the device's
// user, who answers with an image file (PhotoRequested), or with none when they cancel. As the
// plugin does, the photo is copied into the app's own storage and the copy is what the app gets.
// Photos are not re-encoded here: CompressionQuality and PhotoSize are taken but not applied.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class MediaImplementation : IMedia
    {
        /// <summary>
        /// Asks the person for a photo; the task's result is the path of an image file, or null
        /// (or empty) when they cancel. With nobody to ask, every request is cancelled.
        /// </summary>
        public static Func<MediaRequest, Task<string>> PhotoRequested { get; set; }

        /// <summary>
        /// Where the app's copies of the photos go.
        /// </summary>
        public static string StorageFolder { get; set; } = Path.Combine(Path.GetTempPath(), "alvaza-device", "media");

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return GetPhoto(new MediaRequest(true));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return GetPhoto(new MediaRequest(false));
        }

        private static async Task<MediaFile> GetPhoto(MediaRequest request)
        {
            var ask = PhotoRequested;
            var path = ask == null ? null : await ask(request);
            if (string.IsNullOrWhiteSpace(path))
                return null;
            if (!File.Exists(path))
                throw new FileNotFoundException("The photo does not exist.", path);

            Directory.CreateDirectory(StorageFolder);
            var prefix = request.FromCamera ? "IMG_" : "PICK_";
            var copy = Path.Combine(StorageFolder, prefix + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + Guid.NewGuid().ToString("N").Substring(0, 6) + Path.GetExtension(path));
            File.Copy(path, copy);
            return new MediaFile(copy);
        }
    }

    /// <summary>
    /// What the app asked for: a photo from the camera (FromCamera) or from the gallery.
    /// </summary>
    public sealed class MediaRequest
    {
        public MediaRequest(bool fromCamera)
        {
            FromCamera = fromCamera;
        }

        public bool FromCamera { get; }
    }
}

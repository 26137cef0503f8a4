/*
 * Uploads a local image file to Firebase Storage under an avatar folder or a photo-gallery folder
 * and returns its download URL. Each upload gets a fresh GUID name, so repeated uploads of the
 * same file become separate objects. Any failure, including an unknown folder value, yields null
 * instead of an exception.
 */
using System;
using Plugin.FirebaseStorage;
using System.Threading.Tasks;
using alvaza.Enums;
using Xamarin.Forms;
using System.Threading;

namespace alvaza.Services
{
    public class RemoteStorageService
    {
        private readonly IStorageReference _avatarFolder;
        private readonly IStorageReference _photoGalleryFolder;
        
        public RemoteStorageService()
        {
            var storageRoot = CrossFirebaseStorage.Current.Instance.RootReference;
            
            _avatarFolder = storageRoot.Child("avatars");
            _photoGalleryFolder = storageRoot.Child("photoGallery");
        }
        
        /// <summary>
        /// Returns the download URL as a string, or null on any error. The stored name ends in .jpg
        /// whatever the file's real format.
        /// </summary>
        public async Task<string> UploadImage(string filePath, RemoteImageStorageFolder location)
        {
            try
            {
                var reference = ImageFolder(location).Child(UploadJpgName());
                
                // Uses a default cancellation token and reports no progress.
                await reference.PutFileAsync(filePath, cancellationToken: new CancellationToken(), progress: null, pauseToken: new PauseToken());
                return (await reference.GetDownloadUrlAsync()).OriginalString;
            }
            catch (Exception)
            {
                return null;
            }
        }

        IStorageReference ImageFolder(RemoteImageStorageFolder folder)
        {
            switch (folder)
            {
                case RemoteImageStorageFolder.Avatar:
                    return _avatarFolder;
                case RemoteImageStorageFolder.PhotoGallery:
                    return _photoGalleryFolder;
                default:
                    // This exception is caught inside UploadImage, so an unmapped folder value
                    // ends up as a null URL.
                    throw new Exception("folder does not exist for that image type");
            }
        }

        string UploadJpgName()
        {
            // The default Guid format is 36 characters, so each name is 40 characters including
            // ".jpg".
            return Guid.NewGuid() + ".jpg";
        }
    }
}

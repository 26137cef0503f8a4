/*
 * Names the two remote image groups, the avatar and the photo gallery.
 */
namespace alvaza.Enums
{
    public enum RemoteImageStorageFolder
    {
        Avatar,
        PhotoGallery
    }
}

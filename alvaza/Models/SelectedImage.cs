/*
 * Holds an image chosen for display that comes from either a remote URL or a locally picked file.
 * Each factory fills Display plus one of RemoteFile or CustomImage and leaves the other null, so
 * callers can tell the source.
 */
using System;
using PropertyChanged;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace alvaza.Models
{
    [AddINotifyPropertyChangedInterface]
    public class SelectedImage
    {
        public ImageSource Display { get; set; }
        public FileResult CustomImage { get; set; }
        public string RemoteFile { get; set; }

        public static SelectedImage FromRemote(string url)
        {
            // Throws from the Uri constructor if url is null or not an absolute URI.
            return new SelectedImage()
            {
                Display = ImageSource.FromUri(new Uri(url)),
                RemoteFile = url,
            };
        }
        
        public static SelectedImage FromFile(FileResult file)
        {
            return new SelectedImage()
            {
                Display = ImageSource.FromFile(file.FullPath),
                CustomImage = file,
            };
        }
    }
}

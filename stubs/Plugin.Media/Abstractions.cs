// Stand-in for Plugin.Media.Abstractions: the media plugin's interface, its option classes, the
// photo sizes and the file it returns.
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public class StoreCameraMediaOptions
    {
        public int CompressionQuality { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; }

        public PhotoSize PhotoSize { get; set; }
    }

    public enum PhotoSize
    {
        Large,
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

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
        public int CompressionQuality { get; set; } = 100;

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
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

// Stand-in for Xamarin.Essentials' MediaPicker.IsCaptureSupported (whether the phone has a camera,
// EssentialsDevice.IsCaptureSupported) and FileResult (a file the app was given).
namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        public static bool IsCaptureSupported => EssentialsDevice.IsCaptureSupported;
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}

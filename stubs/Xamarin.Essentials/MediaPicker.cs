// Stand-in for Xamarin.Essentials.MediaPicker (CapturePhotoAsync, FileResult): no camera off a phone; the photo is
// the file the phone stand-in set (MediaPicker.CameraPhoto; null = the user cancels).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public static class MediaPicker
    {
        public static string CameraPhoto { get; set; }

        public static Task<FileResult> CapturePhotoAsync()
            => Task.FromResult(CameraPhoto == null ? null : new FileResult(CameraPhoto));
    }
}

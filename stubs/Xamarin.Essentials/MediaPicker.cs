// Stand-in for Xamarin.Essentials.MediaPicker (CapturePhotoAsync, FileResult): no camera off a phone; the photo is
// a copy of the file the phone stand-in set (MediaPicker.CameraPhoto; null = the user cancels) under a new name with
// the same extension, as a phone's camera names each photo.
using System;
using System.IO;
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
        {
            if (CameraPhoto == null) return Task.FromResult<FileResult>(null);
            var path = Path.Combine(Path.GetTempPath(), "IMG_" + Guid.NewGuid().ToString("N").Substring(0, 12) + Path.GetExtension(CameraPhoto));
            File.Copy(CameraPhoto, path);
            return Task.FromResult(new FileResult(path));
        }
    }
}

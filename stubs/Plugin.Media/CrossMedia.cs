// Stand-in for Plugin.Media.CrossMedia: no camera or gallery off a phone; a photo "taken" or "picked" is a copy
// of the file the phone stand-in set (CameraPhoto, GalleryPhoto; null = the user cancels) in a new temporary
// folder, under a new name with the same extension, as a phone hands the app a fresh file for each photo.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new StandInMedia();

        // ---- hook for the phone stand-in and tests ----
        public static bool HasCamera { get; set; } = true;
        public static bool HasGallery { get; set; } = true;
        /// <summary>File the camera returns; null: the user cancels.</summary>
        public static string CameraPhoto { get; set; }
        /// <summary>File the gallery returns; null: the user cancels.</summary>
        public static string GalleryPhoto { get; set; }

        private static MediaFile Copy(string source)
        {
            if (source == null) return null;
            var name = Guid.NewGuid().ToString("N");
            var folder = Path.Combine(Path.GetTempPath(), "media-" + name);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "IMG_" + name.Substring(0, 12) + Path.GetExtension(source));
            File.Copy(source, path);
            return new MediaFile(path);
        }

        private sealed class StandInMedia : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);
            public bool IsCameraAvailable => HasCamera;
            public bool IsTakePhotoSupported => HasCamera;
            public bool IsPickPhotoSupported => HasGallery;
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Copy(CameraPhoto));
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Copy(GalleryPhoto));
        }
    }
}

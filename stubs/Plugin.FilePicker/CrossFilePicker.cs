// Stand-in for Plugin.FilePicker (CrossFilePicker, Abstractions.IFilePicker, Abstractions.FileData): no file
// browser off a phone; the user "picks" the file the phone stand-in set (CrossFilePicker.NextFile; null = cancels).
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath, string fileName, byte[] dataArray)
        {
            FilePath = filePath; FileName = fileName; DataArray = dataArray;
        }
        public string FilePath { get; }
        public string FileName { get; }
        public byte[] DataArray { get; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new StandInPicker();

        // ---- hook for the phone stand-in and tests ----
        /// <summary>The file the user picks next; null: the user cancels.</summary>
        public static string NextFile { get; set; }

        private sealed class StandInPicker : IFilePicker
        {
            public Task<FileData> PickFile(string[] allowedTypes = null)
            {
                var path = NextFile;
                return Task.FromResult(path == null ? null
                    : new FileData(path, Path.GetFileName(path), File.ReadAllBytes(path)));
            }
        }
    }
}

using System.IO;
using System.Threading.Tasks;

namespace IxlaVo.Classes
{
    // What the app asks the phone for through DependencyService; each platform project registers
    // its implementation.

    /// <summary>Opens the phone's share sheet for a saved file.</summary>
    public interface IShare
    {
        Task Show(string title, string message, string filePath);
    }

    /// <summary>Reads files the phone keeps: one by path, or the one the platform has at hand.</summary>
    public interface IFileHelperService
    {
        MemoryStream GetFileStream(string filePath);
        Task<MemoryStream> GetFileStreamAsync();
    }

    /// <summary>Saves a download in the phone's storage and returns its local path.</summary>
    public interface ILocalFileProvider
    {
        Task<string> SaveFileToDisk(Stream stream, string fileName);
    }
}

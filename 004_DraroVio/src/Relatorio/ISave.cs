/*
 * File operations for reports: save and open a stream, delete, write to disk, read a file back as
 * a stream, save a PDF and capture bytes.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace DraroVio.Relatorio
{
    public interface ISave
    {
        string SaveAndView(string filename, String contentType, MemoryStream stream);
        void Delete(string filename);
        void SavePdf();
        MemoryStream GetFileStream(String filePath);
        Task<MemoryStream> GetFileStreamAsync();
        Task<string> SaveFileToDisk(Stream stream, String fileName);
        Task<byte[]> CaptureAsync();

    }
}

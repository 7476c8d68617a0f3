/*
 * Saves PDF files to the user's Documents folder after downloading them from a URL, or loads a
 * local file into memory. BaixarArquivo waits synchronously for SaveFileToDisk, which keeps any
 * existing file with the same name.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using ComponentModel = System.ComponentModel;


namespace DraroVio
{
    [ComponentModel.DesignTimeVisible(true)]
    public class FilesHelper
    {
        public Stream localPath { get; set; }

        /// <summary>
        /// Combine with a single argument returns just the Documents path, so files go directly
        /// there.
        /// </summary>
        readonly string _rootDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

        public FilesHelper()
        {

        }

        /// <summary>
        /// Carregar o pdf na RAM
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public Stream CarregarArquivo(string filePath)
        {
            // Reading the whole file into a byte array means the returned stream keeps no file
            // handle open.
            return new MemoryStream(File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// Baixar o pdf da url
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string BaixarArquivo(string url)
        {
            string result = string.Empty;

            //Download the PDF file from the URL.
            string fileName = Path.GetFileNameWithoutExtension(url);

            using (HttpClient httpClient = new HttpClient())
            {
                // Blocking on Result makes a failed request surface as an AggregateException.
                Stream pdfStream = Task.Run(() => httpClient.GetStreamAsync(url)).Result;
                var extension = Path.GetExtension(url.ToLowerInvariant());
                result = Task.Run(() => SaveFileToDisk(pdfStream, fileName + extension)).Result;
            }

            return result;
        }

        public async Task<string> SaveFileToDisk(Stream pdfStream, string fileName)
        {
            if (!Directory.Exists(_rootDir)) { Directory.CreateDirectory(_rootDir); }
            string filePath = System.IO.Path.Combine(_rootDir, fileName);

            // Returning here skips the copy, so the response stream is left unread.
            if (File.Exists(filePath)) { return filePath; }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                await pdfStream.CopyToAsync(memoryStream);
                File.WriteAllBytes(filePath, memoryStream.ToArray());
            }
            return filePath;
        }
    }
}

/*
 * Loads a file through a platform file service and, for .docx and .xlsx files, converts it to PDF
 * with Syncfusion renderers, returning the PDF as a memory stream. BaixarArquivo downloads a URL
 * over HTTP and hands the stream to a platform provider that saves it to disk. Both methods
 * resolve their services through DependencyService, so matching platform implementations must be
 * registered.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using IxlaVo.Classes;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using Syncfusion.Pdf;
using Syncfusion.XlsIO;
using Syncfusion.XlsIORenderer;
using Xamarin.Forms;

namespace IxlaVo.Modulo
{
    [System.ComponentModel.DesignTimeVisible(true)]
    public class FilesHelper
    {
        public Stream localPath
        {
            get;
            set;
        }

        public FilesHelper()
        {

        }

        public Stream CarregarArquivo(string filePath)
        {
            try
            {
                //Lendo o Stream do caminho local
                MemoryStream Picture = DependencyService.Get<IFileHelperService>().GetFileStream(filePath);                    
                // The path is lowercased first, so "Report.DOCX" yields ".docx" and takes the Word
                // branch.
                var fileExtension = Path.GetExtension(filePath.ToLowerInvariant());
                if (fileExtension == ".docx")
                {
                    WordDocument document = new WordDocument(Picture, Syncfusion.DocIO.FormatType.Docx);
                    // Gives the document at least one section and paragraph so the renderer has
                    // content to convert.
                    document.EnsureMinimal();
                    DocIORenderer render = new DocIORenderer();
                    PdfDocument pdfDocument = render.ConvertToPDF(document);
                    render.Dispose();
                    MemoryStream PdfStream = new MemoryStream();
                    pdfDocument.Save(PdfStream);
                    pdfDocument.Close();
                    return PdfStream;
                }
                else if (fileExtension == ".xlsx")
                {
                    // The engine is disposed on leaving this block, after the PDF is already in
                    // memory.
                    using (ExcelEngine engine = new ExcelEngine())
                    {
                        IWorkbook workbook = engine.Excel.Workbooks.Open(Picture);
                        XlsIORenderer renderer = new XlsIORenderer();
                        PdfDocument pdfDocument = renderer.ConvertToPDF(workbook);
                        MemoryStream PdfStream = new MemoryStream();
                        pdfDocument.Save(PdfStream);
                        pdfDocument.Close();
                        return PdfStream;
                    }
                }
                // Files that are neither .docx nor .xlsx come back as read, unconverted.
                return Picture;
            }
            catch (Exception)
            {
                // Any read or conversion failure yields null, so callers must check for it.
                return null;
            }
        }

        public string BaixarArquivo(string url)
        {            
            var localFileProvider = DependencyService.Get<ILocalFileProvider>();
            string localFilename = string.Empty;
            var fileName = Path.GetFileNameWithoutExtension(url);
            using (HttpClient httpClient = new HttpClient())
            {
                // Blocks the calling thread until the download starts; failures surface wrapped in
                // an AggregateException.
                Stream pdfStream = Task.Run(() => httpClient.GetStreamAsync(url)).Result;
                var fileExtension = Path.GetExtension(url.ToLowerInvariant());
                // Runs inside the using block so the response stream is read before the HttpClient
                // is disposed.
                localFilename = Task.Run(() => localFileProvider.SaveFileToDisk(pdfStream, fileName + fileExtension)).Result;
            }
            return localFilename;
        }
    }
}

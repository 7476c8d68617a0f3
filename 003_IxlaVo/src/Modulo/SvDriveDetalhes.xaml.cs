/*
 * Downloads a PDF from the given URL, opens the local copy as a stream and shows it in the PDF
 * viewer. If the document is password-protected, the error handler asks for the password and
 * reloads the same stream with it. An empty or cancelled prompt pops the page instead.
 */
using System;
using System.IO;
using Syncfusion.SfPdfViewer.XForms;
using Syncfusion.Pdf;
using Xamarin.Essentials;
using DraroVio.UI;

namespace IxlaVo.Modulo
{
    [System.ComponentModel.DesignTimeVisible(true)]
    public partial class SvDriveDetalhes : YsPage
    {
        /// <summary>
        /// Kept so the password handler can reload the same document without downloading it again.
        /// </summary>
        private Stream stream { get; set; }
        public Stream localPath { get; set; }
        public SvDriveDetalhes(string url)
        {
            InitializeComponent();
            FilesHelper fileHelper = new FilesHelper();
            string CaminhoArquivoLocal = fileHelper.BaixarArquivo(url);
            stream = fileHelper.CarregarArquivo(CaminhoArquivoLocal);
            pdfViewer.LoadDocument(stream);
        }
        /// <summary>
        /// Fires when the password is wrong.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">PasswordErrorOccurredEventArgs param</param>
        private async void pdfViewer_PasswordErrorOccurred(object sender, PasswordErrorOccurredEventArgs e)
        {
            string result = await DisplayPromptAsync(AppInfo.Name, "Digite a senha deste documento para visualizá-lo.", "OK", "Cancel");
            // DisplayPromptAsync returns null on Cancel, so both Cancel and an empty entry leave
            // the page.
            if (!string.IsNullOrEmpty(result))
            {
                pdfViewer.LoadDocument(stream, result);
            }
            else
            {
                await this.Navigation.PopAsync();
            }
        }
    }

}

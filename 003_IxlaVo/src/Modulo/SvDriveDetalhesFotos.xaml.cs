/*
 * Downloads an image from the given URL, opens the local copy as a stream and shows it in the
 * image editor with the toolbar hidden.
 */
using Syncfusion.SfImageEditor.XForms;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SvDriveDetalhesFotos : ContentPage
    {
        public SvDriveDetalhesFotos(string url)
        {
            {
                InitializeComponent();
                FilesHelper fileHelper = new FilesHelper();
                string CaminhoArquivoLocal = fileHelper.BaixarArquivo(url);
                // The local file path from BaixarArquivo is passed straight to CarregarArquivo,
                // which returns the stream shown below.
                Stream imagelocalPath = fileHelper.CarregarArquivo(CaminhoArquivoLocal);
                imageViewer.ImageSaving += ImageViewer_ImageSaving;
                imageViewer.ToolbarSettings.IsVisible = false;
                ImageSource ImageSource;
                // The factory hands back the stream opened above each time it is called; it does
                // not open a new stream.
                ImageSource = ImageSource.FromStream(() => imagelocalPath);
                imageViewer.Source = ImageSource;

            }
        }
        private void ImageViewer_ImageSaving(object sender, ImageSavingEventArgs args)
        {
        }
    }
}

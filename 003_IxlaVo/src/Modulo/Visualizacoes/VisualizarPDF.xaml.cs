/*
 * Page that shows one order's PDF: the constructor keeps the id and type, and each appearance
 * fetches the document from the PDF helper and loads it into the viewer.
 */
using Syncfusion.SfPdfViewer.XForms;
using IxlaVo.Classes;
using IxlaVo.Util;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo.Visualizacoes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisualizarPDF : ContentPage
    {
        public int PediID;
        public string Tipo;
        public PDF pdf = new PDF();
        public VisualizarPDF(int PediId,string tipo)
        {
            InitializeComponent();

            PediID = PediId;
            Tipo = tipo;
            
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to the page fetches and loads the document
            // again.
            pdfViewerControl.LoadDocument(pdf.BuscarPDF(PediID, Tipo));
        }
    }
}

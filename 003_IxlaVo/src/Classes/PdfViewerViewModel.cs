using System;
using Xamarin.Forms;
using System.ComponentModel;
using System.IO;

namespace IxlaVo.Classes
{
    public class PdfViewerViewModel : INotifyPropertyChanged
    {
        // Stream holding the PDF document.
        private MemoryStream pdfStream;

        // Implementing INotifyPropertyChanged interface.
        public event PropertyChangedEventHandler PropertyChanged;

        public PdfViewerViewModel()
        {
            SetFileStreamAsync();
        }

        // Initializing the file stream.
        async void SetFileStreamAsync()
        {
            // Assigned through the property rather than the field, so a viewer bound to PdfStream
            // is notified.
            PdfStream = await DependencyService.Get<IFileHelperService>().GetFileStreamAsync();
        }

        // Property notifications.
        public MemoryStream PdfStream
        {
            get
            {
                return pdfStream;
            }
            set
            {
                //Set the MemoryStream to PDF Viewer.
                pdfStream = value;
                // Raised on every assignment, including null. The string must match the property
                // name for the bound viewer to reload.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PdfStream"));
            }
        }
    }
}

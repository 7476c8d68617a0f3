// Stand-in for Syncfusion.SfPdfViewer.XForms.SfPdfViewer: a ContentView that opens the document given
// to LoadDocument with PdfSharpCore (from the stream's start) and shows "page / pages". A document that
// needs a password it was not given, or was given a wrong one, raises PasswordErrorOccurred.
using System;
using System.IO;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class PasswordErrorOccurredEventArgs : EventArgs { }

    public class SfPdfViewer : ContentView
    {
        public static readonly BindableProperty IsPasswordViewEnabledProperty =
            BindableProperty.Create(nameof(IsPasswordViewEnabled), typeof(bool), typeof(SfPdfViewer), true);

        public event EventHandler<PasswordErrorOccurredEventArgs> PasswordErrorOccurred;

        readonly Label pages = new Label();

        public SfPdfViewer()
        {
            Content = pages;
        }

        public bool IsPasswordViewEnabled { get => (bool)GetValue(IsPasswordViewEnabledProperty); set => SetValue(IsPasswordViewEnabledProperty, value); }

        public void LoadDocument(Stream stream) => LoadDocument(stream, null);

        public void LoadDocument(Stream stream, string password)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            try
            {
                using (var document = password == null
                    ? PdfReader.Open(stream, PdfDocumentOpenMode.Import)
                    : PdfReader.Open(stream, password, PdfDocumentOpenMode.Import))
                    pages.Text = document.PageCount > 0 ? $"1 / {document.PageCount}" : "0 / 0";
            }
            catch (PdfReaderException) when (IsPassword(stream, password))
            {
                pages.Text = "";
                PasswordErrorOccurred?.Invoke(this, new PasswordErrorOccurredEventArgs());
            }
        }

        // Whether the document opens with some password but not with the one given.
        static bool IsPassword(Stream stream, string password)
        {
            if (!stream.CanSeek)
                return false;
            stream.Position = 0;
            var required = false;
            try { PdfReader.Open(stream, PdfDocumentOpenMode.InformationOnly, args => { required = true; args.Abort = true; })?.Dispose(); }
            catch (PdfReaderException) { }
            return required;
        }
    }
}

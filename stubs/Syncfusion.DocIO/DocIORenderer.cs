// Stand-in for Syncfusion.DocIORenderer.DocIORenderer: writes a WordDocument's paragraphs into a PDF
// through the Syncfusion.Pdf stand-in, wrapping long lines and starting new pages as they fill.
using System;
using Syncfusion.DocIO.DLS;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.DocIORenderer
{
    public class DocIORenderer : IDisposable
    {
        const int CharsPerLine = 95;
        const float LineHeight = 14;

        /// <summary>
        /// Syncfusion's renderer keeps the document's layout, fonts and images, but this stub draws
        /// only plain paragraph text in 10pt Helvetica, cut every 95 characters.
        /// </summary>
        public PdfDocument ConvertToPDF(WordDocument document)
        {
            var pdf = new PdfDocument();
            var font = new PdfStandardFont(PdfFontFamily.Helvetica, 10);
            var page = pdf.Pages.Add();
            float y = 0;
            foreach (var paragraph in document.Paragraphs)
            {
                var text = paragraph;
                do
                {
                    if (y + LineHeight > page.GetClientSize().Height)
                    {
                        page = pdf.Pages.Add();
                        y = 0;
                    }
                    var line = text.Length > CharsPerLine ? text.Substring(0, CharsPerLine) : text;
                    text = text.Substring(line.Length);
                    page.Graphics.DrawString(line, font, PdfBrushes.Black, new PointF(0, y));
                    y += LineHeight;
                } while (text.Length > 0);
            }
            return pdf;
        }

        public void Dispose() { }
    }
}

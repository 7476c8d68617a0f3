// Stand-in for Syncfusion.Pdf (PdfDocument, PdfPage, page settings): each call hands on to a
// PdfSharpCore document. Pages are A4 (landscape swaps the sides); the margins shift what is drawn.
using System.Collections.Generic;
using System.IO;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Core = PdfSharpCore.Pdf;

namespace Syncfusion.Pdf
{
    public enum PdfPageOrientation { Portrait, Landscape }

    public class PdfMargins
    {
        internal float Left = 40, Top = 40, Right = 40, Bottom = 40;

        public float All { get => Left; set => Left = Top = Right = Bottom = value; }
    }

    public class PdfPageSettings
    {
        internal readonly PdfPageOrientation Orientation;

        public PdfPageSettings(PdfPageOrientation orientation) { Orientation = orientation; }

        public PdfMargins Margins { get; } = new PdfMargins();
    }

    public class PdfPage
    {
        internal PdfPage(Core.PdfPage page, PdfPageSettings settings)
        {
            bool landscape = settings.Orientation == PdfPageOrientation.Landscape;
            // Every page is A4, 595 by 842 points, and Landscape swaps the two sides. Syncfusion's
            // PdfPageSettings also lets you set a page Size, which this stub does not offer.
            page.Width = landscape ? 842 : 595;
            page.Height = landscape ? 595 : 842;
            var m = settings.Margins;
            Size = new SizeF((float)page.Width.Point - m.Left - m.Right, (float)page.Height.Point - m.Top - m.Bottom);
            Graphics = new PdfGraphics(page, m.Left, m.Top);
        }

        internal SizeF Size { get; }

        public PdfGraphics Graphics { get; }

        public SizeF GetClientSize() => Size;
    }

    public class PdfPageCollection
    {
        readonly PdfDocument owner;
        internal readonly List<PdfPage> Items = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument owner) { this.owner = owner; }

        public PdfPage Add()
        {
            var page = new PdfPage(owner.Document.AddPage(), owner.PageSettings);
            Items.Add(page);
            return page;
        }
    }

    public class PdfDocument
    {
        internal readonly Core.PdfDocument Document = new Core.PdfDocument();

        public PdfDocument() { Pages = new PdfPageCollection(this); }

        public PdfPageSettings PageSettings { get; set; } = new PdfPageSettings(PdfPageOrientation.Portrait);

        public PdfPageCollection Pages { get; }

        public void Save(Stream stream)
        {
            foreach (var page in Pages.Items)
                page.Graphics.Finish();
            Document.Save(stream, false);
        }

        public void Close() => Close(false);

        public void Close(bool completely) => Document.Dispose();
    }
}

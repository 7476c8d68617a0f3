// Stand-in for Syncfusion.Pdf.Graphics (PdfGraphics, fonts, brushes, bitmaps): drawing hands on to
// PdfSharpCore's XGraphics; positions are in points from the page's top-left margin corner.
using System.IO;
using PdfSharpCore.Drawing;
using Syncfusion.Drawing;
using Core = PdfSharpCore.Pdf;

namespace Syncfusion.Pdf.Graphics
{
    /// <summary>
    /// Only Helvetica is defined here, and PdfFontStyle has only Regular and Bold. Syncfusion's
    /// enums also hold Courier, TimesRoman, Symbol and ZapfDingbats, and Italic, Underline and
    /// Strikeout.
    /// </summary>
    public enum PdfFontFamily { Helvetica }

    public enum PdfFontStyle { Regular, Bold }

    public abstract class PdfFont
    {
        public float Size { get; protected set; }
        internal abstract XFont ToXFont();
    }

    public class PdfStandardFont : PdfFont
    {
        readonly PdfFontFamily family;
        readonly PdfFontStyle style;

        public PdfStandardFont(PdfFontFamily family, float size) : this(family, size, PdfFontStyle.Regular) { }

        public PdfStandardFont(PdfFontFamily family, float size, PdfFontStyle style)
        {
            this.family = family;
            this.style = style;
            Size = size;
        }

        internal override XFont ToXFont() =>
            new XFont(family.ToString(), Size, style == PdfFontStyle.Bold ? XFontStyle.Bold : XFontStyle.Regular);
    }

    public abstract class PdfBrush
    {
        internal abstract XBrush ToXBrush();
    }

    class PdfSolidBrush : PdfBrush
    {
        readonly XColor color;
        internal PdfSolidBrush(XColor color) { this.color = color; }
        internal override XBrush ToXBrush() => new XSolidBrush(color);
    }

    public static class PdfBrushes
    {
        /// <summary>
        /// Syncfusion's PdfBrushes has one brush for each named colour, but this stub has only
        /// Black.
        /// </summary>
        public static PdfBrush Black { get; } = new PdfSolidBrush(XColors.Black);
    }

    public class PdfBitmap
    {
        internal readonly XImage Image;

        public PdfBitmap(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            var data = bytes.ToArray();
            Image = XImage.FromStream(() => new MemoryStream(data));
        }
    }

    public class PdfGraphics
    {
        readonly Core.PdfPage page;
        readonly double left, top;
        XGraphics graphics;

        internal PdfGraphics(Core.PdfPage page, double left, double top)
        {
            this.page = page;
            this.left = left;
            this.top = top;
        }

        XGraphics G => graphics ?? (graphics = XGraphics.FromPdfPage(page));

        internal void Finish()
        {
            graphics?.Dispose();
            graphics = null;
        }

        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point) =>
            G.DrawString(s ?? "", font.ToXFont(), brush.ToXBrush(), left + point.X, top + point.Y, XStringFormats.TopLeft);

        public void DrawImage(PdfBitmap image, float x, float y, float width, float height) =>
            G.DrawImage(image.Image, left + x, top + y, width, height);
    }
}

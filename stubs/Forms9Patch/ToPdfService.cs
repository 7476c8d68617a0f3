// Stand-in for Forms9Patch's web view to PDF service (ToPdfService, PageSize, PageMargin, WebViewPrintEffect):
// a phone prints the web view through its platform; here the page's HTML is laid out as plain text in a PDF
// written to OutputFolder. stubs/Phone may turn the service off (IsAvailable) and reads Requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Forms9Patch
{
    public class PageSize
    {
        public double Width { get; private set; }
        public double Height { get; private set; }

        /// <summary>A new A4 portrait page (points).</summary>
        public static PageSize IsoA4 => new PageSize { Width = 595, Height = 842 };

        public PageSize AsLandscape() { if (Width < Height) (Width, Height) = (Height, Width); return this; }
        public PageSize AsPortrait() { if (Width > Height) (Width, Height) = (Height, Width); return this; }
    }

    public class PageMargin
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static PageMargin CreateInMillimeters(double left, double top, double right, double bottom)
        {
            const double points = 72 / 25.4;
            return new PageMargin { Left = left * points, Top = top * points, Right = right * points, Bottom = bottom * points };
        }
    }

    public class ToFileResult
    {
        public ToFileResult(bool isError, string result) { IsError = isError; Result = result; }
        public bool IsError { get; }
        /// <summary>The file's path, or the error's text.</summary>
        public string Result { get; }
    }

    public static class WebViewPrintEffect
    {
        /// <summary>Marks a web view printable on a phone; nothing to do here.</summary>
        public static void ApplyTo(VisualElement element) { }
    }

    public static class ToPdfService
    {
        /// <summary>Set by stubs/Phone: whether the device can print to PDF.</summary>
        public static bool IsAvailable { get; set; } = true;
        /// <summary>Set by stubs/Phone: where the PDFs are written.</summary>
        public static string OutputFolder { get; set; } = Path.GetTempPath();
        /// <summary>The file names the app asked for, in order.</summary>
        public static readonly List<string> Requests = new List<string>();

        public static Task<ToFileResult> ToPdfAsync(WebView webView, string fileName, PageSize pageSize = null, PageMargin margin = null)
        {
            lock (Requests) Requests.Add(fileName);
            try
            {
                // Only an HtmlWebViewSource yields a PDF here, and a web view showing a URL gets
                // an error result; on a phone the page the view has loaded is printed.
                var html = (webView?.Source as HtmlWebViewSource)?.Html;
                if (html == null)
                    return Task.FromResult(new ToFileResult(true, "The web view has no HTML."));
                var path = Path.Combine(OutputFolder, fileName);
                File.WriteAllBytes(path, Pdf(html, pageSize ?? PageSize.IsoA4, margin ?? PageMargin.CreateInMillimeters(10, 10, 10, 10)));
                return Task.FromResult(new ToFileResult(false, path));
            }
            catch (Exception ex)
            {
                return Task.FromResult(new ToFileResult(true, ex.Message));
            }
        }

        /// <summary>The HTML's text, wrapped into lines of 10-point Helvetica, as PDF pages.</summary>
        static byte[] Pdf(string html, PageSize size, PageMargin margin)
        {
            // Scripts, styles and the head are dropped, and every other tag becomes a line break
            // or a space, so images, tables and styling never reach this PDF, whereas the phone's
            // print keeps the rendered page.
            var body = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = Regex.Replace(body, @"<(br|/p|/div|/tr|/h\d|/li)[^>]*>", "\n", RegexOptions.IgnoreCase);
            var text = WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]+>", " "));
            var width = Math.Max(10, (int)((size.Width - margin.Left - margin.Right) / 5.5));
            var lines = new List<string>();
            foreach (var raw in text.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0))
                for (var i = 0; i < raw.Length; i += width) lines.Add(raw.Substring(i, Math.Min(width, raw.Length - i)));
            var perPage = Math.Max(1, (int)((size.Height - margin.Top - margin.Bottom) / 12));
            var pages = Enumerable.Range(0, Math.Max(1, (lines.Count + perPage - 1) / perPage)).Select(p => lines.Skip(p * perPage).Take(perPage)).ToList();

            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            foreach (var page in pages)
            {
                var stream = new StringBuilder($"BT /F1 10 Tf 12 TL {margin.Left:0.##} {size.Height - margin.Top - 10:0.##} Td\n".Replace(',', '.'));
                foreach (var line in page)
                    stream.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                stream.Append("ET");
                objects.Add($"<< /Length {stream.Length} >>\nstream\n{stream}\nendstream");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {size.Width:0} {size.Height:0}] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count} 0 R >>");
                kids.Add($"{objects.Count} 0 R");
            }
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";

            // The encoding writes any character outside ISO-8859-1 as '?', so such text is lost
            // here, unlike the phone's print, which draws the page with its own fonts.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            using (var pdf = new MemoryStream())
            {
                void Write(string s) { var bytes = latin1.GetBytes(s); pdf.Write(bytes, 0, bytes.Length); }
                Write("%PDF-1.4\n");
                var offsets = new List<long>();
                for (var i = 0; i < objects.Count; i++) { offsets.Add(pdf.Position); Write($"{i + 1} 0 obj\n{objects[i]}\nendobj\n"); }
                var xref = pdf.Position;
                Write($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
                foreach (var offset in offsets) Write($"{offset:D10} 00000 n \n");
                Write($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
                return pdf.ToArray();
            }
        }
    }
}

// Stand-in for Syncfusion.DocIO (FormatType) and Syncfusion.DocIO.DLS.WordDocument: opens a .docx with
// DocumentFormat.OpenXml and keeps the text of its body paragraphs, in order.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO
{
    public enum FormatType { Docx }
}

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument
    {
        internal readonly List<string> Paragraphs = new List<string>();

        public WordDocument(Stream stream, FormatType type)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            using (var doc = WordprocessingDocument.Open(stream, false))
            {
                var body = doc.MainDocumentPart?.Document?.Body;
                if (body != null)
                    Paragraphs.AddRange(body.Descendants<W.Paragraph>().Select(p => p.InnerText));
            }
        }

        // A document with no paragraph gets one empty paragraph, so there is a page to render.
        public void EnsureMinimal()
        {
            if (Paragraphs.Count == 0)
                Paragraphs.Add("");
        }
    }
}

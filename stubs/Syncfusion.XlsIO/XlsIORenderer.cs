// Stand-in for Syncfusion.XlsIORenderer.XlsIORenderer: writes each worksheet's used cells (their
// shown text, formulas evaluated) into a PDF through the Syncfusion.Pdf stand-in, a row per line,
// each column at its width, starting a new page when one is full.
using ClosedXML.Excel;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.XlsIO;

namespace Syncfusion.XlsIORenderer
{
    public class XlsIORenderer
    {
        public PdfDocument ConvertToPDF(IWorkbook workbook)
        {
            var document = new PdfDocument();
            var font = new PdfStandardFont(PdfFontFamily.Helvetica, 8);
            foreach (var sheet in ((Workbook)workbook).Book.Worksheets)
            {
                var page = document.Pages.Add();
                float y = 0;
                var used = sheet.RangeUsed();
                if (used == null)
                    continue;
                foreach (var row in used.Rows())
                {
                    if (y + 12 > page.GetClientSize().Height)
                    {
                        page = document.Pages.Add();
                        y = 0;
                    }
                    float x = 0;
                    foreach (var cell in row.Cells())
                    {
                        page.Graphics.DrawString(Shown(cell), font, PdfBrushes.Black, new PointF(x, y));
                        x += (float)sheet.Column(cell.Address.ColumnNumber).Width * 5.25f;
                    }
                    y += 12;
                }
            }
            return document;
        }

        static string Shown(IXLCell cell)
        {
            try { return cell.GetFormattedString(); }
            catch { return cell.HasFormula ? "=" + cell.FormulaA1 : ""; }
        }
    }
}

// Stand-in for Syncfusion.Pdf.Tables (PdfLightTable, PdfColumn): a table over a DataTable
// (DataSource) that draws its column names and rows as text on a page, the columns sharing the
// width from the given point to the page's right margin.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Tables
{
    public class PdfColumn
    {
        public string ColumnName { get; set; }
    }

    public class PdfColumnCollection : IEnumerable
    {
        internal readonly List<PdfColumn> Items;
        internal PdfColumnCollection(List<PdfColumn> items) { Items = items; }
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class PdfRowCollection
    {
        internal PdfRowCollection(int count) { Count = count; }
        public int Count { get; }
    }

    public class PdfLightTable
    {
        const float RowHeight = 15;

        public object DataSource { get; set; }

        DataTable Table => DataSource as DataTable ?? new DataTable();

        public PdfColumnCollection Columns =>
            new PdfColumnCollection(Table.Columns.Cast<DataColumn>().Select(c => new PdfColumn { ColumnName = c.ColumnName }).ToList());

        public PdfRowCollection Rows => new PdfRowCollection(Table.Rows.Count);

        /// <summary>
        /// Syncfusion's PdfLightTable continues onto new pages and returns a layout result. This
        /// stub draws every row on the given page, 15 points apart, with no borders, and returns
        /// nothing.
        /// </summary>
        public void Draw(PdfPage page, PointF location)
        {
            var table = Table;
            if (table.Columns.Count == 0)
                return;
            var font = new PdfStandardFont(PdfFontFamily.Helvetica, 8);
            var bold = new PdfStandardFont(PdfFontFamily.Helvetica, 8, PdfFontStyle.Bold);
            float width = (page.GetClientSize().Width - location.X) / table.Columns.Count;
            float y = location.Y;
            for (int c = 0; c < table.Columns.Count; c++)
                page.Graphics.DrawString(table.Columns[c].ColumnName, bold, PdfBrushes.Black, new PointF(location.X + c * width, y));
            foreach (DataRow row in table.Rows)
            {
                y += RowHeight;
                for (int c = 0; c < table.Columns.Count; c++)
                    page.Graphics.DrawString(row[c]?.ToString(), font, PdfBrushes.Black, new PointF(location.X + c * width, y));
            }
        }
    }
}

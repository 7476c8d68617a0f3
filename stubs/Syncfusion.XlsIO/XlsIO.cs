// Stand-in for Syncfusion.XlsIO (ExcelEngine, IApplication, IWorkbook, IWorksheet, ranges, styles):
// every call hands on to a ClosedXML workbook. A range is addressed in A1 form ("A3", "A3:E3").
using System;
using System.IO;
using ClosedXML.Excel;
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel97to2003, Excel2007, Excel2010, Excel2013, Excel2016 }
    public enum ExcelHAlign { HAlignGeneral, HAlignLeft, HAlignCenter, HAlignRight }
    public enum ExcelVAlign { VAlignTop, VAlignCenter, VAlignBottom }
    public enum ExcelKnownColors { Black, White }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new ExcelApplication();

        /// <summary>
        /// Dispose does nothing in this stub, so each workbook stays open until its Close is
        /// called, whereas Syncfusion's ExcelEngine releases its resources when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        bool EnableIncrementalFormula { get; set; }
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Create(int worksheets);
        IWorkbook Open(Stream stream);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        void SaveAs(Stream stream);
        void Close();
    }

    public interface IWorksheets
    {
        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        bool IsGridLinesVisible { get; set; }
        ExcelRanges Range { get; }
    }

    class ExcelApplication : IApplication, IWorkbooks
    {
        /// <summary>
        /// DefaultVersion and EnableIncrementalFormula are only stored and nothing reads them, so
        /// SaveAs always writes ClosedXML's xlsx format, whereas Syncfusion saves in the format
        /// DefaultVersion names, such as xls for Excel97to2003.
        /// </summary>
        public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Excel2016;
        public bool EnableIncrementalFormula { get; set; }
        public IWorkbooks Workbooks => this;

        public IWorkbook Create(int worksheets)
        {
            var book = new XLWorkbook();
            for (int i = 1; i <= worksheets; i++)
                book.Worksheets.Add("Sheet" + i);
            return new Workbook(book);
        }

        public IWorkbook Open(Stream stream)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            return new Workbook(new XLWorkbook(stream));
        }
    }

    class Workbook : IWorkbook, IWorksheets
    {
        internal readonly XLWorkbook Book;

        internal Workbook(XLWorkbook book) { Book = book; }

        public IWorksheets Worksheets => this;
        public IWorksheet this[int index] => new Worksheet(Book.Worksheet(index + 1));
        public void SaveAs(Stream stream) => Book.SaveAs(stream);
        public void Close() => Book.Dispose();
    }

    class Worksheet : IWorksheet
    {
        readonly IXLWorksheet sheet;

        internal Worksheet(IXLWorksheet sheet) { this.sheet = sheet; Range = new ExcelRanges(sheet); }

        public bool IsGridLinesVisible { get => sheet.ShowGridLines; set => sheet.ShowGridLines = value; }
        public ExcelRanges Range { get; }
    }

    public sealed class ExcelRanges
    {
        readonly IXLWorksheet sheet;
        internal ExcelRanges(IXLWorksheet sheet) { this.sheet = sheet; }
        public ExcelRange this[string address] => new ExcelRange(sheet.Range(address));
    }

    public sealed class ExcelRange
    {
        readonly IXLRange range;

        internal ExcelRange(IXLRange range) { this.range = range; CellStyle = new ExcelStyle(range.Style); }

        public ExcelStyle CellStyle { get; }

        public string Text
        {
            get => range.FirstCell().GetFormattedString();
            set { foreach (var cell in range.Cells()) cell.Value = value; }
        }

        // A formula given for the first cell is copied to the others with its references moved
        // along, as when a formula is filled down.
        public string Formula
        {
            get => "=" + range.FirstCell().FormulaA1;
            set
            {
                var first = range.FirstCell();
                first.FormulaA1 = value.TrimStart('=');
                var relative = first.FormulaR1C1;
                foreach (var cell in range.Cells())
                    cell.FormulaR1C1 = relative;
            }
        }

        public double ColumnWidth
        {
            get => range.Worksheet.Column(range.RangeAddress.FirstAddress.ColumnNumber).Width;
            set
            {
                for (int c = range.RangeAddress.FirstAddress.ColumnNumber; c <= range.RangeAddress.LastAddress.ColumnNumber; c++)
                    range.Worksheet.Column(c).Width = value;
            }
        }

        public double RowHeight
        {
            get => range.Worksheet.Row(range.RangeAddress.FirstAddress.RowNumber).Height;
            set
            {
                for (int r = range.RangeAddress.FirstAddress.RowNumber; r <= range.RangeAddress.LastAddress.RowNumber; r++)
                    range.Worksheet.Row(r).Height = value;
            }
        }

        public void Merge() => range.Merge();
    }

    public sealed class ExcelStyle
    {
        readonly IXLStyle style;

        internal ExcelStyle(IXLStyle style) { this.style = style; Font = new ExcelFont(style.Font); }

        public ExcelFont Font { get; }

        public Color Color
        {
            get => ExcelFont.From(style.Fill.BackgroundColor);
            set => style.Fill.BackgroundColor = XLColor.FromArgb(value.R, value.G, value.B);
        }

        // Both enums list their values in the order of these arrays.
        static readonly XLAlignmentHorizontalValues[] Horizontal =
            { XLAlignmentHorizontalValues.General, XLAlignmentHorizontalValues.Left, XLAlignmentHorizontalValues.Center, XLAlignmentHorizontalValues.Right };
        static readonly XLAlignmentVerticalValues[] Vertical =
            { XLAlignmentVerticalValues.Top, XLAlignmentVerticalValues.Center, XLAlignmentVerticalValues.Bottom };

        public ExcelHAlign HorizontalAlignment
        {
            // Syncfusion's ExcelHAlign also has values such as HAlignJustify and HAlignFill. Here
            // any other alignment in an opened file reads back as HAlignGeneral, because IndexOf
            // gives -1 and Math.Max raises it to 0.
            get => (ExcelHAlign)Math.Max(0, Array.IndexOf(Horizontal, style.Alignment.Horizontal));
            set => style.Alignment.Horizontal = Horizontal[(int)value];
        }

        public ExcelVAlign VerticalAlignment
        {
            get => (ExcelVAlign)Math.Max(0, Array.IndexOf(Vertical, style.Alignment.Vertical));
            set => style.Alignment.Vertical = Vertical[(int)value];
        }
    }

    public sealed class ExcelFont
    {
        readonly IXLFont font;

        internal ExcelFont(IXLFont font) { this.font = font; }

        public bool Bold { get => font.Bold; set => font.Bold = value; }
        public double Size { get => font.FontSize; set => font.FontSize = value; }
        public string FontName { get => font.FontName; set => font.FontName = value; }

        public Color RGBColor
        {
            get => From(font.FontColor);
            set => font.FontColor = XLColor.FromArgb(value.R, value.G, value.B);
        }

        public ExcelKnownColors Color
        {
            // Syncfusion's ExcelKnownColors names many colors, but here every font color except
            // white reads back as Black.
            get => font.FontColor == XLColor.White ? ExcelKnownColors.White : ExcelKnownColors.Black;
            set => font.FontColor = value == ExcelKnownColors.White ? XLColor.White : XLColor.Black;
        }

        internal static Color From(XLColor c) =>
            c.ColorType == XLColorType.Color ? Drawing.Color.FromArgb(c.Color.R, c.Color.G, c.Color.B) : default;
    }
}

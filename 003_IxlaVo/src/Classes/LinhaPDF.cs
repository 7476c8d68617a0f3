/*
 * Describes one text item to place in a PDF: its text, font, row, column, table and a flag.
 */
using System;
using Syncfusion.Pdf.Graphics;

namespace IxlaVo.Classes
{
    public class LinhaPDF
    {

        public string Texto { get; set; }
        public PdfFont Font { get; set; }
        public int Linha { get; set; }
        public int Coluna{ get; set; }

        public Boolean Check { get; set; }
        public int Tabela { get; set; }
    }
}

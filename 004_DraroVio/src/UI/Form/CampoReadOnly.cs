/*
 * Wraps a read-only box as a form field whose Valor is trimmed text: blank text reads as DBNull,
 * writing DBNull shows an empty string, and Label exposes the box's caption.
 */
using System;

namespace DraroVio.UI.Form
{
    public class CampoReadOnly : FormCampo
    {
        public YsReadOnly txt;
        public int MaxLength { set => txt.MaxLength = value; }
        public CampoReadOnly(string rotulo = "")
        {
            txt = new YsReadOnly();
            if (!string.IsNullOrEmpty(rotulo))
                txt.Rotulo = rotulo;
            AddControl(txt);
        }

        public string Label
        {
            get => txt.Rotulo;
            set => txt.Rotulo = value;
        }
        public override object Valor
        {
            get => (txt.Text != null && txt.Text.Trim().Length > 0 ? txt.Text.Trim() : (object)DBNull.Value);
            set => txt.Text = value is DBNull ? "" : value.ToString();
        }
    }
}

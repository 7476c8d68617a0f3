/*
 * Wraps a single-line text box as a form field with an optional required marker on its label and a
 * Label property for reading or changing the caption.
 */
using System;
using Xamarin.Forms;
using DraroVio.UI.SyncFusion;

namespace DraroVio.UI.Form
{
    public class CampoTextoSimples : FormCampo
    {
        public YsSFTextBox txt;
        public int MaxLength { set => txt.MaxLength = value; }
        public CampoTextoSimples(string rotulo = "", bool obrigatorio = false, bool tipoEmail = false)
        {
            txt = new YsSFTextBox();

            if (!string.IsNullOrEmpty(rotulo))
                txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            txt.Obrigatorio = obrigatorio;

            AddControl(txt);
        }

        public string Label
        {
            get => txt.Rotulo;
            set => txt.Rotulo = value;
        }
        public override object Valor
        {
            // Text that is null or whitespace-only reads as DBNull; any other text is returned
            // trimmed, so " ab " becomes "ab".
            get => (txt.Text != null && txt.Text.Trim().Length > 0 ? txt.Text.Trim() : (object)DBNull.Value);
            set => txt.Text = value is DBNull ? "" : value.ToString();
        }
    }
}

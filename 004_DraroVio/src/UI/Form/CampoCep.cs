/*
 * Wraps a SyncFusion.YsSFCep input as a form field. Empty or whitespace text maps to DBNull, and
 * DBNull maps back to empty text. Each time the inner entry loses focus, OnCepUnfocused is raised
 * with the current value.
 */
using System;

namespace DraroVio.UI.Form
{
    public class CampoCep : FormCampo
    {
        public int MaxLength
        {
            set => txt.MaxLength = value;
        }

        public SyncFusion.YsSFCep txt;
        public event EventHandler<string> OnCepUnfocused;

        public CampoCep(string rotulo = "", bool obrigatorio = false)
        {
            txt = new SyncFusion.YsSFCep();

            if (!string.IsNullOrEmpty(rotulo))
            {
                // A required field gets " *" added to its label, so "CEP" becomes "CEP *". An
                // empty label is left unset.
                txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            }

            txt.Obrigatorio = obrigatorio;
            AddControl(txt);

            txt.entry.Unfocused += YsCep_Unfocused;
        }

        private void YsCep_Unfocused(object sender, EventArgs e)
        {
            // Blank text makes Valor DBNull, whose ToString gives "", so subscribers receive an
            // empty string rather than null.
            OnCepUnfocused?.Invoke(this, Valor.ToString());
        }

        public override object Valor
        {
            set
            {
                txt.Text = value is DBNull ? "" : value.ToString();
            }
            get
            {
                // Whitespace-only text reads as DBNull; other text is returned untrimmed.
                if (txt.Text != null && txt.Text.Trim().Length > 0)
                {
                    return txt.Text;
                }

                return DBNull.Value;
            }
        }
    }
}

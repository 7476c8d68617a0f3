/*
 * Wraps a phone box as a form field, adding " *" to a non-empty label when the field is required.
 */
using System;
using DraroVio.UI.SyncFusion;

namespace DraroVio.UI.Form
{
    public class CampoTelefone : FormCampo
    {
        public YsSFPhoneBox txt;
        public int MaxLength { set => txt.MaxLength = value; }
        public CampoTelefone(string rotulo = "", bool obrigatorio = false)
        {
            txt = new YsSFPhoneBox();
            if (!string.IsNullOrEmpty(rotulo))
                txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            txt.Obrigatorio = obrigatorio;

            AddControl(txt);
        }

        /// <summary>
        /// Blankness is judged on the trimmed text, but non-blank text is returned untrimmed;
        /// writing DBNull clears the box.
        /// </summary>
        public override object Valor { get => (txt.Text != null && txt.Text.Trim().Length > 0 ? txt.Text : (object)DBNull.Value); set => txt.Text = value is DBNull ? "" : value.ToString(); }
    }
}

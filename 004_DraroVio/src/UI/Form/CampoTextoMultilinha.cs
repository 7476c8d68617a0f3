/*
 * Wraps a multi-line text editor as a form field; blank or whitespace-only text reads as DBNull,
 * other text is returned untrimmed, and writing DBNull clears it.
 */
using System;
using DraroVio.UI.SyncFusion;

namespace DraroVio.UI.Form
{
    public class CampoTextoMultilinha : FormCampo
    {
        public YsSFTextEditor txt;
        public CampoTextoMultilinha(string rotulo, bool obrigatorio = false)
        {
            txt = new YsSFTextEditor();
            if (!string.IsNullOrEmpty(rotulo))
                txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            txt.Obrigatorio = obrigatorio;
            AddControl(txt);
        }
        public override object Valor { get => (txt.Text != null && txt.Text.Trim().Length > 0 ? txt.Text : (object)DBNull.Value); set => txt.Text = value is DBNull ? "" : value.ToString(); }
    }
}

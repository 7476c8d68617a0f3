/*
 * Form field that forwards its label and value to a YsCheckBox. The field's own label is hidden so
 * the checkbox label is the only one shown.
 */
using System;
using DraroVio.UI.SyncFusion;

namespace DraroVio.UI.Form
{
    public class CampoCheckBox : FormCampo
    {
        public object Variavel
        {
            get => ckb.Valor;
            set => ckb.Valor = value;
        }

        public override string Rotulo
        {
            get => ckb.Rotulo;
            set => ckb.Rotulo = value;
        }

        public YsCheckBox ckb;

        public CampoCheckBox()
        {
            ckb = new YsCheckBox();
            RotuloVisivel = false;
            ckb.FontSize = 13;
            AddControl(ckb);
        }

        public override object Valor
        {
            // DBNull unchecks the box; other values go through Convert.ToBoolean, so the int 1 or
            // the string "true" checks it.
            set => ckb.Selecionado = !(value is DBNull) && Convert.ToBoolean(value);

            get => ckb.Selecionado;
        }
    }
}

/*
 * Wraps a currency box as a form field: the constructor builds the inner box, labels it, hooks its
 * entry's focus events and adds it through AddControl. Values written to Valor are normalised to a
 * nullable decimal before they reach the box, while reads return the box's own value. Focus
 * changes are re-raised as OnFocused and OnUnfocused, each carrying the current value as text.
 */
using System;
using Xamarin.Forms;
using DraroVio.UI.SyncFusion;

namespace DraroVio.UI.Form
{
    public class CampoMoeda : FormCampo
    {
        /// <summary>
        /// Assigned in SetProperties during construction; MaxLength, Hint and CasasDecimais all
        /// forward to it.
        /// </summary>
        public YsSFCurrencyBox txt;
        public int MaxLength { set { txt.MaxLength = value; } }
        public string Hint { set { txt.Rotulo = value; } }
        public event EventHandler<string> OnFocused;
        public event EventHandler<string> OnUnfocused;

        /// <summary>
        /// Total de casas decimais do campo de moeda.
        /// </summary>
        public int CasasDecimais { get => txt.CasasDecimais; set => txt.CasasDecimais = value; }

        public CampoMoeda(string rotulo = "", bool obrigatorio = false) => SetProperties(rotulo, obrigatorio);

        public CampoMoeda() => SetProperties();

        private void SetProperties(string rotulo = "", bool obrigatorio = false)
        {
            txt = new YsSFCurrencyBox();

            // A non-empty label gets a trailing " *" when the field is required; the required flag
            // is passed to the box even when no label is given.
            if (!string.IsNullOrEmpty(rotulo))
                txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            txt.Obrigatorio = obrigatorio;

            txt.entry.Focused += Focado;
            txt.entry.Unfocused += Desfocado;
            AddControl(txt);
        }

        private void Focado(object sender, EventArgs e)
        {
            OnFocused?.Invoke(this, Valor.ToString());
        }
        private void Desfocado(object sender, EventArgs e)
        {
            OnUnfocused?.Invoke(this, Valor.ToString());
        }


        /// <summary>
        /// Seta ou obtém o valor do campo.
        /// </summary>
        public override object Valor
        {
            set => txt.Valor = parseNumero(value);
            get => txt.Valor;
        }

        /// <summary>
        /// Null and DBNull give null; anything else is parsed from its ToString text, so a decimal
        /// passes through unchanged and text such as "abc" also gives null, clearing the box.
        /// </summary>
        private decimal? parseNumero(object valor)
        {
            if (valor is System.DBNull || valor == null)
                return null;

            if (decimal.TryParse(valor.ToString(), out decimal moeda))
                return moeda;
            else
                return null;
        }

        private object parseTexto(object valor)
        {
            if (valor.ToString() == "")
                return DBNull.Value;

            if (decimal.TryParse(valor.ToString().Trim(), out decimal moeda))
                return moeda;
            else
                return DBNull.Value;
        }
    }
}

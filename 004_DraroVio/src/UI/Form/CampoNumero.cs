/*
 * Wraps a numeric box as a form field that keeps its value as text and converts it on every
 * access. Writes to Valor format the number with CasasDecimais places, and reads parse the text
 * back to a decimal or DBNull. On losing focus the value is read and written back, so typed text
 * is reformatted before OnUnfocused is raised.
 */
using System;
using Xamarin.Forms;
using DraroVio.UI.SyncFusion;

namespace DraroVio.UI.Form
{
    public class CampoNumero : FormCampo
    {
        public YsSFNumericBox txt;
        public string Hint { set => this.txt.Rotulo = value; }
        /// <summary>
        /// Held on this class and not passed to the box; its only use is to build the "F" format
        /// string in parseNumero.
        /// </summary>
        public int CasasDecimais { get; set; }
        public int MaxLength { set => txt.MaxLength = value; }
        public event EventHandler<string> OnFocused;
        public event EventHandler<string> OnUnfocused;
        public CampoNumero(string rotulo = "", bool obrigatorio = false, int casasDecimais = 0) => SetaComponente(rotulo, obrigatorio, casasDecimais);
        public CampoNumero() => SetaComponente();
        private void SetaComponente(string rotulo = "", bool obrigatorio = false, int casasDecimais = 0)
        {
            txt = new YsSFNumericBox();

            if (!string.IsNullOrEmpty(rotulo))
                txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            txt.Obrigatorio = obrigatorio;

            txt.entry.Focused += Focado;
            txt.entry.Unfocused += Desfocado;
            txt.entry.TextChanged += Entry_TextChanged;

            txt.Keyboard = Keyboard.Numeric;

            // With zero or negative places the property keeps its default of zero, giving "F0"
            // formatting.
            if (casasDecimais > 0)
                this.CasasDecimais = casasDecimais;

            AddControl(txt);
        }

        /// <summary>
        /// Runs on every text change, so a dot typed anywhere in the entry is shown as a comma
        /// straight away.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            txt.entry.Text = txt.entry.Text.Replace(".", ",");
        }

        private void Focado(object sender, EventArgs e) => OnFocused?.Invoke(this, Valor.ToString());
        private void Desfocado(object sender, EventArgs e)
        {
            // Round-trips through parseTexto and parseNumero: a parsed value of 3.456 with
            // CasasDecimais 2 is written back as 3.46 under "F2", and text that fails to parse
            // reads as DBNull and is written back as an empty field.
            this.Valor = Valor;
            OnUnfocused?.Invoke(this, Valor.ToString());
        }
        public override object Valor
        {
            set => txt.Text = parseNumero(value);
            get => parseTexto(txt.Text);
        }


        private string parseNumero(object valor)
        {
            // DBNull and null both clear the field before ToString is reached.
            if (valor is DBNull || valor == null)
                return "";
            if (decimal.TryParse(valor.ToString(), out decimal numero))
                return numero.ToString(string.Format("F{0}", CasasDecimais));
            else
                return "";
        }

        /// <summary>
        /// Null text, and text that still fails to parse after trimming, both give DBNull;
        /// otherwise the decimal itself is returned.
        /// </summary>
        private object parseTexto(object valor)
        {
            if (valor == null)
                return DBNull.Value;

            if (decimal.TryParse(valor.ToString().Trim(), out decimal numero))
                return numero;
            else
                return DBNull.Value;
        }
    }
}

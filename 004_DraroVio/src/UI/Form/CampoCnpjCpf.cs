/*
 * Wraps a CPF/CNPJ text box in a form field that checks the digits as they are typed and reports
 * the text when the box loses focus. The constructor builds the box and hooks its entry's
 * TextChanged and Unfocused events. On each change the punctuation is stripped, and the digit
 * count decides which check runs. Valor reads and writes the box text directly.
 */
using System;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;

using Xamarin.Forms;
using Syncfusion.SfAutoComplete.XForms;

namespace DraroVio.UI.Form
{
    public class CampoCnpjCpf : FormCampo 
    {
        public YsSFCnpjCpf txt;
        /// <summary>
        /// Raised from the entry's Unfocused handler, carrying the current text as a string.
        /// </summary>
        public event EventHandler<string> OnCnpjCpfUnfocused;
        public int MaxLength { set { txt.MaxLength = value; } }

        public CampoCnpjCpf(string rotulo="", bool obrigatorio = false)
        {
            txt = new YsSFCnpjCpf();

            if (!string.IsNullOrEmpty(rotulo))
            {
                txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            }
            txt.Obrigatorio = obrigatorio;

            AddControl(txt);

            txt.entry.Unfocused += YsCnpjCpf_Unfocused;
            txt.entry.TextChanged += Entry_TextChanged;
        }

        private async void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Removing dots, dashes and slashes leaves only the digits, so a masked
            // "123.456.789-09" becomes 11 characters and goes to the CPF check.
            string valor = Valor.ToString().Replace(".", "").Replace("-", "").Replace("/", "");

            // Any length other than 11 or 14 leaves the background and helper text as the last
            // check set them.
            if (valor.Length == 11)
            {
                if (!Utilities.ValidarCPF(valor))
                {
                    this.BackgroundColor = Color.FromHex("#f6d5d5");

                    // The " *" added to the label of a required field is removed before the label
                    // is reused in the message.
                    txt.HelperText = txt.Rotulo.Replace("*", "") + " inválido";
                }
                else
                {
                    this.BackgroundColor = Color.Transparent;

                    txt.HelperText = "";
                }
            }
            else if (valor.Length == 14)
            {
                if (!Utilities.ValidarCNPJ(valor))
                {
                    this.BackgroundColor = Color.FromHex("#f6d5d5");

                    txt.HelperText = txt.Rotulo.Replace("*", "") + " inválido";
                }
                else
                {
                    this.BackgroundColor = Color.Transparent;

                    txt.HelperText = "";
                }
            }
        }

        void YsCnpjCpf_Unfocused(object sender, EventArgs e)
        {
            if (OnCnpjCpfUnfocused != null)
                OnCnpjCpfUnfocused(this, Valor.ToString());
        }

        public override object Valor
        {
            get
            {
                return txt.Text;
            }

            set
            {
                // A DBNull value clears the box.
                txt.Text = (value is DBNull) ? "" : value.ToString();
            }
        }
    }
}

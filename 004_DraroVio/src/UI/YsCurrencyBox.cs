/*
 * Currency entry in which each typed digit shifts into the cents: with 2 decimals, typing 1, 2, 3
 * shows "0,01", "0,12", "1,23". Deleting shifts one place back. Values are parsed and formatted
 * with pt-BR culture, so the comma is the decimal separator.
 */
using Xamarin.Forms;
using System.Globalization;
using OblaTra.Client.Mobile;

namespace DraroVio.UI
{
    public class YsCurrencyBox : YsTextBox
    {
        public int CasasDecimais { get; set; } = 2;

        private decimal valorAtual;
        private bool valorPreenchidoPrimaraVez;
        /// <summary>
        /// Set just before the class writes Text itself, so the TextChanged event caused by that
        /// write is skipped once instead of being parsed again.
        /// </summary>
        private bool ajustandoValor;

        CultureInfo ptBr = new CultureInfo("pt-BR");

        public YsCurrencyBox()
        {
            Keyboard = Keyboard.Numeric;

            this.TextChanged += YsCurrencyBox_TextChanged;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Fills the initial "0,00" (or the current Valor) the first time the box gets a
            // parent.
            if (!valorPreenchidoPrimaraVez)
            {
                valorPreenchidoPrimaraVez = true;
                preencherValor();
            }
        }

        private void YsCurrencyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ajustandoValor)
            {
                ajustandoValor = false;
                return;
            }

            // Growth means a digit was added: "12,34" plus 5 gives "12,345", which parses to
            // 12.345, times 10 is 123.45, shown as "123,45". A change that keeps the same length
            // is ignored.
            if (e.NewTextValue.Length > (e.OldTextValue ?? string.Empty).Length)
            {
                decimal value;

                if (decimal.TryParse(Text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, ptBr, out value))
                {
                    value = value * 10;
                    valorAtual = value;

                    preencherValor();
                }
            }
            else if (e.NewTextValue.Length < (e.OldTextValue ?? string.Empty).Length)
            {
                decimal value;

                // Deleting from "123,45" gives "123,4", which divided by 10 is 12.34, shown as
                // "12,34". If parsing fails, the value and the text stay as they are.
                if (decimal.TryParse(e.NewTextValue, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, ptBr, out value))
                {
                    value = value / 10;
                    valorAtual = value;

                    preencherValor();
                }
            }
        }

        private void preencherValor()
        {
            string novoTexto = valorAtual.ToString("F" + CasasDecimais, ptBr);
            // The flag is set only when Text really changes, because an unchanged Text raises no
            // event to clear it.
            if (Text != novoTexto)
            {
                ajustandoValor = true;
                Text = novoTexto;
            }
        }

        /// <summary>
        /// Reading never returns null. Assigning null stores 0 and shows "0,00".
        /// </summary>
        public decimal? Valor
        {
            get
            {
                return valorAtual;
            }
            set
            {
                if (value != null)
                {
                    valorAtual = (decimal)value;
                }
                else
                {
                    valorAtual = 0;
                }

                preencherValor();
            }
        }


    }
}

/*
 * Numeric entry that keeps an 8-character code in the form "12345-678". Focusing the box strips
 * the hyphen and other symbols so the user edits bare digits. Losing focus, or being attached to a
 * parent, strips the symbols again and reformats the text. Any other length clears the text.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsCep : YsNumericBox
    {
        public YsCep()
        {
            this.Unfocused += async (sender, e) => await AjustarCampo(sender);
            this.Focused += Entry_Focused;
        }

        protected override async void OnParentSet()
        {
            base.OnParentSet();
            await AjustarCampo(this);
        }

        /// <summary>
        /// Strips the symbols only when a hyphen is present, which is the case after AjustarCampo
        /// has formatted the text.
        /// </summary>
        void Entry_Focused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;

            string cpf = entry.Text;

            if (!string.IsNullOrWhiteSpace(cpf))
            {
                if (cpf.Contains("-"))
                {
                    cpf = cpf.Replace("-", "")
                             .Replace("(", "")
                             .Replace(")", "")
                             .Replace("+", "")
                             .Replace(" ", "")
                             .Replace("*", "");

                    entry.Text = cpf;
                }
            }
        }

        /// <summary>
        /// Cleanup first, formatting second: "12345-678" is stripped to "12345678" and then
        /// rebuilt, so the same text can pass through this method again without change.
        /// </summary>
        async Task AjustarCampo(object sender)
        {
            var entry = (Entry)sender;

            string cpf = entry.Text;

            if (!string.IsNullOrWhiteSpace(cpf))
            {
                if (cpf.Contains("-") || cpf.Contains(" ") || cpf.Contains("*") || cpf.Contains("#") || cpf.Contains("+") || cpf.Contains("(") || cpf.Contains(")"))
                {
                    cpf = cpf.Replace("-", "")
                             .Replace("(", "")
                             .Replace(")", "")
                             .Replace("+", "")
                             .Replace(" ", "")
                             .Replace("*", "");

                    entry.Text = cpf;
                }
            }

            if (!string.IsNullOrWhiteSpace(cpf))
            {
                // Inserting at index 5 turns "12345678" into "12345-678".
                if (cpf.Length == 8 && !cpf.Contains("-"))
                {
                    // Formatar

                    cpf = cpf.Insert(5, "-");
                }
                else
                {
                    // Any stripped text that is not 8 characters long, for example "1234567", is
                    // cleared rather than kept partly formatted.
                    cpf = "";
                }

                entry.Text = cpf;
            }
        }
    }
}

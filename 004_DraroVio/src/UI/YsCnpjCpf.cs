/*
 * Numeric entry for 11- or 14-digit identifiers. While typing, it caps the digits at 14. On focus,
 * it removes the dots, slash and hyphen for editing. On losing focus or being attached to a
 * parent, it applies the dotted mask for 11 or 14 digits and hides the placeholder.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsCnpjCpf : YsNumericBox
    {
        public string PlaceHolder { get; set; }

        public YsCnpjCpf()
        {
            this.Unfocused += async (sender, e) => await ajustarCampo(sender);

            this.Focused += Entry_Focused;

            this.TextChanged += YsCpf_TextChanged;
        }

        protected override async void OnParentSet()
        {
            base.OnParentSet();
            await ajustarCampo(this);
        }

        /// <summary>
        /// Counts digits only, after stripping the separators. The formatted 18-character
        /// "12.345.678/0001-95" strips to 14 digits, so it is not cut. Text is written back only
        /// when more than 14 digits remain.
        /// </summary>
        void YsCpf_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            var cpf = entry.Text;

            cpf = cpf.Replace("-", "")
                     .Replace("/", "")
                     .Replace(".", "");

            if (cpf.Length > 14)
            {
                cpf = cpf.Remove(14);
                entry.Text = cpf;
            }
        }

        /// <summary>
        /// Stripping is triggered by a dot, which only appears once the value has been masked.
        /// </summary>
        void Entry_Focused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;

            string cpf = entry.Text;

            if (!string.IsNullOrWhiteSpace(cpf))
            {
                if (cpf.Contains("."))
                {
                    cpf = cpf.Replace(".", "")
                             .Replace("/", "")
                             .Replace("-", "");

                    entry.Text = cpf;
                }
            }
        }

        async Task ajustarCampo(object sender)
        {
            // Saves the current placeholder so it can be put back as the same text after its
            // colour is made transparent.
            PlaceHolder = ((Entry)sender).Placeholder;

            var entry = (Entry)sender;

            string cpf = entry.Text;

            if (!string.IsNullOrWhiteSpace(cpf))
            {
                if (cpf.Contains("."))
                {
                    cpf = cpf.Replace(".", "")
                             .Replace("/", "")
                             .Replace("-", "");

                    entry.Text = cpf;
                }
            }

            if (!string.IsNullOrWhiteSpace(cpf))
            {
                // Insertions run from right to left so the earlier indices stay valid:
                // "12345678901" becomes "123456789-01", then "123456.789-01", then
                // "123.456.789-01".
                if (cpf.Length == 11 && !cpf.Contains("."))
                {
                    // Formatar

                    cpf = cpf.Insert(9, "-")
                             .Insert(6, ".")
                             .Insert(3, ".");

                    entry.PlaceholderColor = Color.Transparent;

                    entry.Placeholder = PlaceHolder;
                }
                else if (cpf.Length == 14 && !cpf.Contains("."))
                {
                    // "12345678000195" becomes "123456780001-95", then "12345678/0001-95", then
                    // "12345.678/0001-95", then "12.345.678/0001-95".
                    cpf = cpf.Insert(12, "-")
                             .Insert(8, "/")
                             .Insert(5, ".")
                             .Insert(2, ".");

                    entry.PlaceholderColor = Color.Transparent;
                    entry.Placeholder = PlaceHolder;
                }

                // Text with other lengths is written back without separators and stays
                // unformatted.
                entry.Text = cpf;
            }
        }
    }
}

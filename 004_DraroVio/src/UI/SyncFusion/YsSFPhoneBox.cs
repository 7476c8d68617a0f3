/*
 * Keeps a phone field's text in a display format. While typing, commas and dots are dropped and
 * the text is cut once more than 12 symbols remain without separators. On focus the separators are
 * removed so the user edits bare digits. On losing focus and when attached to a parent,
 * AjustarCampo strips separators again and picks a pattern by digit count and leading zero, or
 * clears the field and shows an alert when no pattern fits.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraroVio.UI.SyncFusion
{
    public class YsSFPhoneBox : YsSFNumericBox
    {
        public YsSFPhoneBox()
        {
            // Formatting on unfocus pairs with stripping in Entry_Focused, so the text switches
            // between display form and bare digits.
            entry.Unfocused +=
             async (sender, e) =>
             {
                 await AjustarCampo(this);
             };
            entry.Focused += Entry_Focused;
            entry.TextChanged+= Entry_TextChanged;
        }
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = ((Entry)sender).Text;
            text = text.Replace(",", "").Replace(".", "");
            // Only the count without separators is checked, but Remove cuts the raw text at 12,
            // and that text still holds any separators typed.
            if(text.Replace("-", "").Replace("(", "").Replace(")", "").Replace("+", "").Replace(" ", "").Replace("*", "").Length > 12)
            {
                text = text.Remove(12);
            }
            ((Entry)sender).Text = text;
        }
        protected async override void OnParentSet()
        {
            base.OnParentSet();

            await AjustarCampo(this);
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            var value = ((Entry)sender).Text;

            if (!string.IsNullOrWhiteSpace(value))
            {
                // Stripping runs only when a dash is present, which is the case after AjustarCampo
                // has formatted any 8 to 12 digit value.
                if (value.Contains("-"))
                {
                    value = value.Replace("-", "").Replace("(", "").Replace(")", "").Replace("+", "").Replace(" ", "").Replace("*", "");
                    ((Entry)sender).Text = value;
                }
            }
        }

        private async Task AjustarCampo(object sender)
        {
            string vtxtField = ((YsSFPhoneBox)sender).Text;


            if (!string.IsNullOrWhiteSpace(vtxtField))
            {
                if (vtxtField.Contains("-") ||
                    vtxtField.Contains(" ") ||
                    vtxtField.Contains("*") ||
                    vtxtField.Contains("#") ||
                    vtxtField.Contains("+") ||
                    vtxtField.Contains("(") ||
                    vtxtField.Contains(")"))
                {
                    vtxtField = vtxtField.Replace("-", "").Replace("(", "").Replace(")", "").Replace("+", "").Replace(" ", "").Replace("*", "");
                    ((YsSFPhoneBox)sender).Text = vtxtField;
                }
            }


            // Branches are tried in order, so 11 digits starting with 0300, 0500, 0800 or 0900
            // take this pattern before the general leading-zero case; e.g. 08001234567 becomes
            // 0800-123-4567, and inserting at 7 first leaves index 4 unshifted.
            if (!string.IsNullOrWhiteSpace(vtxtField) && vtxtField.Length == 11 && !vtxtField.Contains("-") &&
                (vtxtField.IndexOf("0300", System.StringComparison.CurrentCulture) == 0 ||
                vtxtField.IndexOf("0500", System.StringComparison.CurrentCulture) == 0 ||
                vtxtField.IndexOf("0800", System.StringComparison.CurrentCulture) == 0 ||
                vtxtField.IndexOf("0900", System.StringComparison.CurrentCulture) == 0))
            {
                vtxtField = vtxtField.Insert(7, "-").Insert(4, "-");
            }
            else if (!string.IsNullOrWhiteSpace(vtxtField) && vtxtField.Length == 8 && !(vtxtField.Contains("-") || vtxtField.Contains(" ")))
            {
                // E.g. 12345678 becomes 1234-5678; the next branch turns 912345678 into
                // 91234-5678.
                vtxtField = vtxtField.Insert(4, "-");
            }
            else if (!string.IsNullOrWhiteSpace(vtxtField) && vtxtField.Length == 9 && !(vtxtField.Contains("-") || vtxtField.Contains(" ")))
            {
                vtxtField = vtxtField.Insert(5, "-");
            }
            else if (!string.IsNullOrWhiteSpace(vtxtField) && vtxtField.Length == 10 && !(vtxtField.Contains("-") || vtxtField.Contains(" ")) &&
                vtxtField.IndexOf("0", System.StringComparison.CurrentCulture) != 0 )
            {
                // Each index counts the characters already inserted; e.g. 1123456789 becomes (11)
                // 2345-6789.
                vtxtField = vtxtField.Insert(0, "(").Insert(3, ")").Insert(4, " ").Insert(9, "-");
            }
            else if (!string.IsNullOrWhiteSpace(vtxtField) && vtxtField.Length == 11 && !(vtxtField.Contains("-") || vtxtField.Contains(" ")) &&
                vtxtField.IndexOf("0", System.StringComparison.CurrentCulture) == 0 )
            {
                // E.g. 01123456789 becomes (011) 2345-6789.
                vtxtField = vtxtField.Insert(0, "(").Insert(4, ")").Insert(5, " ").Insert(10, "-");
            }
            else if (!string.IsNullOrWhiteSpace(vtxtField) && vtxtField.Length == 11 && !(vtxtField.Contains("-") || vtxtField.Contains(" ")) &&
                vtxtField.IndexOf("0", System.StringComparison.CurrentCulture) != 0)
            {
                // E.g. 11912345678 becomes (11) 91234-5678.
                vtxtField = vtxtField.Insert(0, "(").Insert(3, ")").Insert(4, " ").Insert(10, "-");
            }
            else if (!string.IsNullOrWhiteSpace(vtxtField) && vtxtField.Length == 12 && !(vtxtField.Contains("-") || vtxtField.Contains(" ")) &&
               vtxtField.IndexOf("0", System.StringComparison.CurrentCulture) == 0 )
            {
                // E.g. 011912345678 becomes (011) 91234-5678.
                vtxtField = vtxtField.Insert(0, "(").Insert(4, ")").Insert(5, " ").Insert(11, "-");
            }
            else if (!string.IsNullOrWhiteSpace(vtxtField))
            {
                // Any other non-blank value, such as 7 digits or 12 digits not starting with 0, is
                // cleared before the alert; blank text passes through unchanged.
                vtxtField = "";

                await Application.Current.MainPage.DisplayAlert("Valor inválido", "O valor inserido não é válido.", "OK");
            }

            ((YsSFPhoneBox)sender).Text = vtxtField;

        }
    }
}

/*
 * Numeric-keyboard text box whose Valor parses the trimmed text as a decimal, or returns null
 * unless the text is digits with at most one comma.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsNumericBox : YsTextBox
    {
        public YsNumericBox():base()
        {
            this.Keyboard = Keyboard.Numeric;
        }

        public decimal? Valor
        {
            get
            {
                // Accepts "12", "12,5" or ",5", while "-3" or "1.5" give null; Convert.ToDecimal
                // uses the current culture, so "12,5" reads as 12.5 only where the comma is the
                // decimal separator.
                if (!string.IsNullOrWhiteSpace(this.Text) && Regex.IsMatch(this.Text, @"^\d*\,?\d+$"))
                {
                    return Convert.ToDecimal(this.Text);
                }
                else
                {
                    return null;
                }
                
            }
        }
    }
}

/*
 * Phone-number entry that shows formatted text while idle and bare digits while editing.
 * AjustarCampo runs when focus is lost and after every size allocation. It strips separators,
 * inserts dashes, parentheses and a space based on the digit count and leading zero, and clears
 * the text when no pattern fits. Entry_Focused strips the formatting again when the text contains
 * a dash.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsPhoneBox : YsNumericBox
    {
        public YsPhoneBox():base()
        {
            this.Unfocused += async (sender, e) =>
            {
                await AjustarCampo(sender);
            };

            this.Focused += Entry_Focused;
        }

        /// <summary>
        /// Being async void, the formatting finishes after the layout pass, and because it runs on
        /// every size allocation the text is reformatted whenever the view is laid out.
        /// </summary>
        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            await AjustarCampo(this);
        }

        void Entry_Focused(object sender, FocusEventArgs e)
        {

            // Casting to Entry reads the base Text, not the trimming Text of YsTextBox, so the raw
            // text is the one stripped.
            string phone = ((Entry)sender).Text;

            if (!string.IsNullOrWhiteSpace(phone))
            {
                if (phone.Contains("-"))
                {
                    phone = phone.Replace("-", "").Replace("(", "").Replace(")", "").Replace("+", "").Replace(" ", "").Replace("*", "");
                    ((Entry)sender).Text = phone;
                }
            }
        }

        private async Task AjustarCampo(object sender)
        {
            string phone = ((Entry)sender).Text;

            if (!string.IsNullOrWhiteSpace(phone))
            {
                // Already formatted text passes through here too, so stripping and then
                // reformatting gives the same result on repeated calls.
                if (phone.Contains("-") || phone.Contains(" ") || phone.Contains("*") || phone.Contains("#") || phone.Contains("+") || phone.Contains("(") || phone.Contains(")"))
                {
                    // Strips separators first so the length checks below count only digits; for
                    // example, "(11) 3234-5678" becomes "1132345678".
                    phone = phone.Replace("-", "").Replace("(", "").Replace(")", "").Replace("+", "").Replace(" ", "").Replace("*", "");
                    ((Entry)sender).Text = phone;
                }

            }

            if (!string.IsNullOrWhiteSpace(phone))
            {

                // Eleven digits starting with 0300, 0500, 0800 or 0900 become 4-3-4 groups, for
                // example "08001234567" becomes "0800-123-4567"; the later dash goes in first so
                // the earlier index stays valid.
                if (phone.Length == 11 && !phone.Contains("-"))
                {
                    if (phone.IndexOf("0300", StringComparison.CurrentCulture) == 0 || phone.IndexOf("0500", StringComparison.CurrentCulture) == 0 || phone.IndexOf("0800", StringComparison.CurrentCulture) == 0 || phone.IndexOf("0900", StringComparison.CurrentCulture) == 0)
                    {
                        phone = phone.Insert(7, "-");
                        phone = phone.Insert(4, "-");
                        ((Entry)sender).Text = phone;
                        return;
                    }
                }

                // Eight digits: "12345678" becomes "1234-5678".
                if (phone.Length == 8)
                {
                    if (!phone.Contains("-") || !phone.Contains(" "))
                    {
                        phone = phone.Insert(4, "-");
                        ((Entry)sender).Text = phone;
                        return;
                    }
                }

                // Nine digits: "912345678" becomes "91234-5678".
                if (phone.Length == 9)
                {
                    if (!phone.Contains("-") || !phone.Contains(" "))
                    {
                        phone = phone.Insert(5, "-");
                        ((Entry)sender).Text = phone;
                        return;
                    }
                }

                // Ten digits without a leading 0: "1132345678" becomes "(11) 3234-5678", since
                // each insert index counts the characters added before it; a leading 0 falls
                // through and the field is cleared.
                if (phone.Length == 10)
                {
                    if (!phone.Contains("-") || !phone.Contains(" "))
                    {
                        if(phone.IndexOf("0", System.StringComparison.CurrentCulture) != 0) // Mult operadora
                        {
                            phone = phone.Insert(0, "(");
                            phone = phone.Insert(3, ")");
                            phone = phone.Insert(4, " ");
                            phone = phone.Insert(9, "-");
                            ((Entry)sender).Text = phone;
                            return;
                        }

                    }
                }

                // Eleven digits with a leading 0: "01132345678" becomes "(011) 3234-5678".
                if (phone.Length == 11)
                {
                    if (!phone.Contains("-") || !phone.Contains(" "))
                    {
                        if(phone.IndexOf("0", System.StringComparison.CurrentCulture) == 0) // Com operadora
                        {
                            phone = phone.Insert(0, "(");
                            phone = phone.Insert(4, ")");
                            phone = phone.Insert(5, " ");
                            phone = phone.Insert(10, "-");
                            ((Entry)sender).Text = phone;
                            return;
                        }

                    }
                }

                // Eleven digits without a leading 0: "11912345678" becomes "(11) 91234-5678".
                if (phone.Length == 11)
                {
                    if (!phone.Contains("-") || !phone.Contains(" "))
                    {
                        if (phone.IndexOf("0", System.StringComparison.CurrentCulture) != 0) // Sem operadora
                        {
                            phone = phone.Insert(0, "(");
                            phone = phone.Insert(3, ")");
                            phone = phone.Insert(4, " ");
                            phone = phone.Insert(10, "-");
                            ((Entry)sender).Text = phone;
                            return;

                        }

                    }
                }

                // Twelve digits with a leading 0: "011912345678" becomes "(011) 91234-5678".
                if (phone.Length == 12)
                {
                    if (!phone.Contains("-") || !phone.Contains(" "))
                    {
                        if (phone.IndexOf("0", System.StringComparison.CurrentCulture) == 0) //Mult operadora
                        {
                            phone = phone.Insert(0, "(");
                            phone = phone.Insert(4, ")");
                            phone = phone.Insert(5, " ");
                            phone = phone.Insert(11, "-");
                            ((Entry)sender).Text = phone;
                            return;
                        }

                    }
                }

                // Empties the field for any other length, such as 7 or 13 digits, and for 10 or 12
                // digits with a leading digit not handled above.
                phone = "";
                ((Entry)sender).Text = phone;

            }

            
        }
    }
}

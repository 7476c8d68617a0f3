/*
 * Email form field that uses the email keyboard. When focus is lost, it checks that non-blank text
 * contains "@" and "." and, if not, shows an alert and highlights the field. Valor trims the text
 * and returns DBNull when it is blank.
 */
using System;
using Xamarin.Forms;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;

namespace DraroVio.UI.Form
{
	public class CampoEmail : FormCampo
	{				
		public YsSFTextBox txt;
		public int MaxLength { set { txt.MaxLength = value; } }

		public CampoEmail(string rotulo="", bool obrigatorio = false) 
		{   
			txt = new YsSFTextBox();

            if (!string.IsNullOrEmpty(rotulo))
            {
                txt.Rotulo = rotulo;
            }
            // Required fields get " *" appended to the label.
            txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            txt.Keyboard = Keyboard.Email;
            txt.entry.Keyboard = Keyboard.Email;
			this.AddControl(txt);

            txt.entry.Unfocused += Entry_Unfocused;
		}

        private async void Entry_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Blank text skips the check and leaves the background as it was.
            if (Valor.ToString().Trim() != string.Empty)
            {
                if (!Valor.ToString().Contains("@") || !Valor.ToString().Contains("."))
                {
                    // The alert is awaited, so the background changes only after it is dismissed.
                    await Application.Current.MainPage.DisplayAlert(this.txt.Rotulo, "O e-mail digitado é inválido!", "Vou verificar");
                    this.BackgroundColor = Color.FromHex("#f6d5d5");
                }
                else this.BackgroundColor = Color.Transparent;
            }

        }

        public string Label { get { return txt.Rotulo; }
            set {
                txt.Rotulo = value;
            }
        }

		public override object Valor 
		{
			get {  

				if (txt.Text == null || txt.Text.Trim().Length == 0)
					return DBNull.Value;

				return txt.Text.Trim();
			}

			set { 
				txt.Text = (value is DBNull) ? "" : value.ToString();
			}
		}
	}
}

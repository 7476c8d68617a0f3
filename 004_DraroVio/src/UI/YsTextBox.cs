using System;
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsTextBox : Entry
    {

        public YsTextBoxType Type
        {
            get;
            set;
        }
        public YsTextBox()
        {
            // A fixed height of 35 applies on iOS only; other platforms keep the Entry default.
            if(Device.RuntimePlatform == "iOS")
            {
                this.HeightRequest = 35;
            }
        }

        /// <summary>
        /// Construtor da caixa de texto
        /// </summary>
        /// <param name="type">Tipo de teclado</param>
        public YsTextBox(YsTextBoxType type):this()
        {
            this.Type = type;

            if (this.Type == YsTextBoxType.Email)
                this.Keyboard = Keyboard.Email;
            else
                this.Keyboard = Keyboard.Text;
        }

        /// <summary>
        /// Texto do campo, está "Trimando" o valor da propriedade.
        /// </summary>
        /// <value>The text.</value>
        public new string Text
        {
            // This hides Entry.Text rather than overriding it. Bindings through TextProperty and
            // references typed as Entry get the untrimmed value.
            get
            {
                if (base.Text == null)
                    return null;
                return base.Text.Trim();
            }
            set
            {
                base.Text = value;
            }
        }
    }
}

/*
 * Picker with a fixed height of 35 on iOS and a read-only flag mapped onto IsEnabled.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class YsComboBox : Picker
    {
        /// <summary>
        /// Stored only. Nothing in this class reads it.
        /// </summary>
        public TextAlignment HorizontalTextAligment { get; set; }

        public YsComboBox()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                this.HeightRequest = 35;
            }
        }

        /// <summary>
        /// The opposite of IsEnabled: true locks the field.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return !this.IsEnabled;
            }
            set
            {
                this.IsEnabled = !value;
            }
        }
    }
}

/*
 * Date picker shown and read as "dd/MM/yyyy", with white text on Android and a read-only flag
 * mapped onto IsEnabled.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class YsDateBox : DatePicker
    {
        /// <summary>
        /// Hides the base member and always formats the date part as dd/MM/yyyy, whatever Format is
        /// set to, including in subclasses.
        /// </summary>
        public new string Text
        {
            get
            {
                return this.Date.ToString("dd/MM/yyyy");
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

        public YsDateBox()
        {
            if (Device.RuntimePlatform == "Android")
            {
                TextColor = Color.White;
            }

            Format = "dd/MM/yyyy";
        }
    }
}

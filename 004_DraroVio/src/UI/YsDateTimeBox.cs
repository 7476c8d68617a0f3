/*
 * Date box whose display Format also shows hours and minutes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class YsDateTimeBox : YsDateBox
    {
        public YsDateTimeBox()
        {
            Format = "dd/MM/yyyy HH:mm";
        }
    }
}

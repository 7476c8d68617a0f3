/*
 * Form field built on YsCampoMultiV2 that always passes 2 to the base constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI.Form;

namespace IxlaVo.Classes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CampoMultiParcelas : YsCampoMultiV2
    {
        public CampoMultiParcelas(int ID) : base(2)
        {
        }
    }
}

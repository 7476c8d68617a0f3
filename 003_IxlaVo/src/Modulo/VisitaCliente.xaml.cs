/*
 * Grid page over the VisitaCliente table mapping. It only loads its XAML and adds no behaviour of
 * its own.
 */
using Acr.UserDialogs;
using IxlaVo.RegrasNegocio;
using IxlaVo.YSPages;
using Xamarin.Essentials;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.UI;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitaCliente : SVGridPage
    {
        public VisitaCliente() : base(TableMapping.VisitaCliente)
        {
            InitializeComponent();
        }
    }
}

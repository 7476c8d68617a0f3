/*
 * Grid page over the Vendedores table mapping that only displays rows. The constructor hides both
 * new buttons and the delete button, turns off the new-button flag and item selection, and a
 * column tap runs no code.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using IxlaVo.YSPages;
using IxlaVo.RegrasNegocio;

using DraroVio.Dados;
using DraroVio.UI;
using DraroVio.AccessControl;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Vendedores : SVGridPage
    {
        public int IdRegistro { get; set; }

        public Vendedores() : base(TableMapping.Vendedores)
        {
            InitializeComponent();
            BtnNovo2.IsVisible = false;
            BtnNovo.IsVisible = false;
            BtnExcluir.IsVisible = false;

            MostrarBotaoNovo = false;
            SelecionarItens = false;
        }

        /// <summary>
        /// The empty override means tapping a row's column does nothing on this page.
        /// </summary>
        public override async Task ColunaTapped(YsDataRow linha)
        {
        }
    }
}

/*
 * Lists the products a customer has bought, in the grid registered as 76, with "new", "delete" and
 * selection turned off. ManipularConsulta binds the customer. For users of type PREPOSTO, it also
 * limits the rows to orders owned by the logged-in user.
 */
using IxlaVo.Classes;
using IxlaVo.YSPages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProdutoCliente : SVGridPage
    {
        public int IdCliente { get; set; }
        public ProdutoCliente(int id) : base(76)
        {
            InitializeComponent();
            
            IdCliente = id;
            MostrarBotaoNovo = false;
            BtnExcluir.IsVisible = false;
            MensagemNenhumRegistroTitulo = "O cliente selecionado não comprou nenhum produto.";
            MensagemNenhumRegistroSubTitulo = "";
            SelecionarItens = false;
        }

        public override void ManipularConsulta(Data dados)
        {
            // Non-PREPOSTO users get the "{1}" placeholder replaced with an empty string.
            // @ys_cola_id is still bound either way.
            dados.Sql = dados.Sql.Replace("{1}", MovelReg.tipoUsuario == "PREPOSTO" ? "AND pedido.ys_cola_id=@ys_cola_id" : string.Empty);
            dados.AddParameter("@pedi_cont_id", IdCliente);
            dados.AddParameter("@ys_cola_id", UserSession.UserID);
        }
        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
        }
    }
}

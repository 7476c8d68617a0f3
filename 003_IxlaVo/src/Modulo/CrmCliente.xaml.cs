/*
 * Shows one client's CRM timeline notes in a grid without the new or delete buttons; the client ID
 * comes from the constructor. ManipularConsulta selects timeline rows not marked deleted, newest
 * time_id first, and wraps them to add constant selecionado and modo_exibicao columns. Tapping a
 * row opens a detail popup, or, for users holding permission 94/5, offers a choice between that
 * popup and deleting the note.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using OblaTra.Common;
using DraroVio.AccessControl;
using DraroVio.UI;
using DraroVio;
using DraroVio.UI.Form;
using DraroVio.Dados.SQLite;
using DraroVio.Dados;
using IxlaVo.YSPages;

using Rg.Plugins.Popup.Extensions;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrmCliente : SVGridPage
    {
        public int IdRegistro { get; set; }

        public CrmCliente(int id) : base(23)
        {
            IdRegistro = id;
            InitializeComponent();

            MostrarBotaoNovo = false;
            BtnExcluir.IsVisible = false;

            MensagemNenhumRegistroTitulo = "O cliente selecionado não possui anotações de CRM.";
            MensagemNenhumRegistroSubTitulo = "";
            SelecionarItens = false;
        }

        public override void ManipularConsulta(Data dados)
        {
            // The full text is kept as time_mensagem_long for the detail popup, while
            // time_mensagem is cut for the list. A 50-character message becomes its first 40
            // characters plus ..., 43 in all.
            string sql = $@"SELECT time_id , time_clie_id,time_mensagem as time_mensagem_long, 
                             (CASE WHEN length(time_mensagem) > 40 THEN substr(time_mensagem,1,40)||'...' ELSE time_mensagem END) AS time_mensagem, 
                             time_pedi_id ,time_assunto , time_origem, ys_datahora as datahora FROM timeline WHERE time_clie_id =  @cont_id and excluido != 1 ORDER BY time_id DESC ";

            // Every row gets selecionado 'false' and the current ModoExibicao as an integer,
            // placed before the inner query's columns.
            var query = "SELECT 'false' " +
                        $"AS selecionado, '{(int)ModoExibicao}' AS modo_exibicao, * FROM ({sql})";


            dados.Sql = query;
            // IdRegistro is bound as @cont_id, which filters on time_clie_id rather than a contact
            // column.
            dados.AddParameter("@cont_id", IdRegistro);
        }

        public override async Task MostrarFormPage(YsDataRow linha = null)
        {

        }

        public override async Task ColunaTapped(YsDataRow linha)
        {
            if (await User.CheckPermission(94, 5))
            {
                string action = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Detalhar CRM", "Excluir CRM");

                switch (action)
                {
                    case "Detalhar CRM":
                        {
                            string mensagem = linha["time_mensagem_long"].ToString();
                            string assunto = linha["time_assunto"].ToString();
                            string idpedido = linha["time_pedi_id"].ToString();
                            await Navigation.PushPopupAsync(new CRMdetalhePopup(mensagem, assunto, idpedido));
                            break;
                        }
                    case "Excluir CRM":
                        {
                            // The alert and the reload through Popular(true) happen only when
                            // ExcluirRegistro reports success; otherwise nothing more is shown.
                            if (await ExcluirRegistro(Convert.ToInt32(linha["time_id"])))
                            {
                                await DisplayAlert("Deletado", "CRM deletado com sucesso", "ok");
                                await Popular(true);
                            }

                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            else
            {
                // Without that permission the tap goes straight to the same detail popup, with no
                // delete option.
                var idpedido = linha["time_pedi_id"].ToString();
                var mensagem = linha["time_mensagem_long"].ToString();
                var assunto = linha["time_assunto"].ToString();
                await Navigation.PushPopupAsync(new CRMdetalhePopup(mensagem, assunto, idpedido));

            }
        }
    }
}

/*
 * Shows, as a card list, the non-deleted contact rows from colaborador that belong to the account
 * id passed to the constructor, each joined to its account's trade name. ManipularConsulta builds
 * the parameterised query for the grid. MostrarFormPage handles both a tapped row and a request
 * for a new record. For a tapped row it works out edit and delete rights, offers only the allowed
 * actions, then opens the edit form or confirms and deletes; with no row it opens an insert form.
 */
using IxlaVo.YSPages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Form;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContatoCliente : SVGridPage
    {
        public int IdRegistro { get; set; }

        public ContatoCliente(int id) : base(ModoExibicaoGrid.CardList)
        {
            IdRegistro = id;
            InitializeComponent();
            SelecionarItens = false;
        }

        public override void ManipularConsulta(Data dados)
        {


            string consulta = @" SELECT cola_id,cola_nome,cola_email2,cont_nome_fantasia FROM colaborador LEFT JOIN conta ON(cont_id= cola_cont_id) WHERE cola_tipo = 'CONTATO' AND colaborador.excluido = 0 and cola_cont_id=@contato_cont_id ";
            // Wraps the contact query so every row also carries a constant 'false' selecionado
            // column and the current display mode as an integer string, alongside all contact
            // columns.
            string sql = $@"SELECT 'false' AS selecionado, '{(int) ModoExibicao}' AS modo_exibicao, * FROM ({consulta})";

            dados.Sql = sql;
            dados.AddParameter("@contato_cont_id", IdRegistro);
        }

        public async override Task MostrarFormPage(YsDataRow linha = null)
        {
            if (linha != null)
            {
                bool podeExcluir = true;
                bool podeEditar = true;


                // Item1 says whether delete is granted at all; when Item2 is also true, the right
                // holds only for the user who created the record.
                var acessoExcluir = await User.CheckPermissionRestrict(ModuleId, (int)ModuleButtonId.Delete);

                if (!acessoExcluir.Item1)
                {
                    podeExcluir = false;
                }

                if (acessoExcluir.Item2 && acessoExcluir.Item1)
                {
                    using (var dados = new Data())
                    {
                        dados.Sql = @"select ys_cola_id from colaborador where cola_id=@cola_id";
                        dados.AddParameter("@cola_id", linha["cola_id"]);
                        // Reads the creator id stored in ys_cola_id; a mismatch with the session
                        // user turns the right off.
                        int idCriador = await dados.GetInteger();

                        if (UserSession.UserID != idCriador)
                        {
                            podeExcluir = false;
                        }
                    }
                }


                // Same creator check as for delete, repeated with its own query for the edit
                // right.
                var acessoEditar = await User.CheckPermissionRestrict(ModuleId, (int)ModuleButtonId.Edit);

                if (!acessoEditar.Item1)
                {
                    podeEditar = false;
                }

                if (acessoEditar.Item2 && acessoEditar.Item1)
                {
                    using (var dados = new Data())
                    {
                        dados.Sql = @"select ys_cola_id from colaborador where cola_id=@cola_id";
                        dados.AddParameter("@cola_id", linha["cola_id"]);
                        int idCriador = await dados.GetInteger();

                        if (UserSession.UserID != idCriador)
                        {
                            podeEditar = false;
                        }
                    }
                }

                string action = string.Empty;

                // exibe as duas opções
                if (podeEditar & podeExcluir)
                {
                    var actionAux = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Editar Contato", "Excluir Contato");
                    action = actionAux;
                }
                // exibe apenas a opção editar
                else if(podeEditar && !podeExcluir)
                {
                    var actionAux = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Editar Contato");
                    action = actionAux;
                }
                // exibe apenas a opção excluir
                else if (podeExcluir && !podeEditar)
                {
                    var actionAux = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Excluir Contato");
                    action = actionAux;
                }
                else
                {
                    // No action sheet is shown here, so action stays empty and the switch below
                    // falls through to default.
                    await DisplayAlert("Você não tem permissão para realizar nenhuma ação :(", "OK");
                }


                // Cancelling or dismissing the sheet gives a value matching neither case, so
                // nothing happens.
                switch (action)
                {
                    case "Editar Contato":
                        // The form is built with 0 and pointed at the tapped record through
                        // RegistroId; Popular loads that record before the page is pushed.
                        ContatoForm ContatoForm = new ContatoForm(0)
                        {
                            RegistroId = Convert.ToInt32(linha["cola_id"]),
                            Operacao = FormOperacao.Editar,
                            GridPage = this
                        };

                        await ContatoForm.Popular();
                        await Navigation.PushAsync(ContatoForm);
                        break;

                    case "Excluir Contato":
                        if (await DisplayAlert("Contato", "Tem certeza que deseja excluir o Contato?", "Sim", "Não"))
                        {
                            // Runs only after the user confirms with "Sim".
                            await ExcluirRegistro(Convert.ToInt32(linha["cola_id"]));
                        }
                        break;
                    default:
                        break;
                }

                return;
            }

            // Reached only when no row was passed: opens a blank insert form tied to this grid
            // page.
            ContatoForm cont = new ContatoForm(IdRegistro)
            {
                Operacao = FormOperacao.Inserir,
                GridPage = this
            };

            await Navigation.PushAsync(cont);
        }

    }
}

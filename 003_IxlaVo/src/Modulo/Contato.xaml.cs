/*
 * Lists contacts (colaborador rows keyed by cola_id) in a grid. When a row is tapped, it works out
 * which actions the current user may take before offering them. MostrarFormPage checks permission
 * 5 for deleting and permission 4 for editing. A restricted grant holds only when the row's
 * ys_cola_id equals the logged-in user's ID. Editing opens a populated ContatoForm, deleting asks
 * for confirmation first, and a null row opens an empty ContatoForm for insertion.
 */
using IxlaVo.Controles;
using IxlaVo.YSPages;
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using OblaTra.Common;
using DraroVio.AccessControl;
using DraroVio.UI;
using DraroVio;
using DraroVio.UI.Form;
using DraroVio.Dados.SQLite;
using Dados = DraroVio.Dados;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contato : SVGridPage
    {
        public Contato() : base(84)
        {
            InitializeComponent();
            // Rows are not selectable, and CampoDescricao set to cola_nome supplies the name shown
            // in the delete confirmation text.
            SelecionarItens = false;
            CampoDescricao = "cola_nome";
        }

        /// <summary>
        /// A non-null row means an existing contact was tapped and null means a new one is being
        /// created. Both flags start true and are only ever cleared by the checks below.
        /// </summary>
        public async override Task MostrarFormPage(Dados.YsDataRow linha = null)
        {
            if (linha != null)
            {
                bool podeExcluir = true;
                bool podeEditar = true;

                var permissao = await User.CheckPermissionRestrict(ModuleId, 5);

                if (!permissao.HasPermission)
                {
                    podeExcluir = false;
                }

                // With a restricted grant the right holds only for the contact's owner: the row's
                // ys_cola_id is looked up and compared with the session user ID.
                if (permissao.HasPermission && permissao.HasRestrict)
                {
                    using (Dados.SQLite.Data dados = new Dados.SQLite.Data())
                    {
                        dados.Sql = "select ys_cola_id from colaborador where cola_id=@cola_id";
                        dados.AddParameter("@cola_id", linha["cola_id"]);
                        if (UserSession.UserID != await dados.GetInteger())
                        {
                            podeExcluir = false;
                        }
                    }
                }

                // Same check for editing, using permission 4. The result overwrites permissao, so
                // the delete flag has to be settled first.
                permissao = await User.CheckPermissionRestrict(ModuleId, 4);

                if (!permissao.HasPermission)
                {
                    podeEditar = false;
                }

                if (permissao.HasPermission && permissao.HasRestrict)
                {
                    using (Dados.SQLite.Data dados = new Dados.SQLite.Data())
                    {
                        dados.Sql = "select ys_cola_id from colaborador where cola_id=@cola_id";
                        dados.AddParameter("@cola_id", linha["cola_id"]);
                        if (UserSession.UserID != await dados.GetInteger())
                        {
                            podeEditar = false;
                        }
                    }
                }

                string[] menu = { "Editar", "Excluir" };
                string action = String.Empty;
                // Only permitted actions appear in the sheet. If neither is allowed, action stays
                // empty after the alert, so the switch falls to default and returns without
                // acting; Cancelar also lands there.
                if (podeEditar && podeExcluir)
                {
                    action = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, menu);
                }
                else if (podeEditar && !podeExcluir)
                {
                    action = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, menu[0]);
                }
                else if (!podeEditar && podeExcluir)
                {
                    action = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, menu[1]);
                }
                else
                {
                    await DisplayAlert("Você não tem permissão para realizar nenhuma ação :(", "OK");
                }

                switch (action)
                {
                    case "Editar":
                        {
                            // Edit mode takes the row's cola_id, and Popular is awaited so the
                            // fields are loaded before the page is pushed.
                            ContatoForm ContatoForm = new ContatoForm()
                            {
                                RegistroId = Convert.ToInt32(linha["cola_id"]),
                                Operacao = FormOperacao.Editar,
                                GridPage = this
                            };
                            await ContatoForm.Popular();
                            await Navigation.PushAsync(ContatoForm);
                            break;
                        }

                    case "Excluir":
                        {
                            var confirm = await DisplayAlert("Contato", $"Tem certeza que deseja excluir o contato {linha[CampoDescricao]}?", "Sim", "Não");
                            if (confirm)
                            {
                                await ExcluirRegistro(Convert.ToInt32(linha["cola_id"]));
                            }
                            break;
                        }
                    default:
                        {
                            return;
                        }
                }
            }
            else
            {
                // Insert mode starts with no client preselected because idConta is 0.
                ContatoForm ContatoForm = new ContatoForm(0)
                {
                    Operacao = FormOperacao.Inserir,
                    GridPage = this
                };

                await Navigation.PushAsync(ContatoForm);

            }
        }
    }
}

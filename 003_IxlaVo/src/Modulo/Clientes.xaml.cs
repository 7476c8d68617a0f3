/*
 * Clientes lists customer accounts in a grid and lets the user act on a tapped row. Tapping a row
 * asks for two permissions, 5 for delete and 4 for edit, and then offers only the allowed actions
 * in an action sheet. Editing loads a ClienteForm before pushing it, and a null row opens a blank
 * insert form instead. ManipularConsulta rewrites the grid's SQL to narrow the rows when
 * Classes.Vendedor.SouVendedor returns true. After the first visit, each reappearance reloads the
 * grid.
 */
using System;
using IxlaVo.Modulo;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados.SQLite;
using DraroVio.UI.Form;
using DraroVio.AccessControl;



namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Clientes : YSPages.SVGridPage
    {
        public ClienteRodape Rodape { get; } = new ClienteRodape();
        /// <summary>
        /// Stays true until the page first disappears. After that, OnAppearing repopulates the
        /// grid, so returning from a pushed form shows its changes.
        /// </summary>
        public bool IsFirstOpen { get; set; } = true;

        string painel;

        public Clientes() : base(77)
        {
            InitializeComponent();

            // The delete confirmation reads this column from the row, so the dialog shows the
            // account's cont_nome_fantasia.
            CampoDescricao = "cont_nome_fantasia";
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!IsFirstOpen)
            {
                Populado = false;
                await Popular(false);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsFirstOpen = false;
        }

        System.Data.DataTable dataTable;

        public override async Task MostrarFormPage(DraroVio.Dados.YsDataRow linha = null)
        {
            if (linha == null)
            {
                ClienteForm form = new ClienteForm
                {
                    Operacao = FormOperacao.Inserir,
                    Title = "Novo Cliente",
                    GridPage = this,
                };

                await Navigation.PushAsync(form);
            }
            else
            {
                var podeEditar = true;
                var podeExcluir = true;

                // The check returns a pair. Without permission, delete is hidden. With permission
                // but visualizar true, delete is kept only when the account's ys_cola_id equals
                // the session user. For example, session user 12 on an account with ys_cola_id 30
                // loses delete.
                var (permissao, visualizar) = await User.CheckPermissionRestrict(ModuleId, 5);
                if (!permissao)
                {
                    podeExcluir = false;
                }

                // The account owner is read from the conta table for this row's cont_id rather
                // than taken from the grid row.
                if (permissao && visualizar)
                {
                    using (DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
                    {
                        dados.Sql = "select ys_cola_id from conta where cont_id=@cont_id";
                        dados.AddParameter("@cont_id", linha["cont_id"]);
                        int ys_cola_id_conta = await dados.GetInteger();
                        if (DraroVio.AccessControl.UserSession.UserID != ys_cola_id_conta)
                        {
                            podeExcluir = false;
                        }
                    }

                }                

                (permissao, visualizar) = await User.CheckPermissionRestrict(ModuleId, 4);
                // The same rule is applied for editing with check 4, and the owner is queried
                // again in its own Data scope.
                if (!permissao)
                {
                    podeEditar = false;
                }

                if (permissao && visualizar)
                {
                    using (DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
                    {
                        dados.Sql = "select ys_cola_id from conta where cont_id=@cont_id";
                        dados.AddParameter("@cont_id", linha["cont_id"]);
                        int ys_cola_id_conta = await dados.GetInteger();
                        if (DraroVio.AccessControl.UserSession.UserID != ys_cola_id_conta)
                        {
                            podeEditar = false;
                        }
                    }

                }

                // If neither action is allowed, no sheet is shown and answ stays empty. Empty
                // matches neither branch below, so the tap does nothing.
                string answ = "";
                if (podeEditar && podeExcluir)
                {
                    answ = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Editar", "Excluir");
                }
                else if (podeEditar && !podeExcluir)
                {
                    answ = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Editar");
                }
                else if (!podeEditar && podeExcluir)
                {
                    answ = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Excluir");
                }

                // The null check guards the value returned by DisplayActionSheet before Equals is
                // called on it. Choosing Cancelar falls through both branches.
                if (answ != null)
                {
                    if (answ.Equals("Editar"))
                    {
                        ClienteForm ClienteForm = new ClienteForm
                        {
                            RegistroId = Convert.ToInt32(linha["cont_id"]),
                            Operacao = FormOperacao.Editar,
                            GridPage = this,
                        };

                        // The record is loaded into the form before navigation, so the page opens
                        // already filled.
                        await ClienteForm.Popular();

                        await Navigation.PushAsync(ClienteForm);
                    }
                    else if (answ.Equals("Excluir"))
                    {
                        var acao = string.Format("Tem certeza que deseja excluir o cliente {0}?", linha[CampoDescricao]);

                        if (await DisplayAlert("Cliente", acao, "Sim", "Não"))
                        {
                            // Deletion runs only after the user confirms with Sim.
                            await ExcluirRegistro(Convert.ToInt32(linha["cont_id"]));
                        }


                    }
                }
            }
        }

        public override void ManipularConsulta(Data dados)
        {
            // The override is synchronous, so each async Vendedor check is run on the thread pool
            // and waited on, which blocks the caller. The assigned-clients filter takes
            // precedence, and the region filter is tried only when it is off.
            if (Task.Run(() => Classes.Vendedor.SouVendedor()).GetAwaiter().GetResult())
            {
                if (Task.Run(() => Classes.Vendedor.VejoApenasClientesAtribuidos()).GetAwaiter().GetResult())
                {
                    // This depends on the SQL containing exactly this cliente join text and a {0}
                    // placeholder. The join is appended after that text, and the extra AND
                    // condition is inserted before {0}, so {0} remains for later formatting.
                    dados.Sql = dados.Sql.Replace("LEFT JOIN public.cliente ON (clie_id = @clie_id)", "LEFT JOIN public.cliente ON (clie_id = @clie_id) LEFT JOIN cliente_x_preposto ON (cxpr_cont_id=conta.cont_id)")
                        .Replace("{0}", "AND cliente_x_preposto.cxpr_cola_id=@cola_id {0}");

                    dados.AddParameter("@cola_id", DraroVio.AccessControl.UserSession.UserID);
                } else if (Task.Run(() => Classes.Vendedor.VejoApenasClientesDaRegiao()).GetAwaiter().GetResult())
                {
                    dados.Sql = dados.Sql.Replace("LEFT JOIN public.cliente ON (clie_id = @clie_id)", "LEFT JOIN public.cliente ON (clie_id = @clie_id) LEFT JOIN preposto_x_zona ON(pxzo_zona_id = zona_id)")
                        .Replace("{0}", "AND preposto_x_zona.pxzo_cola_id = @cola_id {0}");

                    dados.AddParameter("@cola_id", DraroVio.AccessControl.UserSession.UserID);
                }
            }
			// Added in every case because the cliente join always references @clie_id. @cola_id is
			// added only when a filter was applied.
			dados.AddParameter("@clie_id", DraroVio.AccessControl.UserSession.CustomerID);
        }
	}
}

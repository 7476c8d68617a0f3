/*
 * Lets the user choose which order-item fields are shown, one checkbox per field, and stores each
 * choice in the local SQLite table pedido_layout. PopularPage loads the layout through
 * Config.Init, and then Popular asks Config.MostrarOpcao about each option id to tick the matching
 * checkbox. Salvar takes the current id from the page object and seeds a full set of rows from
 * pedido_opcoes when that id has none. It then refuses the save when VerificarQtd is over 30, and
 * otherwise writes every checkbox through Salva as "checked" or "unchecked". An id of 0 stands for
 * rows whose pela_forn_id is NULL, and each checkbox is tied to one fixed option id in Popular,
 * Salvar and VerificarQtd.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo.Visualizacoes.Paginas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Page3 : ContentPage
    {
        /// <summary>
        /// Layout source that Popular reads from; PopularPage awaits its Init before any
        /// MostrarOpcao call is made.
        /// </summary>
        PedidoLayout Config;
        /// <summary>
        /// Value written to pela_forn_id, where 0 selects the rows with a NULL pela_forn_id. The
        /// constructor sets it, but Salvar replaces it with page.GetContId() before saving.
        /// </summary>
        int ContId = 0;
        /// <summary>
        /// Must be assigned from outside before Salvar runs, because Salvar calls GetContId on it
        /// with no null check.
        /// </summary>
        public ConfigurarVisualizacao page;
		/// <summary>
		/// Set to true every time the page appears.
		/// </summary>
		public bool flag { get; set; }
        public Page3(PedidoLayout Config, int ContId)
        {
            InitializeComponent();
            Title = "Itens do Pedido";
            this.ContId = ContId;
            this.Config = Config;
            NavigationPage.SetBackButtonTitle(this, string.Empty);

        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            flag = true;
        }

        public async void PopularPage()
        {
            // The loading dialog is disposed, and so closed, when this using block ends.
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                await Config.Init();
                // Popular is async void and is not awaited here, so this block can end, closing
                // the dialog, while Popular is still waiting on its lookups.
                Popular();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }
        /// <summary>
        /// Sets the checkboxes one after another, each waiting for its own lookup before the next
        /// starts. For example, swFoto ends up ticked only when MostrarOpcao(94) returns exactly
        /// "checked".
        /// </summary>
        public async void Popular()
        {
            swPeitCategoria.Selecionado = await CheckShow(130);
            swFoto.Selecionado = await CheckShow(94);
            swPeitLocaEstoque.Selecionado = await CheckShow(123);
            swPeitCodigo.Selecionado = await CheckShow(15);
            swPeitCodigoBar.Selecionado = await CheckShow(57);
            swPeitCodigoOriginal.Selecionado = await CheckShow(100);
            swPeitCorItem.Selecionado = await CheckShow(17);
            swPeitDesconto.Selecionado = await CheckShow(92);
            swPeitDescontoUnit.Selecionado = await CheckShow(113);
            swPeitEmbalagem.Selecionado = await CheckShow(122);
            swPeitIndu.Selecionado = await CheckShow(90);
            swPeitIpi.Selecionado = await CheckShow(52);
            swPeitIpiRs.Selecionado = await CheckShow(53);
            swPeitSt.Selecionado = await CheckShow(54);
            swPeitStRs.Selecionado = await CheckShow(55);
            swPeitMarca.Selecionado = await CheckShow(99);
            swPeitMedida.Selecionado = await CheckShow(106);
            swPeitModelo.Selecionado = await CheckShow(108);
            swPeitNCM.Selecionado = await CheckShow(107);
            swTabPreco.Selecionado = await CheckShow(126);
            swUniEmb.Selecionado = await CheckShow(71);
            swUni.Selecionado = await CheckShow(121);
            swPrecoEmb.Selecionado = await CheckShow(124);
            swPeitObs.Selecionado = await CheckShow(111);
            swPeitPeso.Selecionado = await CheckShow(56);
            swPeitPrecoUS.Selecionado = await CheckShow(78);
            swPeitNome.Selecionado = await CheckShow(16);
            swPeitQtde.Selecionado = await CheckShow(47);
            swPeitPrecoTabela.Selecionado = await CheckShow(50);
            swPeitPrecoTotalItemImposto.Selecionado = await CheckShow(75);
            swPeitPrecoTotalItem.Selecionado = await CheckShow(51);
            swPeitPrecoUnit.Selecionado = await CheckShow(48);
            swPeitPrecoUnitImposto.Selecionado = await CheckShow(49);
            swPeitUSPrecoUnitImposto.Selecionado = await CheckShow(81);
            swPeitUSPrecoUnit.Selecionado = await CheckShow(80);
        }
        /// <summary>
        /// string.Equals is ordinal and case-sensitive, so "Checked" or "CHECKED" gives false; a
        /// null result from MostrarOpcao would throw here.
        /// </summary>
        private async Task<bool> CheckShow(int id) => (await Config.MostrarOpcao(id)).Equals("checked");
        /// <summary>
        /// Any value other than true, whether false or an unset state, is stored as "unchecked".
        /// </summary>
        private string ShowCheck(DraroVio.UI.SyncFusion.YsCheckBox valor) => valor.Selecionado == true ? "checked" : "unchecked";

        /// <summary>
        /// Upserts one row keyed by option id and contId: it counts the matching rows, inserts when
        /// there are none and updates otherwise, then returns the result of ExecuteQuery.
        /// </summary>
        private async Task<bool> Salva(int id, string valor, int contId)
        {
            using (DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
            {
                // A contId of 0 takes the NULL branch, because in SQL a comparison with NULL never
                // matches and rows without pela_forn_id can only be found with IS NULL.
                if (contId != 0)
                {
                    dados.Sql = "SELECT count(*) FROM pedido_layout WHERE pela_peop_id=@pela_peop_id AND pela_forn_id=@cont_id";
                    dados.AddParameter("@cont_id", contId);
                    dados.AddParameter("@pela_peop_id", id);
                    if (await dados.GetInteger() == 0)
                    {
                        // The parameters are added again after Sql is replaced, so each statement
                        // carries every name it uses.
                        dados.Sql = "INSERT INTO pedido_layout (pela_peop_id,pela_valor,pela_forn_id) VALUES (@pela_peop_id,@pela_valor,@cont_id)";
                        dados.AddParameter("@cont_id", contId);
                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);
                        return await dados.ExecuteQuery();
                    }
                    else
                    {
                        dados.Sql = "UPDATE pedido_layout SET pela_valor=@pela_valor WHERE pela_peop_id=@pela_peop_id AND pela_forn_id=@cont_id";
                        dados.AddParameter("@cont_id", contId);
                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);
                        return await dados.ExecuteQuery();
                    }
                }
                else
                {
                    // Same count, insert or update sequence as above, but for the rows whose
                    // pela_forn_id is NULL, so no id parameter is bound.
                    dados.Sql = "SELECT count(*) FROM pedido_layout WHERE pela_peop_id=@pela_peop_id AND pela_forn_id IS NULL";
                    dados.AddParameter("@pela_peop_id", id);
                    if (await dados.GetInteger() == 0)
                    {
                        dados.Sql = "INSERT INTO pedido_layout (pela_peop_id,pela_valor,pela_forn_id) VALUES (@pela_peop_id,@pela_valor,NULL)";
                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);
                        return await dados.ExecuteQuery();
                    }
                    else
                    {
                        dados.Sql = "UPDATE pedido_layout SET pela_valor=@pela_valor WHERE pela_peop_id=@pela_peop_id AND pela_forn_id IS NULL";
                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);
                        return await dados.ExecuteQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Order of work: refresh ContId, seed rows if the id has none, check the limit, then save
        /// every checkbox in turn.
        /// </summary>
        public async Task Salvar()
        {
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
				await Task.Delay(30);
                // The id comes from the page object at save time, not from the value passed to the
                // constructor.
                ContId = page.GetContId();
                if (ContId != 0)
                {
                    using (DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
                    {
                        // Any existing row for this id, whatever its option, counts as already set
                        // up and skips seeding.
                        dados.Sql = $"SELECT * FROM pedido_layout WHERE pela_forn_id=@pela_forn_id";
                        dados.AddParameter("@pela_forn_id", ContId);
                        if ((await dados.GetDataTable()).Rows.Count == 0)
                        {
                            // Copies one row for each pedido_opcoes entry with excluido=0, using
                            // its peop_default as the value and 2 as ys_cola_id. The Salva calls
                            // below then find these rows and take their UPDATE path.
                            dados.Sql = $@"INSERT INTO pedido_layout(ys_cola_id, pela_forn_id, pela_peop_id, pela_valor)
                                            SELECT 2, @pela_forn_id as forn_id, peop_id, peop_default FROM public.pedido_opcoes WHERE excluido=0";
                            dados.AddParameter("@pela_forn_id", ContId);
                            await dados.ExecuteQuery();
                        }
                    }
                }
                int contId = ContId;
                // This check runs after seeding, so a refused save still leaves any seeded rows in
                // place.
                if (VerificarQtd() > 30)
                {
                    // Returning inside the using block still disposes the loading dialog.
                    await DisplayAlert("Erro", "Escolha menos de 31 itens", "OK");
                    return;
                }
                // Each write is awaited before the next. Their boolean results are ignored, so a
                // failed write does not stop the rest.
                await Salva(94, ShowCheck(swFoto), contId);
                await Salva(130, ShowCheck(swPeitCategoria), contId);
                await Salva(123, ShowCheck(swPeitLocaEstoque), contId);
                await Salva(15, ShowCheck(swPeitCodigo), contId);
                await Salva(106, ShowCheck(swPeitMedida), contId);
                await Salva(57, ShowCheck(swPeitCodigoBar), contId);
                await Salva(100, ShowCheck(swPeitCodigoOriginal), contId);
                await Salva(17, ShowCheck(swPeitCorItem), contId);
                await Salva(92, ShowCheck(swPeitDesconto), contId);
                await Salva(113, ShowCheck(swPeitDescontoUnit), contId);
                await Salva(122, ShowCheck(swPeitEmbalagem), contId);
                await Salva(90, ShowCheck(swPeitIndu), contId);
                await Salva(52, ShowCheck(swPeitIpi), contId);
                await Salva(53, ShowCheck(swPeitIpiRs), contId);
                await Salva(55, ShowCheck(swPeitStRs), contId);
                await Salva(54, ShowCheck(swPeitSt), contId);
                await Salva(99, ShowCheck(swPeitMarca), contId);
                await Salva(106, ShowCheck(swPeitMedida), contId);
                await Salva(108, ShowCheck(swPeitModelo), contId);
                await Salva(107, ShowCheck(swPeitNCM), contId);
                await Salva(124, ShowCheck(swPrecoEmb), contId);
                await Salva(111, ShowCheck(swPeitObs), contId);
                await Salva(56, ShowCheck(swPeitPeso), contId);
                await Salva(78, ShowCheck(swPeitPrecoUS), contId);
                await Salva(16, ShowCheck(swPeitNome), contId);
                await Salva(47, ShowCheck(swPeitQtde), contId);
                await Salva(50, ShowCheck(swPeitPrecoTabela), contId);
                await Salva(75, ShowCheck(swPeitPrecoTotalItemImposto), contId);
                await Salva(51, ShowCheck(swPeitPrecoTotalItem), contId);
                await Salva(48, ShowCheck(swPeitPrecoUnit), contId);
                await Salva(49, ShowCheck(swPeitPrecoUnitImposto), contId);
                await Salva(81, ShowCheck(swPeitUSPrecoUnitImposto), contId);
                await Salva(80, ShowCheck(swPeitUSPrecoUnit), contId);
                await Salva(71, ShowCheck(swUniEmb), contId);
                await Salva(121, ShowCheck(swUni), contId);
                await Salva(126, ShowCheck(swTabPreco), contId);
            }
        }

        /// <summary>
        /// Counts the ticked boxes among the thirty listed below: if 12 of them are ticked it
        /// returns 12. swFoto, swTabPreco, swUniEmb, swUni and swPrecoEmb are not counted.
        /// </summary>
        public int VerificarQtd()
        {
            var qtd = 0;
            // A box adds 1 only when Selecionado is exactly true; false or unset adds 0.
            qtd += swPeitCategoria.Selecionado == true ? 1 : 0;
            qtd += swPeitLocaEstoque.Selecionado == true ? 1 : 0;
            qtd += swPeitCodigo.Selecionado == true ? 1 : 0;
            qtd += swPeitCodigoBar.Selecionado == true ? 1 : 0;
            qtd += swPeitCodigoOriginal.Selecionado == true ? 1 : 0;
            qtd += swPeitCorItem.Selecionado == true ? 1 : 0;
            qtd += swPeitDesconto.Selecionado == true ? 1 : 0;
            qtd += swPeitDescontoUnit.Selecionado == true ? 1 : 0;
            qtd += swPeitEmbalagem.Selecionado == true ? 1 : 0;
            qtd += swPeitIndu.Selecionado == true ? 1 : 0;
            qtd += swPeitIpi.Selecionado == true ? 1 : 0;
            qtd += swPeitIpiRs.Selecionado == true ? 1 : 0;
            qtd += swPeitStRs.Selecionado == true ? 1 : 0;
            qtd += swPeitSt.Selecionado == true ? 1 : 0;
            qtd += swPeitMarca.Selecionado == true ? 1 : 0;
            qtd += swPeitMedida.Selecionado == true ? 1 : 0;
            qtd += swPeitModelo.Selecionado == true ? 1 : 0;
            qtd += swPeitNCM.Selecionado == true ? 1 : 0;
            qtd += swPeitObs.Selecionado == true ? 1 : 0;
            qtd += swPeitPeso.Selecionado == true ? 1 : 0;
            qtd += swPeitPrecoUS.Selecionado == true ? 1 : 0;
            qtd += swPeitNome.Selecionado == true ? 1 : 0;
            qtd += swPeitQtde.Selecionado == true ? 1 : 0;
            qtd += swPeitPrecoTabela.Selecionado == true ? 1 : 0;
            qtd += swPeitPrecoTotalItemImposto.Selecionado == true ? 1 : 0;
            qtd += swPeitPrecoTotalItem.Selecionado == true ? 1 : 0;
            qtd += swPeitPrecoUnit.Selecionado == true ? 1 : 0;
            qtd += swPeitPrecoUnitImposto.Selecionado == true ? 1 : 0;
            qtd += swPeitUSPrecoUnitImposto.Selecionado == true ? 1 : 0;
            qtd += swPeitUSPrecoUnit.Selecionado == true ? 1 : 0;
            return qtd;
        }
    }
}

/*
 * Lets the user choose which order fields are shown in an order layout, one checkbox per option
 * id, and saves those choices to the pedido_layout table. PopularPage awaits Config.Init(false)
 * under a loading dialog, then Popular sets each checkbox from MostrarOpcao. Salvar takes the
 * contact id from page, creates that contact's layout rows from pedido_opcoes if it has none, then
 * writes each checkbox back through Salva. Popular and Salvar pair each checkbox with the same
 * numeric option id, so adding a field means editing both methods.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using CarouselView.FormsPlugin.Abstractions;
using Com.OneSignal;
using Rg.Plugins.Popup.Extensions;
using DraroVio.Dados.SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo.Visualizacoes.Paginas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page2 : ContentPage
    {
        /// <summary>
        /// Source of the stored option values that Popular reads; PopularPage awaits its Init
        /// before calling Popular.
        /// </summary>
        PedidoLayout Config;
        public bool flag { set; get; }

        /// <summary>
        /// Contact id from the constructor; Salvar replaces it with page.GetContId() before saving,
        /// and 0 selects the layout rows that have no contact (pela_forn_id NULL).
        /// </summary>
        int ContId;

        /// <summary>
        /// Salvar calls page.GetContId() without a null check, so this must be assigned before
        /// Salvar runs.
        /// </summary>
        public ConfigurarVisualizacao page;

        public Page2(PedidoLayout Config, int ContId)
        {
            InitializeComponent();
            Title = "Informações do Pedido";
            this.Config = Config;
            this.ContId = ContId;
            // An empty back title leaves only the arrow on pages pushed from this one.
            NavigationPage.SetBackButtonTitle(this, String.Empty);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            flag = true;
        }

        /// <summary>
        /// The loading dialog closes once Popular is called, but Popular is async void, so its
        /// checkbox updates can finish after the dialog is gone.
        /// </summary>
        public async void PopularPage()
        {
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                await Config.Init(false);

                Popular();
            }
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// True only for the exact string "checked"; any other value, such as "unchecked", gives
        /// false.
        /// </summary>
        async Task<bool> CheckShow(int id)
        {
            return (await Config.MostrarOpcao(id)).Equals("checked");
        }

        /// <summary>
        /// Inverse of CheckShow: anything other than Selecionado == true is saved as "unchecked".
        /// </summary>
        string ShowCheck(DraroVio.UI.SyncFusion.YsCheckBox valor)
        {
            return valor.Selecionado == true ? "checked" : "unchecked";
        }

        /// <summary>
        /// Each lookup is awaited before the next starts, so the options load one at a time in this
        /// order.
        /// </summary>
        public async void Popular()
        {
            swCnpjIndu.Selecionado = await CheckShow(131);

            swCodRastreio.Selecionado = await CheckShow(30001);

            swPediCond.Selecionado = await CheckShow(35);

            swPediEmissao.Selecionado = await CheckShow(11);

            swPediFatura.Selecionado = await CheckShow(12);

            swPediValidade.Selecionado = await CheckShow(117);

            swPediEndCobr.Selecionado = await CheckShow(40);

            swPediEndEnt.Selecionado = await CheckShow(39);

            swPediFornecedor.Selecionado = await CheckShow(9);

            swPediDescarga.Selecionado = await CheckShow(120);

            swPediIEIndu.Selecionado = await CheckShow(116);

            swPediNFE.Selecionado = await CheckShow(89);

            swPediOrdemCompra.Selecionado = await CheckShow(36);

            swPediNumIndu.Selecionado = await CheckShow(37);

            swPediTalao.Selecionado = await CheckShow(38);

            swPediPrevisao.Selecionado = await CheckShow(34);

            swPediStatus.Selecionado = await CheckShow(70);

            swPediTabPrec.Selecionado = await CheckShow(93);

            swPediTipoFrete.Selecionado = await CheckShow(10);
        }

        public async Task Salvar()
        {
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                // Waits 30 ms before the database work starts.
                await Task.Delay(30);

                ContId = page.GetContId();

                // For a contact with no layout rows yet, copies every option with excluido=0 from
                // pedido_opcoes, using its default value, so Salva finds existing rows to update.
                if(ContId != 0)
                {
                    using (Data dados = new Data())
                    {
                        dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id=@pela_forn_id";
                        dados.AddParameter("@pela_forn_id", ContId);

                        if ((await dados.GetDataTable()).Rows.Count == 0)
                        {
                            dados.Sql = @"INSERT INTO pedido_layout(ys_cola_id, pela_forn_id, pela_peop_id, pela_valor)
                                            SELECT 2, @pela_forn_id as forn_id, peop_id, peop_default FROM public.pedido_opcoes WHERE excluido=0";
                            dados.AddParameter("@pela_forn_id", ContId);
                            await dados.ExecuteQuery();
                        }
                    }
                }

                // v stays the same for all nineteen saves below. For example, if page.GetContId()
                // returns 0, the copy step is skipped and every Salva writes the rows with NULL
                // pela_forn_id.
                int v = ContId;

                await Salva(131, ShowCheck(swCnpjIndu), v);

                await Salva(30001, ShowCheck(swCodRastreio), v);

                await Salva(35, ShowCheck(swPediCond), v);

                await Salva(11, ShowCheck(swPediEmissao), v);

                await Salva(12, ShowCheck(swPediFatura), v);

                await Salva(117, ShowCheck(swPediValidade), v);

                await Salva(40, ShowCheck(swPediEndCobr), v);

                await Salva(39, ShowCheck(swPediEndEnt), v);

                await Salva(9, ShowCheck(swPediFornecedor), v);

                await Salva(120, ShowCheck(swPediDescarga), v);

                await Salva(116, ShowCheck(swPediIEIndu), v);

                await Salva(89, ShowCheck(swPediNFE), v);

                await Salva(36, ShowCheck(swPediOrdemCompra), v);

                await Salva(37, ShowCheck(swPediNumIndu), v);

                await Salva(38, ShowCheck(swPediTalao), v);

                await Salva(34, ShowCheck(swPediPrevisao), v);

                await Salva(70, ShowCheck(swPediStatus), v);

                await Salva(93, ShowCheck(swPediTabPrec), v);

                await Salva(10, ShowCheck(swPediTipoFrete), v);
            }
        }

        /// <summary>
        /// Inserts or updates the stored value of one option. It counts rows for the option id and
        /// contact, inserts when the count is 0, and otherwise updates pela_valor. contId 0 targets
        /// rows where pela_forn_id is NULL, not rows with id 0. Returns the ExecuteQuery result.
        /// </summary>
        async Task<bool> Salva(int id, string valor, int contId)
        {
            using (Data dados = new Data())
            {
                if (contId != 0)
                {
                    dados.Sql = "SELECT count(*) FROM pedido_layout WHERE pela_peop_id=@pela_peop_id AND pela_forn_id=@cont_id";
                    dados.AddParameter("@cont_id", contId);
                    dados.AddParameter("@pela_peop_id", id);

                    if ((await dados.GetInteger()) == 0)
                    {
                        dados.Sql = "INSERT INTO pedido_layout (pela_peop_id,pela_valor,pela_forn_id) VALUES (@pela_peop_id,@pela_valor,@cont_id)";

                        dados.AddParameter("@cont_id", contId);
                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);

                        return await dados.ExecuteQuery();
                    }
                    else
                    {
                        dados.Sql = @"UPDATE pedido_layout SET pela_valor=@pela_valor WHERE pela_peop_id=@pela_peop_id AND pela_forn_id=@cont_id";

                        dados.AddParameter("@cont_id", contId);
                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);

                        return await dados.ExecuteQuery();
                    }
                }
                else
                {
                    // IS NULL is needed here because "= NULL" matches no row in SQL.
                    dados.Sql = "SELECT count(*) FROM pedido_layout WHERE pela_peop_id=@pela_peop_id AND pela_forn_id IS NULL";
                    dados.AddParameter("@pela_peop_id", id);

                    if ((await dados.GetInteger()) == 0)
                    {
                        dados.Sql = "INSERT INTO pedido_layout (pela_peop_id,pela_valor,pela_forn_id) VALUES (@pela_peop_id,@pela_valor,NULL)";

                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);

                        return await dados.ExecuteQuery();
                    }
                    else
                    {
                        dados.Sql = @"UPDATE pedido_layout SET pela_valor=@pela_valor WHERE pela_peop_id=@pela_peop_id AND pela_forn_id IS NULL";

                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);

                        return await dados.ExecuteQuery();
                    }
                }
            }
        }
    }
}

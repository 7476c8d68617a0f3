/*
 * Presents checkboxes that decide which customer and carrier fields are shown, reading their state
 * from a PedidoLayout and writing it to the local pedido_layout table. PopularPage awaits
 * Config.Init(false), then Popular maps each checkbox to a numeric option id through CheckShow,
 * where the text "checked" means selected. Salvar takes the id from the page field and seeds
 * pedido_layout from pedido_opcoes when that id has no rows yet. It then calls Salva once per
 * checkbox, and Salva inserts or updates one row keyed by option id and that id.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Modulo.Visualizacoes.Paginas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page4 : ContentPage
    {

        /// <summary>
        /// Source of the stored option values; PopularPage awaits Init(false) on it before Popular
        /// reads values through MostrarOpcao.
        /// </summary>
        private PedidoLayout Config;
        /// <summary>
        /// Set by the constructor, but Salvar overwrites it with page.GetContId() before saving, so
        /// the constructor value is not what Salvar writes.
        /// </summary>
        private int ContId;
        /// <summary>
        /// Set to true each time the page appears; nothing in this class reads it.
        /// </summary>
        public bool flag { get; set; } 
        /// <summary>
        /// Must be assigned before Salvar runs, because Salvar calls GetContId on it and a null
        /// reference throws NullReferenceException.
        /// </summary>
        public ConfigurarVisualizacao page = null;
        public Page4(PedidoLayout Config, int ContId)
        {
            InitializeComponent();
            Title = "Cliente & Transportadora";
            this.ContId = ContId;
            this.Config = Config;
            // An empty string hides the back-button text on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            flag = true;            
        }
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
        public async void Popular()
        {
            // Each checkbox is paired with a numeric option id, and Salvar writes it back under
            // the same id (swClieRazao under 6, for example), so a changed id here must also
            // change in Salvar.
            swClieRazao.Selecionado = await CheckShow(6);
            swNomeFantasia.Selecionado = await CheckShow(7);
            swClieCnpj.Selecionado = await CheckShow(26);
            swClieCodigo.Selecionado = await CheckShow(103);
            swClieCodIndu.Selecionado = await CheckShow(24);
            swClieEmail.Selecionado = await CheckShow(30);
            swClieNomeComprador.Selecionado = await CheckShow(8);
            swClieEmailComprador.Selecionado = await CheckShow(115);
            swClieEmailNfe.Selecionado = await CheckShow(88);
            swClieEndereco.Selecionado = await CheckShow(25);
            swClieFax.Selecionado = await CheckShow(31);
            swClieInfoBanco.Selecionado = await CheckShow(104);
            swClieInfoComercio.Selecionado = await CheckShow(105);
            swClieInsEst.Selecionado = await CheckShow(27);
            swClieInsMun.Selecionado = await CheckShow(69);
            swClieObs.Selecionado = await CheckShow(33);
            swClieSuframa.Selecionado = await CheckShow(28);
            swClieTelefone.Selecionado = await CheckShow(29);
            swClieTelefoneAdd.Selecionado = await CheckShow(32);
            swClieWpp.Selecionado = await CheckShow(125);
            swTransCnpj.Selecionado = await CheckShow(43);
            swTransEmail.Selecionado = await CheckShow(14);
            swTransEndereço.Selecionado = await CheckShow(45);
            swTransFax.Selecionado = await CheckShow(42);
            swTransIE.Selecionado = await CheckShow(44);
            swTransNome.Selecionado = await CheckShow(13);
            swTransFone.Selecionado = await CheckShow(41);
        }
        private async Task<bool> CheckShow(int id)
        {

            // Only the exact text "checked" gives true; "unchecked" or any other stored value
            // leaves the checkbox cleared.
            return (await Config.MostrarOpcao(id)).Equals("checked");
        }
        private string ShowCheck(DraroVio.UI.SyncFusion.YsCheckBox valor)
        {
            // Any value other than true yields "unchecked", which CheckShow reads back as not
            // selected.
            if (valor.Selecionado == true)
                return "checked";

            return "unchecked";
        }

        /// <summary>
        /// Returns the result of ExecuteQuery from whichever insert or update ran.
        /// </summary>
        public async Task<bool> Salva(int id,string valor, int contId)
        {
            using (DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
            {
                // A nonzero contId reads and writes rows keyed by both contId and option id; zero
                // uses a separate set of rows whose pela_forn_id is NULL.
                if (contId != 0)
                {
                    dados.Sql = "SELECT count(*) FROM pedido_layout WHERE pela_peop_id=@pela_peop_id AND pela_forn_id=@cont_id";
                    dados.AddParameter("@cont_id", contId);
                    dados.AddParameter("@pela_peop_id", id);

                    // The count picks insert or update, so this path adds a row only when none
                    // matches. For example, option 6 with contId 15 inserts the first time and
                    // updates on later saves.
                    if (await dados.GetInteger() == 0)
                    {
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
                    // IS NULL is required here, because comparing a column with = NULL never
                    // matches in SQL.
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
        public async Task Salvar()
        {
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                await Task.Delay(30);

                ContId = page.GetContId();
                if (ContId != 0)
                {
                    using (DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
                    {
                        dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id=@pela_forn_id";
                        dados.AddParameter("@pela_forn_id", ContId);
                        // When no row exists yet for this id, every pedido_opcoes row with
                        // excluido=0 is copied in with its peop_default value and ys_cola_id 2.
                        // Options without a checkbox on this page therefore also get a row.
                        if ((await dados.GetDataTable()).Rows.Count == 0)
                        {
                            // ContId is written into the SQL text as its integer value. For
                            // example, 15 yields SELECT 2, 15 as forn_id, peop_id, peop_default.
                            dados.Sql = $@"INSERT INTO pedido_layout(ys_cola_id, pela_forn_id, pela_peop_id, pela_valor)
                                            SELECT 2, {ContId.ToString()} as forn_id, peop_id, peop_default FROM public.pedido_opcoes WHERE excluido=0";
                            await dados.ExecuteQuery();

                        }
                    }
                }
                    // This also runs when the id is zero, in which case Salva writes the NULL
                    // pela_forn_id rows. Each call is awaited before the next, so the writes
                    // happen one after another in this order.
                    int contId = ContId;
                    await Salva(6, ShowCheck(swClieRazao), contId);
                    await Salva(7, ShowCheck(swNomeFantasia), contId);
                    await Salva(26, ShowCheck(swClieCnpj), contId);
                    await Salva(103, ShowCheck(swClieCodigo), contId);
                    await Salva(24, ShowCheck(swClieCodIndu), contId);
                    await Salva(30, ShowCheck(swClieEmail), contId);
                    await Salva(8, ShowCheck(swClieNomeComprador), contId);
                    await Salva(115, ShowCheck(swClieEmailComprador), contId);
                    await Salva(88, ShowCheck(swClieEmailNfe), contId);
                    await Salva(25, ShowCheck(swClieEndereco), contId);
                    await Salva(31, ShowCheck(swClieFax), contId);
                    await Salva(104, ShowCheck(swClieInfoBanco), contId);
                    await Salva(105, ShowCheck(swClieInfoComercio), contId);
                    await Salva(27, ShowCheck(swClieInsEst), contId);
                    await Salva(69, ShowCheck(swClieInsMun), contId);
                    await Salva(33, ShowCheck(swClieObs), contId);
                    await Salva(28, ShowCheck(swClieSuframa), contId);
                    await Salva(29, ShowCheck(swClieTelefone), contId);
                    await Salva(32, ShowCheck(swClieTelefoneAdd), contId);
                    await Salva(125, ShowCheck(swClieWpp), contId);
                    await Salva(43, ShowCheck(swTransCnpj), contId);
                    await Salva(14, ShowCheck(swTransEmail), contId);
                    await Salva(45, ShowCheck(swTransEndereço), contId);
                    await Salva(42, ShowCheck(swTransFax), contId);
                    await Salva(44, ShowCheck(swTransIE), contId);
                    await Salva(13, ShowCheck(swTransNome), contId);
                    await Salva(41, ShowCheck(swTransFone), contId);
            }
        }
    }
}

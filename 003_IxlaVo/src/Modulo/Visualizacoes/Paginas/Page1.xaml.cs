/*
 * Edits the header and footer options of an order layout. A supplier combo picks whose settings
 * are shown. A set of checkboxes, two text fields and a sort-order combo mirror numbered options
 * read through Config, and Salvar writes them back to the pedido_layout table. The owner calls
 * PopularPage to fill the combos and load values, and changing the supplier updates
 * Config.IdFornecedor, re-initialises it and raises events so the owner can sync the id and
 * refresh its pages. Checkbox states travel as the strings "checked" and "unchecked", and supplier
 * id 0 means the shared rows whose pela_forn_id is NULL.
 */
using Newtonsoft.Json;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.XForms.ComboBox;
using IxlaVo.Modulo.Visualizacoes.Paginas;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;
using OBLATRA = DraroVio.UI.SyncFusion.YsCheckBox;
using OblaTra.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Web;
using IxlaVo.Modulo.Visualizacoes;
using DraroVio;

namespace IxlaVo.Modulo.Visualizacoes.Paginas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page1 : ContentPage
    {
        /// <summary>
        /// Set to true each time the page appears; nothing in this page sets it back to false.
        /// </summary>
        public bool flag { get; set; }
        /// <summary>
        /// Layout settings shared with the owner; option values are read from it by id, and it is
        /// re-initialised whenever the supplier changes.
        /// </summary>
        PedidoLayout Config;
        /// <summary>
        /// Currently selected supplier id, with 0 for the default combo entry; the combo handler
        /// keeps it in step with Config.IdFornecedor.
        /// </summary>
        int ContId;
        /// <summary>
        /// Raised with the new supplier id after the combo changes, before Config is
        /// re-initialised.
        /// </summary>
        public event EventHandler<int> SetContId;
        /// <summary>
        /// Raised with true after Config has been re-initialised, so listeners can reload their own
        /// pages.
        /// </summary>
        public event EventHandler<bool> AtualizaTodasPaginas;
        public Page1(PedidoLayout Config,int ContId)
        {
            InitializeComponent();
            Title = "Cabeçalho e Rodapé";
            this.ContId = ContId;
            this.Config = Config;
            // The supplier combo is hooked directly, so the handler runs for every selection,
            // including the default entry.
            cbbIndustria.ComboSelectionChanged = ComboSelectionChanged;
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            flag = true;
        }
        /// <summary>
        /// Must run before Popular: it fills both combos, which Popular's sort-order lookup casts
        /// to List&lt;CampoComboBoxItem&gt;, then loads Config with Init(false).
        /// </summary>
        public async void PopularPage()
        {
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                // Suppliers are non-deleted accounts of type FORNECEDOR, with "[NENHUM]" passed as
                // the empty choice.
                cbbIndustria.DataSource = await DataSourceUtil.ObterDataSource("SQL=SELECT cont_id, cont_nome_fantasia FROM conta WHERE excluido=0 AND cont_tipo='FORNECEDOR'", false, "[NENHUM]");
                // Sort options are given inline as label and column pairs, split by | and ;,
                // rather than read from a table.
                cbbOrdenar.DataSource = await DataSourceUtil.ObterDataSource("Categoria do Produto|prod_categoria;Código do Produto|prod_codigo;Nome do Produto|prod_descricao;Ordem de inserção no pedido|peit_id;Ordem alfabética da Localização no Estoque|peit_localizacao_estoque ASC", true, "[NENHUM]");
                cbbIndustria.ItemDisplayBinding = cbbOrdenar.ItemDisplayBinding = "Descricao";
                await Config.Init(false);
                Popular();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void ComboSelectionChanged(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                // The default entry maps to 0 and any other entry to its Id as an int; for
                // example, picking a supplier with Id 15 sets both ContId and Config.IdFornecedor
                // to 15, and choosing the default entry afterwards sets both back to 0.
                ContId = Config.IdFornecedor = ((CampoComboBoxItem)cbbIndustria.SelectedItem).Default ? 0 : Convert.ToInt32(((CampoComboBoxItem)cbbIndustria.SelectedItem).Id);
                SetContId?.Invoke(this, ContId);
                // Config is reloaded for the new supplier before the refresh event, so listeners
                // read the new values.
                await Config.Init(false);
                AtualizaTodasPaginas?.Invoke(this, true);
            }
        }

        /// <summary>
        /// True only when the stored value for the option id is exactly "checked"; any other value,
        /// including empty, leaves the box unchecked.
        /// </summary>
        async Task<bool> CheckShow(int id)
        {
            return (await Config.MostrarOpcao(id)).Equals("checked");
        }

        /// <summary>
        /// Inverse of CheckShow for saving: anything other than Selecionado being true is written
        /// as "unchecked".
        /// </summary>
        string ShowCheck(YsCheckBox valor)
        {
            return valor.Selecionado == true ? "checked" : "unchecked";
        }

        /// <summary>
        /// Reads each numbered option from Config and sets the matching control. The ids here must
        /// match those written in Salvar, or a control would load from one option and save to
        /// another.
        /// </summary>
        public async void Popular()
        {
            swUsarDolar.Selecionado = await CheckShow(83);
            swUsarDolarReals.Selecionado = await CheckShow(84);
            swDadosContato.Selecionado = await CheckShow(73);
            swLogoEmpresa.Selecionado = await CheckShow(2);
            swNomeEmpresa.Selecionado = await CheckShow(5);
            swCotacao.Selecionado = await CheckShow(85);
            swComprador.Selecionado = await CheckShow(64);
            swVendedor.Selecionado = await CheckShow(65);
            swAcrescimo.Selecionado = await CheckShow(118);
            swDesconto.Selecionado = await CheckShow(119);
            swDescontoTotal.Selecionado = await CheckShow(114);
            swDescontosAplicados.Selecionado = await CheckShow(87);
            swObsPedido.Selecionado = await CheckShow(62);
            swPesoLiqTotal.Selecionado = await CheckShow(102);
            swPesoTotal.Selecionado = await CheckShow(61);
            swQtdeItens.Selecionado =  await CheckShow(58);
            swTotalST.Selecionado = await CheckShow(60);
            swTotalIPI.Selecionado = await CheckShow(59);
            swTotalFinalIPI.Selecionado = await CheckShow(23);
            swTotalFinalSemIPI.Selecionado = await CheckShow(76);
            swFreteTotal.Selecionado = await CheckShow(68);
            swVolumeTotal.Selecionado = await CheckShow(95);
            swTotalUSS.Selecionado = await CheckShow(82);
            swTotalTabela.Selecionado = await CheckShow(132);
            swParcelaRecebimento.Selecionado = await CheckShow(109);
            obsPadrao.Text = await Config.MostrarOpcao(21);
            // Option 67 is HTML-decoded before display, so &amp; shows as &; Salvar writes the
            // decoded text back as it stands.
            detalheContato.Text = System.Web.HttpUtility.HtmlDecode(await Config.MostrarOpcao(67));            

            // This cast assumes PopularPage has already filled the combo.
            var datasource = (List<CampoComboBoxItem>)cbbOrdenar.DataSource;
            var orderBy = await Config.MostrarOpcao(22);

            // An empty stored value keeps the current sort selection; otherwise the item whose Id,
            // as a string, equals the stored value is selected, and no match also leaves the
            // selection unchanged.
            if (orderBy != string.Empty)
            {
                var result = datasource.Where(x => x.Id.ToString() == orderBy).FirstOrDefault();
                if (result != null)
                    cbbOrdenar.SelectedItem = result;
            }
        }
        /// <summary>
        /// Saves all options for the selected supplier, or for the shared NULL-supplier rows when
        /// nothing or the default entry is selected.
        /// </summary>
        public async Task Salvar()
        {
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                // Short pause inside the loading scope before the database work starts.
                await Task.Delay(30);

                int contId = 0;

                if (cbbIndustria.SelectedItem != null)
                {
                    var selected = (CampoComboBoxItem)cbbIndustria.SelectedItem;

                    if (!selected.Default)
                    {
                        contId = Convert.ToInt32(selected.Id);
                        using (var dados = new Data())
                        {
                            dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id=@pela_forn_id";
                            dados.AddParameter("@pela_forn_id", contId);

                            // A supplier's first save seeds pedido_layout with every non-deleted
                            // option from pedido_opcoes at its peop_default value, so the supplier
                            // gets a full set of rows before the options below are written.
                            if ((await dados.GetDataTable()).Rows.Count == 0)
                            {
                                dados.Sql = "INSERT INTO pedido_layout(ys_cola_id, pela_forn_id, pela_peop_id, pela_valor)" +
                                            " SELECT 2, @pela_forn_id as forn_id, peop_id, peop_default FROM public.pedido_opcoes WHERE excluido=0";
                                dados.AddParameter("@pela_forn_id", contId);
                                await dados.ExecuteQuery();
                            }
                        }
                    }
                }

                // Each call is an insert-or-update for one option id under contId; the calls run
                // one after another, each with its own Data instance.
                await Salva(83, ShowCheck(swUsarDolar), contId);
                await Salva(84, ShowCheck(swUsarDolarReals), contId);
                await Salva(73, ShowCheck(swDadosContato), contId);
                await Salva(2, ShowCheck(swLogoEmpresa), contId);
                await Salva(5, ShowCheck(swNomeEmpresa), contId);
                await Salva(85, ShowCheck(swCotacao), contId);
                await Salva(64, ShowCheck(swComprador), contId);
                await Salva(65, ShowCheck(swVendedor), contId);
                await Salva(118, ShowCheck(swAcrescimo), contId);
                await Salva(119, ShowCheck(swDesconto), contId);
                await Salva(87, ShowCheck(swDescontosAplicados), contId);
                await Salva(114, ShowCheck(swDescontoTotal), contId);
                await Salva(62, ShowCheck(swObsPedido), contId);
                await Salva(102, ShowCheck(swPesoLiqTotal), contId);
                await Salva(61, ShowCheck(swPesoTotal), contId);
                await Salva(58, ShowCheck(swQtdeItens), contId);
                await Salva(60, ShowCheck(swTotalST), contId);
                await Salva(59, ShowCheck(swTotalIPI), contId);
                await Salva(23, ShowCheck(swTotalFinalIPI), contId);
                await Salva(76, ShowCheck(swTotalFinalSemIPI), contId);
                await Salva(68, ShowCheck(swFreteTotal), contId);
                await Salva(95, ShowCheck(swVolumeTotal), contId);
                await Salva(82, ShowCheck(swTotalUSS), contId);
                await Salva(132, ShowCheck(swTotalTabela), contId);
                await Salva(109, ShowCheck(swParcelaRecebimento), contId);
                await Salva(21, obsPadrao.Text, contId);
                await Salva(67, detalheContato.Text, contId);

                // With no sort item selected, null is written as option 22.
                string orderBy = null;
                if (cbbOrdenar.SelectedItem != null)
                {
                    orderBy = ((CampoComboBoxItem)cbbOrdenar.SelectedItem).Id.ToString();
                    // A selected item whose Id is "[NENHUM]" is stored as peit_id, the
                    // insertion-order column.
                    orderBy = orderBy == "[NENHUM]" ? "peit_id" : orderBy;
                }

                await Salva(22, orderBy, contId);
            }
        }
        /// <summary>
        /// Upserts one option by counting rows for the pair (id, contId), then inserting or
        /// updating. contId 0 targets the row whose pela_forn_id is NULL, so Salva(83, "checked",
        /// 0) updates or creates the shared row for option 83. Returns the result of the final
        /// ExecuteQuery.
        /// </summary>
        private async Task<bool> Salva(int id, string valor, int contId)
        {
            using (Data dados = new Data())
            {
                if (contId != 0)
                {
                    dados.Sql = "SELECT count(*) FROM pedido_layout WHERE pela_peop_id=@pela_peop_id AND pela_forn_id=@cont_id";
                    dados.AddParameter("@cont_id", contId);
                    dados.AddParameter("@pela_peop_id", id);
                    var existe = await dados.GetInteger() != 0;
                    if (existe == false)
                    {
                        dados.Sql = "INSERT INTO pedido_layout (pela_peop_id,pela_valor,pela_forn_id) VALUES (@pela_peop_id,@pela_valor,@cont_id)";
                        dados.AddParameter("@cont_id", contId);
                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);
                    }
                    else
                    {
                        dados.Sql = "UPDATE pedido_layout SET pela_valor=@pela_valor WHERE pela_peop_id=@pela_peop_id AND pela_forn_id=@cont_id";
                        dados.AddParameter("@cont_id", contId);
                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);
                    }
                }
                else
                {
                    // SQL equality never matches NULL, which is why the shared rows are selected
                    // with IS NULL instead of a parameter.
                    dados.Sql = "SELECT count(*) FROM pedido_layout WHERE pela_peop_id=@pela_peop_id AND pela_forn_id IS NULL";
                    dados.AddParameter("@pela_peop_id", id);
                    var existe = await dados.GetInteger() != 0;
                    if (existe == false)
                    {
                        dados.Sql = "INSERT INTO pedido_layout (pela_peop_id,pela_valor,pela_forn_id) VALUES (@pela_peop_id,@pela_valor,NULL)";

                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);
                    }
                    else
                    {
                        dados.Sql = "UPDATE pedido_layout SET pela_valor=@pela_valor WHERE pela_peop_id=@pela_peop_id AND pela_forn_id IS NULL";

                        dados.AddParameter("@pela_valor", valor);
                        dados.AddParameter("@pela_peop_id", id);
                    }
                }

                return await dados.ExecuteQuery();
            }
        }
        /// <summary>
        /// Keeps this box and swUsarDolar mutually exclusive: checking this box clears swUsarDolar,
        /// and unchecking it changes nothing.
        /// </summary>
        void UsarDolarReal(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            if (Convert.ToBoolean(((YsCheckBox)sender).Selecionado))
            {
                swUsarDolar.IsChecked = false;
            }
        }

        /// <summary>
        /// Counterpart of UsarDolarReal: checking this box clears swUsarDolarReals.
        /// </summary>
        void UsarDolar(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            if (Convert.ToBoolean(((YsCheckBox)sender).Selecionado))
            {
                swUsarDolarReals.IsChecked = false;
            }
        }
    }
}

/*
 * Fills a read-only order view from stored data. Each time the page appears, it loads the order,
 * runs the configuration and column setup at most once per page instance, and copies the customer,
 * carrier, order header and totals onto labels. It also reads the session customer's row from the
 * local SQLite store, then rebuilds the item grid one row per item behind a progress dialog. The
 * dialogItem field and the coluna counter are shared between OnAppearing and ObtemLinhaItem, so
 * item rows are only built inside the progress block that sets dialogItem. Other handlers create a
 * PDF and open its viewer, or set the order's blocked and sent flags in the pedido table.
 */
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using IxlaVo.Classes;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo.Visualizacoes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidoVisualizacao : YsPage
    {
        /// <summary>
        /// Runs on every appearance, not only the first. Labels and the item grid are refilled each
        /// time, while configuration is guarded by the App.Resume and configuracoes flags.
        /// </summary>
        protected override async void OnAppearing()
        {

            using (var dialog = UserDialogs.Instance.Loading("Aguarde", null, null, true))
            {
                // Yields briefly after the loading dialog is shown, before the loading work
                // starts.
                await Task.Delay(10);

                pedidoTeste.CarreagarPedido(PediId);

                if (!App.Resume)
                {
                    // The configuracoes flag makes this block run once per page instance. Later
                    // appearances skip Config.Init and MontaColunas.
                    if (!configuracoes)
                    {
                        // The montar flag is passed in and also decides whether MontaColunas
                        // builds the grid columns. It is cleared at the end of the loading block.
                        await Config.Init(montar);

                        if (montar == true)
                            MontaColunas();

                        // Resetting App.Resume here lets the next appearance of a new page run its
                        // setup.
                        App.Resume = false;

                        configuracoes = true;
                    }
                }

                EscondeMostraCampos();

                RazaoSocial.Text = UserSession.CustomerName;

                // The new instance only serves to call CarregarCliente. Its returned object
                // replaces it and is kept in the cliente field, which the item grid and GerarPDF
                // use later.
                cliente = new Cliente();

                cliente = await cliente.CarregarCliente(PediId);

                ClieRazao.Text = cliente.RazaoSocial;
                ClieNome.Text = cliente.NomeFantasia;
                ClieEndereco.Text = cliente.Endereco;
                ClieCnpj.Text = cliente.CNPJ;
                CodigoCliente.Text = cliente.Codigo;
                ClieInMu.Text = cliente.InMu;
                ClieTelefone.Text = cliente.Telefone;
                ClieWpp.Text = cliente.Whatsapp;
                ClieFax.Text = cliente.Fax;
                ClieEmailNfe.Text = cliente.EmailNfe;
                ClieInfoBancaria.Text = cliente.InfoBancaria;
                ClieInfoComercial.Text = cliente.InfoComercial;
                ClieComprador.Text = cliente.Comprador;
                ClieCompradorEmail.Text = cliente.CompradorEmail;
                ClieInEs.Text = cliente.InEs;
                ClieSuframa.Text = cliente.Suframa;
                // Stored in a field rather than shown in a label.
                TemSuframa = cliente.ContSuframa;
                ClieEmail.Text = cliente.Email;
                ClieTelefoneAdd.Text = cliente.TelefoneAdd;
                ClieObs.Text = cliente.Obs;

                // transportadora, pedido and total are used without null checks, so
                // CarregarCliente must return them filled in.
                TransNome.Text = cliente.transportadora.Nome;
                TransTelefone.Text = cliente.transportadora.Telefone;
                TransEmail.Text = cliente.transportadora.Email; ;
                TransCNPJ.Text = cliente.transportadora.CNPJ;
                TransFax.Text = cliente.transportadora.Fax;
                TransInEs.Text = cliente.transportadora.InEs;
                TransEnd.Text = cliente.transportadora.End;

                PediNumero.Text = cliente.pedido.Numero;
                PediStatus.Text = cliente.pedido.Status;
                PediDataEmissao.Text = cliente.pedido.DataEmissao;
                PediDataFatura.Text = cliente.pedido.DataFatura;
                PediDataValidade.Text = cliente.pedido.DataValidade;
                PediPrevisaoEntrega.Text = cliente.pedido.PrevisaoEntrega;
                PediCondiPag.Text = cliente.pedido.CondiPag;
                PediTipoFrete.Text = cliente.pedido.TipoFrete;
                PediNota.Text = cliente.pedido.Nota;
                PediOrdemCompra.Text = cliente.pedido.OrdemCompra;
                PediNoIndustria.Text = cliente.pedido.NoIndustria;
                PediTalao.Text = cliente.pedido.Talao;
                PediEndEntrega.Text = cliente.pedido.EndEntrega;
                PediEndCobranca.Text = cliente.pedido.EndCobranca;
                ObservacaoPedido.Text = cliente.pedido.Observacao;
                Descarga.Text = cliente.pedido.InfoDescarga;


                // One connection object serves the queries below and is disposed when the block
                // ends.
                using (DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
                {
                    //validade orçamento
                    if (!string.IsNullOrEmpty(cliente.pedido.DataValidade))
                    {
                        // Turning today into a short-date string and parsing it back drops the
                        // time of day, so the check compares whole days. Both sides use
                        // Convert.ToDateTime with the current culture, so the stored DataValidade
                        // text must match that format or parsing throws.
                        string _data  = DateTime.Now.ToShortDateString();

                        // Only a validity date strictly earlier than today raises the alert, and
                        // only when PediTipo is exactly "Orçamento". A quote whose validity is
                        // today counts as still valid.
                        if (Convert.ToDateTime(cliente.pedido.DataValidade) < Convert.ToDateTime(_data) && cliente.PediTipo=="Orçamento")
                            await DisplayAlert("ORÇAMENTO VENCIDO!","OK");

                        
                    }



                    // Values copied into fields here are not shown directly. They are kept for the
                    // rest of the page's code.
                    _CasasDecimais = Convert.ToInt32(cliente.CasasDecimais);
                    _IdFornecedor = cliente.IdFornecedor;
                    _CotacaoDolar = cliente.CotacaoDolar;

                    PediIndustria.Text = cliente.Industria;
                    PediIeIndustria.Text = cliente.IndustriaIE;
                    ClieCodInd.Text = cliente.CodCliente;

                    TotalSemImposto.Text = cliente.total.TotalSemImposto;
                    TotalItensDolar.Text = cliente.total.TotalItemUSS;
                    TotalAcrescimo.Text = cliente.total.Acrescimo;
                    lbdesconto.Text = cliente.total.Desconto;
                    DescontoTotal.Text = cliente.total.DescontoReaisTotal;
                    CotacaoDolar.Text = cliente.total.CotacaoDolar;
                    QtdeItens.Text = cliente.total.QuantidadeItem;
                    PesoBrutoTotal.Text = cliente.total.PesoBrutoToal;
                    PesoLiqTotal.Text = cliente.total.PesoLiquidoTotal;
                    VolumaTotal.Text = cliente.total.VolumeTotal;
                    IPI.Text = cliente.total.IPIReais;
                    ST.Text = cliente.total.STReais;
                    Frete.Text = cliente.total.Frente;
                    TotalFinal.Text = cliente.total.TotalFinal;
                    PediTabPreco.Text = cliente.total.Tabela;


                    dados.Sql = "SELECT clie_cola_id_portal FROM public.cliente WHERE clie_schema=@clie_schema";
                    dados.AddParameter("@clie_schema", UserSession.Schema);
                    await dados.GetInteger();

                    // Reads the row for UserSession.CustomerID. GetFirstRow returns it as a
                    // dictionary keyed by column name, which is how clie_nome_fantasia is read
                    // below.
                    dados.Sql = "SELECT clie_nome_fantasia,clie_razao_social, clie_cnpj_cpf, clie_website,clie_endereco,clie_numero,clie_bairro,clie_cidade,clie_cep,clie_uf,clie_fax ";
                    dados.Sql += "FROM public.cliente ";
                    dados.Sql += "WHERE clie_id=@clie_id";
                    dados.AddParameter("@clie_id", UserSession.CustomerID);
                    Dictionary<string, object> _DvRepresentacao = await dados.GetFirstRow();

                    // Reads only clie_fax for the same customer, and its value is what fills the
                    // Telefone label.
                    dados.Sql = "SELECT clie_fax\n";
                    dados.Sql += "FROM public.cliente\n";
                    dados.Sql += "WHERE clie_id=@clie_id";
                    dados.AddParameter("@clie_id", UserSession.CustomerID);

                    string _Telefone = await dados.GetString();

                    // A null result becomes an empty string, so the label never receives null.
                    Telefone.Text = _Telefone ?? string.Empty;

                    string _Nome = _DvRepresentacao["clie_nome_fantasia"].ToString();


                }

                DescontosAplicados.Text = cliente.total.DescontoAplicado;

                // Cleared so that a later Config.Init call gets false and no later call of this
                // method rebuilds the columns.
                montar = false;
            }


            // Assigned to the dialogItem field so ObtemLinhaItem can move its percentage. The
            // dialog closes only after every item row has been added.
            using (dialogItem = UserDialogs.Instance.Progress($"Carregando {cliente.PedidoItem.Count} itens", null, null, true))
            {
                await Task.Delay(500);
                // Removes every cell below row 0, which keeps the header row and drops the item
                // rows from a previous appearance. ToList takes a snapshot first, because removing
                // children while enumerating GridItems.Children would change the collection during
                // enumeration.
                foreach (var celula in GridItems.Children.Where(c => Grid.GetRow(c) > 0).ToList())
                    GridItems.Children.Remove(celula);
                await ObtemLinhaItem(cliente.PedidoItem);
            }

        }

        /// <summary>
        /// Adds one grid row per item, starting at row 1 below the header. In each row, the labels
        /// for the fields that CheckShow allows are packed left to right.
        /// </summary>
        private async Task ObtemLinhaItem(List<PedidoItemVisualizacao> item)
        {
            int linha = 1;
            int qtd = item.Count;

            foreach (var prod in item)
            {
                // Multiplying before dividing keeps the integer result from truncating to zero.
                // For 3 items the progress reads 33, 66 and 100. An empty list never enters the
                // loop, so there is no division by zero.
                dialogItem.PercentComplete = (100 * linha / qtd);
                // Adds 100 ms per item, so 50 items add about five seconds to loading.
                await Task.Delay(100);

                // Resetting the shared column counter on each row makes every row start at column
                // 0. Hidden fields therefore leave no gaps; the next shown field takes the next
                // free column.
                coluna = 0;

                // Every label is created for every item, even ones that end up hidden. Only the
                // CheckShow results decide which labels are added.
                MyLabel locaEstoque = new MyLabel(false);
                locaEstoque.Valor = prod.LocaEstoque;

                MyLabel codigo = new MyLabel(false);
                codigo.Valor = prod.Codigo;

                MyLabel produto = new MyLabel(false);
                produto.Valor = prod.Produto;

                MyLabel ObsPedido = new MyLabel(false);
                ObsPedido.Valor = prod.ObservacaoItem;

                MyLabel codbar = new MyLabel(false);
                codbar.Valor = prod.CodBarras;

                MyLabel medida = new MyLabel(false);
                medida.Valor = prod.Medida;

                MyLabel industria = new MyLabel(false);
                industria.Valor = prod.Industria;

                MyLabel precoEmb = new MyLabel(false);
                precoEmb.Valor = prod.PrecoEmbalagem;

                MyLabel marca = new MyLabel(false);
                marca.Valor = prod.Marca;

                MyLabel codorig = new MyLabel(false);
                codorig.Valor = prod.CodOriginal;

                MyLabel cor = new MyLabel(false);
                cor.Valor = prod.Cor;

                MyLabel embun = new MyLabel(false);
                embun.Valor = prod.EmbUn;

                MyLabel embagem = new MyLabel(false);
                embagem.Valor = prod.Embalagem;

                MyLabel ncm = new MyLabel(false);
                ncm.Valor = prod.NCM;

                MyLabel modelo = new MyLabel(false);
                modelo.Valor = prod.Modelo;

                MyLabel categoria = new MyLabel(false);
                categoria.Valor = prod.Categoria;

                MyLabel qtde = new MyLabel(false);
                MyLabel tamanho = new MyLabel(false);
                qtde.Valor = prod.Quantidade;
                tamanho.Valor = prod.Tamanho;

                MyLabel tabPrecoItem = new MyLabel(false);
                tabPrecoItem.Valor = prod.tabelaPreco;

                MyLabel us = new MyLabel(false);
                us.Valor = prod.USS;

                MyLabel preco = new MyLabel(false);
                preco.Valor = prod.UnitReais;

                MyLabel precoImposto = new MyLabel(false);
                precoImposto.Valor = prod.UnitComImpostoReais;

                MyLabel precoTabela = new MyLabel(false);
                precoTabela.Valor = prod.TabelaReais;

                MyLabel ipi = new MyLabel(false);
                ipi.Valor = prod.IPIPct;

                MyLabel ipiReais = new MyLabel(false);
                ipiReais.Valor = prod.IPIReais;

                MyLabel st = new MyLabel(false);
                st.Valor = prod.STpct;

                MyLabel stReais = new MyLabel(false);
                stReais.Valor = prod.STReais;

                MyLabel peso = new MyLabel(false);
                peso.Valor = prod.Peso;

                MyLabel descontoAplicado = new MyLabel(false);
                descontoAplicado.Valor = prod.DescAplicado;

                MyLabel desconto = new MyLabel(false);
                desconto.Valor = prod.DescontoUnitReais;

                MyLabel dolar = new MyLabel(false);
                dolar.Valor = prod.TotalUSS;

                MyLabel totalDolar = new MyLabel(false);
                totalDolar.Valor = prod.TotalImpostoUSS;

                MyLabel total = new MyLabel(false);
                total.Valor = prod.TotalReais;

                MyLabel totalImposto = new MyLabel(false);
                totalImposto.Valor = prod.TotalImpostoReais;


                // The order of these blocks fixes the left-to-right order of the columns.
                // CheckShow is awaited again for each field on each row, so its result can change
                // from one row to the next.
                if (await CheckShow(123))
                {
                    GridItems.Children.Add(locaEstoque, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(15))
                {
                    GridItems.Children.Add(codigo, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(16))
                {
                    GridItems.Children.Add(produto, coluna, linha);
                    coluna++;

                    // Nested, so the item observation column can only appear when the product
                    // column is shown.
                    if (await CheckShow(111))
                    {
                        GridItems.Children.Add(ObsPedido, coluna, linha);
                        coluna++;
                    }
                }

                if (await CheckShow(57))
                {
                    GridItems.Children.Add(codbar, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(106))
                {
                    GridItems.Children.Add(medida, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(90))
                {
                    GridItems.Children.Add(industria, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(124))
                {
                    GridItems.Children.Add(precoEmb, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(99))
                {
                    GridItems.Children.Add(marca, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(100))
                {
                    GridItems.Children.Add(codorig, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(17))
                {
                    GridItems.Children.Add(cor, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(71))
                {
                    GridItems.Children.Add(embun, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(122))
                {
                    GridItems.Children.Add(embagem, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(107))
                {
                    GridItems.Children.Add(ncm, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(108))
                {
                    GridItems.Children.Add(modelo, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(130))
                {
                    GridItems.Children.Add(categoria, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(47))
                {
                    GridItems.Children.Add(qtde, coluna, linha);
                    coluna++;

                    // The size column depends on qtdeGrade being positive, and it sits inside the
                    // quantity block, so it never appears without the quantity column.
                    if (qtdeGrade > 0)
                    {
                        GridItems.Children.Add(tamanho, coluna, linha);
                        coluna++;
                    }
                }

                if (await CheckShow(126))
                {
                    GridItems.Children.Add(tabPrecoItem, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(78))
                {
                    GridItems.Children.Add(us, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(48))
                {
                    GridItems.Children.Add(preco, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(49))
                {
                    GridItems.Children.Add(precoImposto, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(50))
                {
                    GridItems.Children.Add(precoTabela, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(52))
                {
                    GridItems.Children.Add(ipi, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(53))
                {
                    GridItems.Children.Add(ipiReais, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(54))
                {
                    GridItems.Children.Add(st, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(55))
                {
                    GridItems.Children.Add(stReais, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(56))
                {
                    GridItems.Children.Add(peso, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(92))
                {
                    GridItems.Children.Add(descontoAplicado, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(113))
                {
                    GridItems.Children.Add(desconto, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(80))
                {
                    GridItems.Children.Add(dolar, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(81))
                {
                    GridItems.Children.Add(totalDolar, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(51))
                {
                    GridItems.Children.Add(total, coluna, linha);
                    coluna++;
                }

                if (await CheckShow(75))
                {
                    GridItems.Children.Add(totalImposto, coluna, linha);
                    coluna++;
                }

                // Moves to the next grid row. The counter is also used for the progress
                // percentage.
                linha++;
            }

        }

        /// <summary>
        /// Counts the distinct pixg_grade values among the grade rows that have a positive quantity
        /// for this order's items. For example, rows with grades P, M and P give 2. The full result
        /// is also kept in the _Table field. The ordering and the projection to anonymous objects
        /// do not change the count, and no matching rows give 0.
        /// </summary>
        private async Task<int> PreparaGrade()
        {
            using (DraroVio.Dados.SQLite.Data _Data = new DraroVio.Dados.SQLite.Data())
            {
                string sql = @"SELECT pixg_grade,pixg_valor,pixg_qtde,pixg_ordem,pixg_peit_id FROM pedido_item 
                               INNER JOIN pedido_item_x_grade ON (peit_id=pixg_peit_id AND pixg_qtde > 0) 
                               WHERE peit_pedi_id=@peit_pedi_id";

                _Data.Sql = sql;
                _Data.AddParameter("@peit_pedi_id", PediId);
                _Table = await _Data.GetDataTable();

                if (_Table.Rows.Count > 0)
                {
                    // Distinct is applied to the grade text, so repeated grade names across items
                    // are counted once.
                    return (from t in _Table.AsEnumerable()
                            orderby Convert.ToInt32(t["pixg_ordem"])
                            select t["pixg_grade"].ToString()).Distinct().ToArray().Select(x => new
                            {
                                Text = x
                            }).ToArray().Length;
                }
                else
                {
                    return 0;
                }
            }

        }

        /// <summary>
        /// Click handler. It does nothing unless pdf.CheckPermission succeeds, and the
        /// CheckinClickedGerarPDF flag makes repeat taps return early while a PDF is being made.
        /// </summary>
        private async void GerarPDF(Object sender, EventArgs e)
        {
            // A new PDF helper is created on every click, including clicks that the flag check
            // then ignores.
            pdf = new PDF();

            if (await pdf.CheckPermission())
            {

                if (CheckinClickedGerarPDF)
                    return;

                CheckinClickedGerarPDF = true;

                using (var dialog = UserDialogs.Instance.Loading("Aguarde", null, null, true))
                {
                    // Passes the cliente loaded in OnAppearing, so the PDF reflects the data shown
                    // on the page. The viewer is opened only after CriarPDF completes.
                    await pdf.CriarPDF(PediId, Tipo, cliente);

                    VisualizarPDF _VisualizarPDF = new VisualizarPDF(PediId, Tipo);

                    await Navigation.PushAsync(_VisualizarPDF, true);
                }
                // Cleared only after the loading dialog has closed and the viewer has been pushed,
                // so the button stays blocked for the whole generate-and-open sequence.
                CheckinClickedGerarPDF = false;
            }

        }

        /// <summary>
        /// Sets pedi_bloqueado only when the order has a positive id and
        /// MovelReg.bloquearPedidoAoEnviar is on. Otherwise it finishes without touching the
        /// database.
        /// </summary>
        private async Task BloquearPedido()
        {
            if (PediId > 0 && MovelReg.bloquearPedidoAoEnviar)
            {
                using (DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
                {
                    dados.Sql = "UPDATE pedido SET pedi_bloqueado=TRUE WHERE pedi_id=@pedi_id";
                    dados.AddParameter("@pedi_id", PediId);
                    await dados.ExecuteQuery();
                }
            }
        }

        /// <summary>
        /// Sets pedi_status_envio to 'S' for this order. It is async void, so callers cannot await
        /// its completion or catch its exceptions.
        /// </summary>
        private async void MarcarEnviado()
        {
            using (DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
            {
                dados.Sql = "UPDATE pedido SET pedi_status_envio='S' WHERE pedi_id=@pedi_id";
                dados.AddParameter("@pedi_id", PediId);
                await dados.ExecuteQuery();
            }
        }
    }
}

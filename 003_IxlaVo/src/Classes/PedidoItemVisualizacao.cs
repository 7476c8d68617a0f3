/*
 * Builds the display view of an order's items and its totals from the database. CarregarItemPedido
 * reads the layout options for the order, picks a currency mode through ConfiguracaoDolar, queries
 * every non-deleted item with derived tax columns, and asks VerificarIPISuframa which ST columns
 * to read. It then normalises discount text, lets IPIST fill the per-row tax columns and return
 * the IPI and ST totals, writes formatted totals into cliente.total, and finally calls
 * CarreagarItem to turn each row into a PedidoItemVisualizacao. One DataTable is shared and
 * changed along this path, so IPIST has to run before CarreagarItem reads preco_com_imposto and
 * the IPI fields. Money values become pt-BR text with the client's decimal places.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DraroVio;
using DraroVio.Dados.SQLite;
using BrinoDor.RegrasNegocio;


namespace IxlaVo.Classes
{
    /// <summary>
    /// Holds one order item as ready-to-display text, and also carries the loading logic that
    /// builds these items and the order totals for a Cliente.
    /// </summary>
    public class PedidoItemVisualizacao
    {
        public int ProdId { get; set; }
        public string FotoUrl { get; set; }
        public string Codigo { get; set; }
        public string Categoria { get; set; }

        /// <summary>
        /// Set only inside this class, from peit_loca_est, which is the stock location as stored,
        /// without the upper-casing the query also offers.
        /// </summary>
        public string LocaEstoque { get; private set; }
        public string Produto { get; set; }
        public string CodBarras { get; set; }
        public string Medida { get; set; }
        public string Industria { get; set; }
        public string Cor { get; set; }
        public string EmbUn { get; set; }
        public string Unidade { get; set; }
        public string Marca { get; set; }
        public string CodOriginal { get; set; }
        public string NCM { get; set; }
        public string ObservacaoItem { get; set; }
        public string Modelo { get; set; }
        /// <summary>
        /// Quantities, prices and totals from here on are stored as formatted text, mostly pt-BR
        /// numbers with the client's decimal places, so they serve display rather than further
        /// arithmetic.
        /// </summary>
        public string Quantidade { get; set; }
        public string USS { get; set; }
        public string UnitReais { get; set; }
        public string UnitComImpostoReais { get; set; }
        public string TabelaReais { get; set; }

        public string IPIPct { get; set; }
        public string IPIReais { get; set; }
        public string STpct { get; set; }
        public string STReais { get; set; }
        public string Peso { get; set; }
        private string descAplicado;
        /// <summary>
        /// The getter strips every "+0" from the stored text, so a value must be set before it is
        /// read, because the unset backing field is null. Example: "10+0+5" is read back as "10+5".
        /// </summary>
        public string DescAplicado {
            get { 
               return descAplicado.Replace("+0", "");
            }
            set { 
                descAplicado = value;
            }
        }
            
        public string DescontoUnitReais { get; set; }
        public string TotalUSS { get; set; }
        public string TotalImpostoUSS { get; set; }
        public string TotalReais { get; set; }
        public string TotalImpostoReais { get; set; }
        public string tabelaPreco { get; set; }
        public string Embalagem { get; set; }
        public string Tamanho { get; set; }
        public string PrecoEmbalagem { get; set; }
        /// <summary>
        /// Reset to false at the start of CarregarItemPedido; the multi-industry result itself is
        /// written to cliente.VariasIndustrias.
        /// </summary>
        public bool VariasIndustrias { get; set; }

        /// <summary>
        /// Fills the given cliente with the order totals and item list for PediId and returns that
        /// same instance. It reads CasasDecimais, Percentual, Acrescimo, Desconto, CotacaoDolar,
        /// FreteValor, ContSuframa and DescontoEncadeado from it. Config is initialised before any
        /// option is read from it.
        /// </summary>
        public async Task<Cliente> CarregarItemPedido(int PediId, Cliente cliente)
        {
            VariasIndustrias = false;
            var item = new DataTable();
            var total = new TotalVisualizacao();
            string _CampoCalculoSTUnitario;
            string usr;
            string usrd;
            // CasasDecimais is converted to a whole number so the "N" format strings get an
            // integer count of places, e.g. 2 gives "N2".
            decimal _CasasDecimais = Convert.ToInt32(cliente.CasasDecimais);
            decimal Percentual = cliente.Percentual;
            decimal Acrescimo = cliente.Acrescimo;
            decimal Desconto = cliente.Desconto;
            decimal _CotacaoDolarPedidoItem = cliente.CotacaoDolar;
            decimal FreteValor = cliente.FreteValor;
            Modulo.Visualizacoes.PedidoLayout Config = new Modulo.Visualizacoes.PedidoLayout(PediId);
            await Config.Init();

            // Items 1, 2, 3, 4 and 7 of the returned tuple carry the rate multipliers and the mode
            // flag used below.
            var CotacaoDolaPedido = await ConfiguracaoDolar(_CotacaoDolarPedidoItem, PediId, Config);

            var _UsaDolarReal = CotacaoDolaPedido.Item1;
            var _UsaDolar = CotacaoDolaPedido.Item2;
            var _UsarNormal = CotacaoDolaPedido.Item3;
            var _Dolar = CotacaoDolaPedido.Item4;

            // This is 2 only in the dollar-to-real conversion mode (option 84), which makes
            // CarreagarItem read the dollar ST columns.
            var _DolarItemPedido = CotacaoDolaPedido.Item7;

            using var dados = new Data();

            string _SqlOrdem;

            //CONFIGURAÇÃO PARA ORDEM NO ITEM DO PEDIDO
            if (string.IsNullOrEmpty(await Config.MostrarOpcao(22)))
            {
                // Option 22 holds the ORDER BY column list; when it is empty, items come back
                // ordered by peit_id.
                _SqlOrdem = "peit_id";
            }
            else
            {
                _SqlOrdem = await Config.MostrarOpcao(22);
            }

            // The inner query yields one row per non-deleted item. It computes the IPI value (a
            // percentage of the price, else the stored reais, else 0) and defaults the IPI and ST
            // percentages to 0. It also adds the volume, a WxLxH measure text, the smallest photo
            // URL, and the order's dollar rate, with 0 replaced by 1 so divisions cannot fail. The
            // outer query derives ST, gross and dollar prices. Example with price 100, IPI 10% and
            // ST 20%: peit_preco_st is 20, peit_preco_st1 is 22, peit_preco_bruto is 130 and
            // peit_preco_bruto1 is 132. The four ROUND(0,5) columns are zero placeholders that
            // IPIST overwrites.
            var SqlPedidoItem = "SELECT *, peit_ipi2 AS peit_preco_ipi, ROUND(0,5) AS preco_bruto, ROUND(0,5) AS valor_ipi, ROUND(0,5) AS valor_st, ROUND(0,5) AS preco_com_imposto," +
            "(CASE WHEN peit_ipi_pct IS NOT NULL THEN (peit_preco * peit_ipi_pct/100.0) ELSE 0 END) AS peit_ipi_sem_st," +
            "(peit_preco * peit_st2/100.0) AS peit_preco_st,((peit_preco * peit_st2/100.0)+peit_preco) AS peit_st_reais," +
            "(prod_preco - peit_preco) AS peit_valor_desconto," +
            "(peit_preco / pedi_dolar) AS peit_preco_dolar ," +
            "(( (CASE WHEN peit_ipi_pct IS NOT NULL THEN (peit_preco * peit_ipi_pct/100.0) ELSE 0 END) + peit_preco) * peit_st2/100.0) AS peit_preco_st1," +
            "(( (CASE WHEN peit_ipi_pct IS NOT NULL THEN (peit_preco * peit_ipi_pct/100.0) ELSE 0 END) + peit_preco) + (peit_preco * peit_st2/100.0) ) AS peit_preco_bruto," +
            "( peit_preco + (peit_preco * (peit_st2/100.0)) ) AS peit_preco_bruto_sem_ipi," +
            "(( (CASE WHEN peit_ipi_pct IS NOT NULL THEN (peit_preco * peit_ipi_pct/100.0) ELSE 0 END) + peit_preco) + (( (CASE WHEN peit_ipi_pct IS NOT NULL THEN (peit_preco * peit_ipi_pct/100.0) ELSE 0 END) + peit_preco) * peit_st2/100.0) ) AS peit_preco_bruto1," +
            "((peit_preco /pedi_dolar) * peit_st2/100.0) AS peit_preco_st_dolar," +
            "((((peit_preco /pedi_dolar) * peit_ipi_pct/100.0) + (peit_preco /pedi_dolar)) * peit_st2/100.0) AS peit_preco_st1_dolar," +
            "((((peit_preco /pedi_dolar) * peit_ipi_pct/100.0) + (peit_preco /pedi_dolar)) + ((peit_preco /pedi_dolar) * peit_st2/100.0) ) AS peit_preco_bruto_dolar," +
            "((((peit_preco /pedi_dolar) * peit_ipi_pct/100.0) + (peit_preco /pedi_dolar)) + ((((peit_preco /pedi_dolar) * peit_ipi_pct/100.0) + (peit_preco /pedi_dolar)) * peit_st2/100.0) ) AS peit_preco_bruto1_dolar" +
                    " FROM (" +
                        "SELECT" +
                            " prod_id, peit_localizacao_estoque as peit_loca_est, upper(peit_localizacao_estoque) as peit_localizacao_estoque, prod_localizacao_estoque, prca_nome as prod_categoria,prod_localizacao_estoque,prod_codigo,prod_embalagem, prod_preco, prod_descricao, prod_cod_barras, prod_marca, prod_codigo_original, peit_peso, peit_peso_liquido, prod_tapr_id, prod_ncm, prod_modelo," +
                            " peit_id, ROUND(peit_preco,5) AS peit_preco, peit_obs, peit_altura, peit_largura, peit_comprimento, peit_cor, peit_embalagem, prod_embalagem,prod_unidade, peit_qtde, peit_desconto," +
                            " tapr_nome, cont_id, cont_nome_fantasia, cont_inscricao_estadual, prfo_url," +
                            " ROUND( (CASE WHEN peit_preco_real IS NULL THEN peit_preco ELSE peit_preco_real END), 5) AS peit_preco_real," +
                            "(CASE WHEN peit_ipi IS NULL THEN (CASE WHEN peit_ipi_reais IS NULL THEN 0 ELSE peit_ipi_reais END) ELSE (peit_preco * peit_ipi/100) END) AS peit_ipi2," +
                            "(CASE WHEN peit_ipi IS NULL THEN 0 ELSE peit_ipi END) AS peit_ipi_pct," +
                            "(CASE WHEN peit_st IS NULL THEN '0' ELSE peit_st END) AS peit_st2," +
                            "(peit_altura * peit_largura * peit_comprimento) AS peit_volume," +
                            "(peit_largura || 'x' || peit_comprimento || 'x' || peit_altura) AS medida," +
                            "(SELECT CASE WHEN pedi_dolar=0 THEN 1 ELSE pedi_dolar END FROM pedido WHERE pedi_id=@pedi_id) as pedi_dolar" +
                            " FROM pedido_item" +                            
                            " LEFT JOIN pedido ON (pedi_id=peit_pedi_id)" +
                            " INNER JOIN produto ON (peit_prod_id=prod_id)" +
                            " LEFT JOIN produto_categoria ON (prca_id=prod_prca_id)" +
                            " INNER JOIN conta AS f ON (f.cont_id=prod_cont_id)" +
                            " LEFT JOIN tabela_preco ON (prod_tapr_id=tapr_id)" +
                            " LEFT JOIN (SELECT prfo_prod_id, min(prfo_url) prfo_url FROM produto_foto WHERE excluido=0 GROUP BY prfo_prod_id) AS ft ON (prfo_prod_id=peit_prod_id)" + 
                            " WHERE pedi_id=@pedi_id AND " +
                            " pedido_item.excluido=0 ORDER BY " + _SqlOrdem + ")" +
                        " AS A";
            dados.Sql = SqlPedidoItem;
            dados.AddParameter("@pedi_id", PediId);
            item = await dados.GetDataTable();
            // True when the rows name more than one supplier account; an empty order gives a count
            // of 0 and so false.
            cliente.VariasIndustrias = item.AsEnumerable().Select(l => l["cont_nome_fantasia"].ToString()).Distinct().Count() > 1; 
            bool result;

            try
            {
                // Business rule R35011 decides whether ST is computed on top of IPI; any failure
                // to evaluate it falls back to false, which means ST on the net price.
                result = DraroVio.BusinessRule.Get<bool>(new R35011());
            }
            catch (Exception)
            {
                result = false;
            }

            // Picks the column names for unit ST (Item1), gross price (Item2) and dollar ST
            // (Item4) that CarreagarItem reads from each row.
            var STSobreIPI = VerificarIPISuframa(cliente, result);

            _CampoCalculoSTUnitario = STSobreIPI.Item1;
            usr = STSobreIPI.Item2;
            usrd = STSobreIPI.Item4;

            // atualiza o campo de desconto
            for (var j = 0; j < item.Rows.Count; j++)
            {
                // Rewrites each discount chain without its zero parts in place, before
                // CarreagarItem formats it: "10+0+5" becomes "10+5", and "0+0,00" becomes "0".
                // Parts are tested trimmed but appended untrimmed, so inner spacing is kept.
                var veroff = item.Rows[j]["peit_desconto"].ToString().Split('+');
                var novoDesconto = string.Empty;
                foreach (var a in veroff)
                {
                    var b = a.Trim();
                    if (b != "0" && b != "" && b != "0,00")
                    {
                        novoDesconto = novoDesconto + a + "+";
                    }
                }
                if (string.IsNullOrEmpty(novoDesconto))
                {
                    item.Rows[j]["peit_desconto"] = "0";
                }
                else
                {
                    // Drops the trailing "+" that was added after the last kept part.
                    novoDesconto = novoDesconto.Remove(novoDesconto.Length - 1);
                    item.Rows[j]["peit_desconto"] = novoDesconto;
                }
            }

            // Totals are sums of quantity × value over all rows. The merchandise total comes
            // before any tax and is later scaled by the client's Percentual.
            var TotalProduto = item.AsEnumerable().Select(l => (Convert.ToDecimal(l["peit_qtde"]) * Convert.ToDecimal(l["peit_preco"]))).Sum();
            var TotalProdutoDolar = item.AsEnumerable().Select(l => (Convert.ToDecimal(l["peit_qtde"]) * Convert.ToDecimal(l["peit_preco_dolar"]))).Sum();
            // Missing weights and volumes count as 0 instead of failing the decimal conversion.
            var TotalPeso = item.AsEnumerable().Select(l => (Convert.ToDecimal(l["peit_qtde"]) * Convert.ToDecimal(l["peit_peso"] is DBNull ? 0 : l["peit_peso"]))).Sum();

            var TotalPeso_Liquido = item.AsEnumerable().Select(l => (Convert.ToDecimal(l["peit_qtde"]) * Convert.ToDecimal(l["peit_peso_liquido"] is DBNull ? 0 : l["peit_peso_liquido"]))).Sum();
            var TotalVolume = item.AsEnumerable().Select(l => (Convert.ToDecimal(l["peit_qtde"]) * Convert.ToDecimal(l["peit_volume"] is DBNull ? 0 : l["peit_volume"]))).Sum();
            var TotalQuantidade = item.AsEnumerable().Select(l => Convert.ToDecimal(l["peit_qtde"])).Sum();
            TotalProduto = TotalProduto * Percentual;
            var valoresZeroOperacional = item.AsEnumerable().Select(l => Convert.ToDecimal(l["peit_qtde"]) * (Convert.ToDecimal(l["peit_preco_real"] == DBNull.Value ? l["peit_preco"] : l["peit_preco_real"]) - Convert.ToDecimal(l["peit_preco"] == DBNull.Value ? 0 : l["peit_preco"]))).Sum();
            var TotalDescontoGeralReais = item.AsEnumerable().Select(l => (Convert.ToDecimal(l["peit_valor_desconto"] is DBNull ? 0 : l["peit_valor_desconto"]) * Convert.ToDecimal(l["peit_qtde"]))).Sum();

            // IPIST fills preco_bruto, valor_ipi, valor_st and preco_com_imposto on every row, and
            // returns the IPI and ST totals already multiplied by _Dolar.
            var IpiSt = IPIST(item, cliente.ContSuframa, result, _Dolar, cliente.Percentual, (int)_CasasDecimais);
            var IpiReais = IpiSt.Item1;
            var StReais = IpiSt.Item2;

            // Grand total in display currency: merchandise × _UsaDolar, plus IPI, ST, Acrescimo,
            // Desconto and freight. Example with _UsaDolar 1: products 1000, IPI 100, ST 50,
            // freight 20 and zero acréscimo and desconto give "1.170,00".
            var TotalGeralDolar = TotalProduto * _UsaDolar + IpiReais + StReais + Acrescimo + Desconto + FreteValor;
            // The pre-tax total leaves out IPI, ST and freight.
            var TotalGeralSemImpostoDolar = TotalProduto * _UsaDolar + Acrescimo + Desconto;

            cliente.total = new TotalVisualizacao();
            // "N" with the pt-BR culture gives grouping dots and a decimal comma, e.g. 1234.5 with
            // 2 places becomes "1.234,50".
            cliente.total.TotalSemImposto = (TotalGeralSemImpostoDolar).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));

            // Set only when the division is possible. In conversion mode it turns reais into
            // dollars, e.g. 500 / 5 gives "100,00"; in the other modes _UsaDolarReal is 1, so it
            // equals the merchandise total.
            if (TotalProduto != 0 && _UsaDolarReal != 0)
            {
                cliente.total.TotalItemUSS = (TotalProduto / _UsaDolarReal).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
            }
            cliente.total.Acrescimo = Acrescimo.ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
            cliente.total.Desconto = Desconto.ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
            cliente.total.DescontoReaisTotal = TotalDescontoGeralReais.ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
            cliente.total.CotacaoDolar = _CotacaoDolarPedidoItem.ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
            cliente.total.QuantidadeItem = TotalQuantidade.ToString();
            // Weight and volume always use three places, formatted with the current culture rather
            // than pt-BR.
            cliente.total.PesoBrutoToal = TotalPeso.ToString("N3") + " kg";
            cliente.total.PesoLiquidoTotal = TotalPeso_Liquido.ToString("N3") + " kg";
            cliente.total.VolumeTotal = TotalVolume.ToString("N3") + " m³";
            cliente.total.IPIReais = IpiReais.ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
            cliente.total.STReais = StReais.ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
            cliente.total.Frente = FreteValor.ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
            cliente.total.TotalFinal = TotalGeralDolar.ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
            // The distinct price-table names decide the label. A single name is shown as is, and a
            // null or empty name gives "Não definida". Two or more names give "[Múltiplas]".
            var Tabelas = item.AsEnumerable().Select(l => l["tapr_nome"]).Distinct();
            var Teste = string.Empty;

            if(Tabelas.Count() <= 1)
            {
                try
                {
                    // With no rows at all, ElementAt(0) throws, and the catch turns that into "Não
                    // definida".
                    Teste = Tabelas.ElementAt(0).ToString();
                    if(Teste.Equals(""))
                        Teste = "Não definida";
                }
                catch (Exception)
                {
                    Teste = "Não definida";
                }
            }
            else
            {
                Teste = "[Múltiplas]";
            }
            total.Tabela = Teste;
            cliente.total.Tabela = Teste;

            // The client's chained discount, as formatted by DescontoAplicado.
            cliente.total.DescontoAplicado = DescontoAplicado(cliente);
            // This must run after IPIST, because each item's price with taxes comes from the
            // preco_com_imposto column that IPIST fills.
            cliente.PedidoItem = await CarreagarItem(item, _CasasDecimais, _Dolar, _CampoCalculoSTUnitario, PediId, _UsarNormal, _UsaDolar, usr, usrd, cliente.Percentual, _DolarItemPedido, cliente.ContSuframa, Config);
            return cliente;
        }

        /// <summary>
        /// Turns each row of the prepared table into a PedidoItemVisualizacao, in row order.
        /// _UsarNormal and _UsaDolar multiply dollar and real prices, and _Dolar scales the IPI and
        /// ST values. The three string parameters name the row columns to read for ST, and
        /// _DolarItemPedido selects the dollar column when it is 2. As a side effect, missing or
        /// non-numeric packing values in the rows are set to 1.
        /// </summary>
        public async Task<List<PedidoItemVisualizacao>> CarreagarItem(DataTable item, decimal _CasasDecimais, decimal _Dolar, string _CampoCalculoSTUnitario, int PediId, decimal _UsarNormal, decimal _UsaDolar, string _CampoCalculoST, string _CampoCalculoSTDolar, decimal _Percentual, decimal _DolarItemPedido, bool TemFuframa, Modulo.Visualizacoes.PedidoLayout Config)
        {
            TotaisPedido _Totais = new TotaisPedido();
            DataTable _Table = new DataTable();
            // PreparaGrade returns the number of grid entries and the grid table for the order;
            // the size breakdown is built only when that count is positive.
            var grdTotais = await _Totais.PreparaGrade(PediId);
            var qtdeGrade = grdTotais.Item1;
            _Table = grdTotais.Item2;
            var ListaitemPedido = new List<PedidoItemVisualizacao>();
            decimal precoQuantidade;
            foreach (var prod in item.AsEnumerable().ToList())
            {
                var itemPedido = new PedidoItemVisualizacao();
                itemPedido.Codigo = prod["prod_codigo"].ToString();
                itemPedido.Categoria = prod["prod_categoria"].ToString();
                itemPedido.LocaEstoque = prod["peit_loca_est"].ToString();
                itemPedido.Produto = prod["prod_descricao"].ToString();
                itemPedido.FotoUrl = prod["prfo_url"] is DBNull ? "" : prod["prfo_url"].ToString();
                itemPedido.ObservacaoItem = prod["peit_obs"].ToString();
                itemPedido.CodBarras = prod["prod_cod_barras"].ToString();
                itemPedido.ProdId = Convert.ToInt32(prod["prod_id"]);

                itemPedido.Medida = prod["medida"].ToString();
                itemPedido.Industria = prod["cont_nome_fantasia"].ToString();
                itemPedido.Marca = prod["prod_marca"].ToString();
                itemPedido.CodOriginal = prod["prod_codigo_original"].ToString();
                itemPedido.Cor = prod["peit_cor"].ToString();
                itemPedido.EmbUn = prod["peit_embalagem"].ToString();
                itemPedido.Unidade = prod["prod_unidade"].ToString();
                itemPedido.Embalagem = prod["prod_embalagem"].ToString();
                itemPedido.NCM = prod["prod_ncm"].ToString();
                itemPedido.Modelo = prod["prod_modelo"].ToString();
                itemPedido.Quantidade = prod["peit_qtde"].ToString();
                if (qtdeGrade > 0)
                {
                    var idItem = Convert.ToInt32(prod["peit_id"]);
                    var tamanho = "| ";
                    // Scans the whole grid table for each item and appends "size:qty" for the grid
                    // rows linked to this item, e.g. "| P:2 | M:3 | ".
                    foreach (var gradeItens in _Table.AsEnumerable())
                    {
                        if (Convert.ToInt32(gradeItens["pixg_peit_id"]) == idItem)
                        {
                            tamanho = tamanho + gradeItens["pixg_valor"]?.ToString() + ":" + gradeItens["pixg_qtde"]?.ToString() + " | ";
                        }
                    }
                    itemPedido.Tamanho = tamanho;
                }

                // The dollar-side price is the rate-converted dollar price times _UsarNormal; the
                // real-side price is the stored price times _UsaDolar. With option 83 and a rate
                // of 5, a price of 10 gives UnitReais "50,00".
                itemPedido.USS = (Convert.ToDecimal(prod["peit_preco_dolar"]) * _UsarNormal).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
                itemPedido.UnitReais = (Convert.ToDecimal(prod["peit_preco"]) * _UsaDolar).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
                itemPedido.UnitComImpostoReais = (Convert.ToDecimal(prod["preco_com_imposto"]) * _UsaDolar).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
                // Replaces the package text set above with the item's own packing, or "---" when
                // that is null.
                itemPedido.Embalagem = prod["peit_embalagem"] is DBNull ? "---" : prod["peit_embalagem"].ToString();
                itemPedido.Unidade = prod["prod_unidade"] is DBNull ? "---" : prod["prod_unidade"].ToString();
                itemPedido.TabelaReais = Convert.ToDecimal(prod["peit_preco_real"]).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));

                // correção para não retornar 0 nas embalagens
                if (prod["prod_embalagem"] is DBNull)
                    prod["prod_embalagem"] = 1;

                // A packing value that does not start with a digit or does not parse as a number
                // becomes 1.
                if (!VerificarNumero(prod["prod_embalagem"].ToString()) || !decimal.TryParse(prod["prod_embalagem"].ToString(), out _))
                    prod["prod_embalagem"] = 1;

                var precoTeste = prod["prod_embalagem"];

                // precoQuantidade is the divisor for the per-package price; zero maps to 1 so the
                // division cannot fail. Example: price 50 with packing 12 and 2 places gives
                // "4,17".
                if (Convert.ToDecimal(prod["prod_embalagem"]) == 0) precoQuantidade = 1;
                else precoQuantidade = Convert.ToDecimal(prod["prod_embalagem"]);


               
                // In dollar-table mode the per-package price starts from the dollar price,
                // otherwise from the stored price times the multiplier. The option is read again
                // for each row.
                if ((await Config.MostrarOpcao(83)).Equals("checked"))
                {
                    precoTeste = Convert.ToDecimal(prod["peit_preco_dolar"]) * _UsarNormal;
                }
                else
                {
                    precoTeste = Convert.ToDecimal(prod["peit_preco"]) * _UsaDolar;
                }

                itemPedido.PrecoEmbalagem = (Convert.ToDecimal(precoTeste) / precoQuantidade).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));

                // Without the Suframa flag IPI shows as zero; with it, IPI reais is quantity × the
                // per-unit IPI from the query × _Dolar.
                if (!TemFuframa)
                {
                    itemPedido.IPIPct = "0";
                    itemPedido.IPIReais = "0";
                }
                else
                {
                    itemPedido.IPIPct = Convert.ToDecimal(prod["peit_ipi_pct"]).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
                    itemPedido.IPIReais = (Convert.ToDecimal(prod["peit_qtde"]) * Convert.ToDecimal(prod["peit_ipi_sem_st"]) * _Dolar).ToString("N0" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
                }
                itemPedido.STpct = Convert.ToDecimal(prod["peit_st2"]).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
                var teste1 = Convert.ToDecimal(prod[_CampoCalculoSTUnitario]);
                // Unit ST comes from the SQL column chosen by VerificarIPISuframa, not from
                // IPIST's valor_st, and is multiplied by _Dolar and the quantity.
                itemPedido.STReais = ((Convert.ToDecimal(prod[_CampoCalculoSTUnitario])) * _Dolar * Convert.ToDecimal(prod["peit_qtde"])).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));

                itemPedido.Peso = (Convert.ToDecimal(prod["peit_qtde"]) * Convert.ToDecimal(prod["peit_peso"] == DBNull.Value ? 0 : prod["peit_peso"])).ToString("N3", CultureInfo.CreateSpecificCulture("pt-BR"));

                // Zero parts are removed and "#" separators become "+", e.g. "10#5" shows as
                // "10+5".
                itemPedido.DescAplicado = prod["peit_desconto"].ToString().Replace("+0", "").Replace("#", "+");

                itemPedido.DescontoUnitReais = Convert.ToDecimal(prod["peit_valor_desconto"]).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));

                // Built from the already formatted and rounded unit text, so this total is the
                // rounded unit × quantity.
                itemPedido.TotalUSS = (Convert.ToDecimal(itemPedido.USS) * Convert.ToDecimal(prod["peit_qtde"])).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
                
                // In conversion mode (_DolarItemPedido 2) the dollar ST column is used; otherwise
                // the gross-price column chosen by VerificarIPISuframa. The value is scaled by
                // _Percentual and the quantity.
                itemPedido.TotalImpostoUSS = (Convert.ToDecimal(_DolarItemPedido != 2 ? prod[_CampoCalculoST] : prod[_CampoCalculoSTDolar]) * _Percentual * Convert.ToDecimal(prod["peit_qtde"])).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
                itemPedido.TotalReais = (Convert.ToDecimal(itemPedido.UnitReais) * Convert.ToDecimal(prod["peit_qtde"])).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
                itemPedido.TotalImpostoReais = (Convert.ToDecimal(prod["preco_com_imposto"]) * _UsaDolar * Convert.ToDecimal(prod["peit_qtde"])).ToString("N" + _CasasDecimais.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
                // Items without a price table show "[NENHUMA]".
                itemPedido.tabelaPreco = prod["tapr_nome"] is DBNull ? "[NENHUMA]" : prod["tapr_nome"].ToString();

                ListaitemPedido.Add(itemPedido);
            }            
            return ListaitemPedido;
        }

        /// <summary>
        /// True only when the first character is a digit 0–9; an empty string gives false. "12 un"
        /// passes here but then fails decimal.TryParse in the caller.
        /// </summary>
        private bool VerificarNumero(string embalagem)
        {
            string pattern = @"^[0-9]";
            if (embalagem != string.Empty)
            {
                if (Regex.IsMatch(embalagem.Substring(0, 1), pattern)) return true;
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Maps the layout options to currency multipliers and returns (_UsaDolarReal,
        /// Multiplicador, _UsarNormal, _Dolar, symbol, culture, mode). Option 83 takes precedence
        /// over 84 when both are checked. With a rate of 5: option 83 gives (1, 5, 5, 5, mode 1),
        /// option 84 gives (5, 1, 1, 1, mode 2), and neither gives (1, 1, 5, 1, mode 0).
        /// </summary>
        public async Task<(decimal, decimal, decimal, decimal, string, string, decimal)> ConfiguracaoDolar(decimal _CotacaoDolar, int PediId, Modulo.Visualizacoes.PedidoLayout Config)
        {

            // configuração usar tabela de preço em dolar

            decimal Multiplicador = 1;
            decimal _UsaDolarReal = 1;
            decimal _UsarNormal;
            string _Simbolo = "US$";
            string _Cultura = "en-US";
            decimal _Dolar;
            decimal usarConversao;
            _Dolar = _CotacaoDolar;
            if ((await Config.MostrarOpcao(83)).Equals("checked"))
            {
                Multiplicador = _CotacaoDolar;
                usarConversao = 1;
                _UsarNormal = _CotacaoDolar;
                _Simbolo = "US$";
                _Cultura = "en-US";
                _Dolar = _CotacaoDolar;
            }
            else if ((await Config.MostrarOpcao(84)).Equals("checked")) // faz conversão de preco dólar para real
            {
                Multiplicador = 1;
                usarConversao = 2;
                _UsarNormal = 1;
                _UsaDolarReal = _CotacaoDolar;
                _Simbolo = "R$";
                _Cultura = "pt-BR";
                _Dolar = 1;
            }
            else
            {
                Multiplicador = 1;
                usarConversao = 0;
                _UsarNormal = _CotacaoDolar;
                _Dolar = 1;
                _Simbolo = "R$";
                _Cultura = "pt-BR";
            }

            return (_UsaDolarReal, Multiplicador, _UsarNormal, _Dolar, _Simbolo, _Cultura, usarConversao);
        }
        /// <summary>
        /// Formats the client's chained discount, whose parts are separated by "#", as the nonzero
        /// parts joined by " +". An empty chain stays "", and a chain of zeros gives "0". Example:
        /// "10#0#5" becomes "10 + 0 + 5", keeps "10 " and " 5", and returns "10  + 5 " with the
        /// pieces' spaces kept. DescontoEncadeado must not be null. Only
        /// ArgumentOutOfRangeException is caught, and it yields "".
        /// </summary>
        public string DescontoAplicado(Cliente cliente)
        {
            var descontoAplicado = "";
            try
            {
                if (cliente.DescontoEncadeado.Equals(""))
                {
                    descontoAplicado = "";
                } 
                else
                {
                    descontoAplicado = cliente.DescontoEncadeado.ToString().Replace("#", " + ");
                    // True when the chain ended with "#", which leaves an empty last part that the
                    // filter below drops.
                    if (descontoAplicado.Length - 3 == descontoAplicado.LastIndexOf(" + "))
                    {
                        var verOff = descontoAplicado.Split('+');
                        var novoDesconto = string.Empty;
                        foreach (var a in verOff)
                        {
                            var b = a.Trim();
                            if (b != "0" && b != "" && b != "0,00")
                            {
                                novoDesconto = novoDesconto + a + " +";
                            }
                        }
                        if (string.IsNullOrEmpty(novoDesconto))
                        {
                            descontoAplicado = "0";
                        }
                        else
                        {
                            // Removes the last character, the "+" added after the final kept part.
                            novoDesconto = novoDesconto.Remove(novoDesconto.Length - 1);
                            descontoAplicado = novoDesconto;
                        }
                    }
                    else
                    {
                        var verOff = descontoAplicado.Split('+');
                        var novoDesconto = string.Empty;
                        foreach (var a in verOff)
                        {
                            var b = a.Trim();

                            if (b != "0" && b != "" && b != "0,00")
                            {
                                novoDesconto = novoDesconto + a + " +";
                            }
                        }
                        if (string.IsNullOrEmpty(novoDesconto))
                        {
                            descontoAplicado = "0";
                        }
                        else
                        {
                            novoDesconto = novoDesconto.Remove(novoDesconto.Length - 1);
                            descontoAplicado = novoDesconto;
                        }
                    }
                }                               
            }
            catch (ArgumentOutOfRangeException)
            {
                descontoAplicado = "";
            }

            return descontoAplicado;
        }        
        /// <summary>
        /// Computes per-row tax values, writes them back into the table, and returns (IPI total, ST
        /// total) in display currency. IPI applies only when TemSuframa is set, and ST is taken on
        /// price plus IPI when STSobreIPI is set. Example with price 100, IPI 10% and ST 20%: both
        /// flags give 10/22/132, no STSobreIPI gives 10/20/130, and no TemSuframa gives 0/20/120.
        /// </summary>
        public (decimal, decimal) IPIST(DataTable _DvPedidoItem, bool TemSuframa, bool STSobreIPI, decimal _Dolar, decimal Percentual, int _CasasDecimais)
        {

            var _IpiReais = -1M;
            var _StReais = -1M;
            // Percentual is fixed at 1 here, so the ST total is scaled only by _Dolar.
            Percentual = 1;
            foreach (DataRow _item in _DvPedidoItem.AsEnumerable())
            {
                var _preco = Convert.ToDecimal(_item["peit_preco"]);
                var _valor_ipi = TemSuframa ? _preco * Convert.ToDecimal(_item["peit_ipi_pct"]) / 100 : 0;
                var _valor_st = 0M;
                if (STSobreIPI) { _valor_st = ((_preco + _valor_ipi) * Convert.ToDecimal(_item["peit_st2"]) / 100); }
                else { _valor_st = ((_preco) * Convert.ToDecimal(_item["peit_st2"]) / 100); }
                var _preco_com_imposto = _preco + _valor_st + _valor_ipi;
                _item["preco_bruto"] = _preco;
                _item["valor_ipi"] = _valor_ipi;
                _item["valor_st"] = _valor_st;
                _item["preco_com_imposto"] = _preco_com_imposto;
            }

            // Without Suframa, the IPI part is also removed from the SQL gross-price columns and
            // the IPI percentage is zeroed, so later readers of those columns see prices without
            // IPI. Example: a gross price of 130 with IPI 10 becomes 120.
            if (!TemSuframa)
            {
                _IpiReais = 0;
                foreach (DataRow _item in _DvPedidoItem.AsEnumerable())
                {
                    var peit_preco_ipi = Convert.ToDecimal(_item["peit_preco_ipi"]);
                    var peit_preco_bruto = Convert.ToDecimal(_item["peit_preco_bruto"]);
                    var peit_preco_bruto1 = Convert.ToDecimal(_item["peit_preco_bruto1"]);
                    var peit_preco_bruto_novo = peit_preco_bruto - peit_preco_ipi;
                    var peit_preco_bruto1_novo = peit_preco_bruto1 - peit_preco_ipi;
                    _item["peit_preco_ipi"] = 0;
                    _item["peit_preco_bruto"] = peit_preco_bruto_novo;
                    _item["peit_preco_bruto1"] = peit_preco_bruto1_novo;
                    _item["peit_ipi_pct"] = 0;
                }
            }
            else
            {
                _IpiReais = _DvPedidoItem.AsEnumerable().Select(l => (Convert.ToDecimal(l["valor_ipi"]) * Convert.ToDecimal(l["peit_qtde"]))).Sum();
            }

            // Each line's ST is rounded to the decimal places before summing, so the total matches
            // the sum of the rounded line values.
            _StReais = _DvPedidoItem.AsEnumerable().Select(l => (Math.Round(Convert.ToDecimal(l["valor_st"]) * Convert.ToDecimal(l["peit_qtde"]), _CasasDecimais))).Sum();

            _IpiReais = _IpiReais * _Dolar;
            _StReais = _StReais * Percentual * _Dolar;
            return (_IpiReais, _StReais);
        }
        /// <summary>
        /// Returns the row column names for unit ST, gross price, dollar ST and dollar gross price.
        /// The "1" variants, which include IPI in the ST base, are chosen only when ST-over-IPI is
        /// on and the client has the Suframa flag.
        /// </summary>
        public (string, string, string, string) VerificarIPISuframa(Cliente cliente, bool STSobreIPI)
        {
            string _CampoCalculoSTUnitario;
            string usr;
            string usrd;
            string usrBrutoDolar;
            if (STSobreIPI && cliente.ContSuframa)
            {
                _CampoCalculoSTUnitario = "peit_preco_st1";
                usr = "peit_preco_bruto1";
                usrd = "peit_preco_st1_dolar";
                usrBrutoDolar = "peit_preco_bruto1_dolar";
            }
            else
            {
                _CampoCalculoSTUnitario = "peit_preco_st";
                usr = "peit_preco_bruto";
                usrd = "peit_preco_st_dolar";
                usrBrutoDolar = "peit_preco_bruto_dolar";
            }
            return (_CampoCalculoSTUnitario, usr, usrd, usrBrutoDolar);
        }
    }
}

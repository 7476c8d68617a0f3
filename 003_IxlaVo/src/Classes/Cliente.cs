/*
 * Reads customer, order, carrier, installment, appointment and contact data from a database and
 * copies it into plain objects for display. Each method opens a Data object in a using block, sets
 * its Sql text and named parameters, and reads the result as a first row, a string, an integer or
 * a table. CarregarClientePedido, CarregarTelefone, CarregarVendendor, BuscaContato and the
 * Compromissos constructor write their results into the object's own fields. CarregarCliente is
 * the largest path: it loads the carrier, runs one wide order query, gets decimal places, items,
 * customer code and installments, and assembles a new Cliente. Compromissos checks agenda
 * permission, loads appointments in a date range and turns each one into a display entry in
 * Meetings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Data;
using DraroVio.AccessControl;
using DraroVio.Dados;
using Xamarin.Essentials;
using Xamarin.Forms;
using DraroVio.Dados.SQLite;
using DraroVio;
using DLToolkit.Forms.Controls;

namespace IxlaVo.Classes
{
    /// <summary>
    /// Holds one order's customer-side view and loads it. CarregarCliente returns a separate new
    /// Cliente, but it also writes IdFornecedor, Industria, IndustriaIE, PediTipo, Percentual,
    /// Acrescimo, Desconto and FreteValor onto the instance it is called on. Reusing an instance
    /// therefore carries those values between calls.
    /// </summary>
    public class Cliente
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Nome { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public string RazaoSocial { get; set; }
        public string NomeFantasia { get; set; }
        public string Endereco { get; set; }
        public string Complemento { get; set; }
        public string RG { get; set; }
        public string CNPJ { get; set; }
        public string InMu { get; set; }
        public string Telefone { get; set; }
        public string Telefone2 { get; set; }
        public string Whatsapp { get; set; }
        public string Fax { get; set; }
        public string EmailNfe { get; set; }
        public string InfoBancaria { get; set; }
        public string InfoComercial { get; set; }
        public string Comprador { get; set; }
        public string CompradorEmail { get; set; }
        public string InEs { get; set; }
        public string Suframa { get; set; }
        public string Status { get; set; }
        public string TelefoneAdd { get; set; }
        public string Obs { get; set; }
        public string DescontoEncadeado { get; set; }
        public string Codigo { get; set; }
        public bool ContSuframa { get; set; }
        /// <summary>
        /// CarregarCliente sets this to 1 when pedi_dolar is null or its text is exactly "0".
        /// Otherwise it holds the stored rate.
        /// </summary>
        public decimal CotacaoDolar { get; set; }
        /// <summary>
        /// Filled from CarregarCasasDecimais, which uses 2 when the query yields 0.
        /// </summary>
        public decimal CasasDecimais { get; set; }
        /// <summary>
        /// Stored as a fraction, not a percent: a pedi_percentual of 15 becomes 0.15.
        /// </summary>
        public decimal Percentual { get; set; }
        public decimal Acrescimo { get; set; }
        /// <summary>
        /// Stored negated: a pedi_desconto of 10 becomes -10.
        /// </summary>
        public decimal Desconto { get; set; }
        public decimal FreteValor { get; set; }
        public int IdFornecedor { get; set; }
        public string Industria { get; set; }
        public string IndustriaIE { get; set; }
        public string PediTipo { get; set; }
        /// <summary>
        /// CarregarCliente reads this from the object returned by
        /// PedidoItemVisualizacao.CarregarItemPedido. When true, the industry name, state
        /// registration and customer code become "VÁRIAS"/"VÁRIOS" placeholders.
        /// </summary>
        public bool VariasIndustrias { get; set; }
        public string CodCliente { get; set; }
        public int IdIndustria { get; set; }

        /// <summary>
        /// Created up front so CarregarCliente can call BuscarTransportadoraPedido on it and copy
        /// its Nome without a null check.
        /// </summary>
        public Transportadora transportadora { get; set; } = new Transportadora();

        /// <summary>
        /// Created up front because CarregarCliente writes cliente.pedido fields directly, one by
        /// one.
        /// </summary>
        public Pedido pedido { get; set; } = new Pedido();

        public TotalVisualizacao total { get; set; } = new TotalVisualizacao();
        public List<PedidoItemVisualizacao> PedidoItem { get; set; } = new List<PedidoItemVisualizacao>();
        public List<ParcelasRecebimento> ParcelasRecebimento { get; set; } = new List<ParcelasRecebimento>();
        /// <summary>
        /// Only assigned inside this class, by CarregarCliente from indu_logomarca. It is an empty
        /// string when that column is null.
        /// </summary>
        public string IndustriaLogo { get; private set; }
        public string EmailIndustria { get; internal set; }

        public Cliente() { }

        /// <summary>
        /// Returns the code the logged-in customer (UserSession.CustomerID) uses for the account
        /// and supplier of order PediId. The result is whatever GetString yields for the first
        /// matching value.
        /// </summary>
        public async Task<string> CodigoCliente(int PediId)
        {
            using (Data dados = new Data())
            {
                // The join pairs code rows with the order by both account (pedi_cont_id) and
                // supplier (pedi_forn_id), so a code kept for another supplier of the same account
                // is not picked.
                string strSql = "SELECT cxfo_codigo FROM cliente_x_fornecedor_codigo INNER JOIN pedido ON (cxfo_cclie_id=pedi_cont_id AND cxfo_cforn_id=pedi_forn_id) WHERE cxfo_clie_id=@cxfo_clie_id AND pedi_id=@pedi_id";

                dados.Sql = strSql;
                dados.AddParameter("@cxfo_clie_id", UserSession.CustomerID);
                dados.AddParameter("@pedi_id", PediId);

                return await dados.GetString();
            }
        }

        /// <summary>
        /// Loads the account id, corporate name and status of the account on order Pedi_id into
        /// this instance. It returns false and leaves the fields unchanged when the order has no
        /// matching account row.
        /// </summary>
        public async Task<bool> CarregarClientePedido(int Pedi_id)
        {
            using (Data dados = new Data())
            {
                dados.Sql = "SELECT p.pedi_id , c.cont_id , c.cont_razao_social , c.cont_status FROM pedido as p INNER JOIN conta AS c ON(p.pedi_cont_id = c.cont_id)" +
                            "WHERE p.pedi_id = @pedi_id ";
                dados.AddParameter("@pedi_id", Pedi_id);

                var retorno = await dados.GetFirstRow();
                if (retorno != null)
                {
                    Id = Convert.ToInt32(retorno["cont_id"]);
                    RazaoSocial = retorno["cont_razao_social"].ToString();
                    Status = retorno["cont_status"].ToString();

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Fills Telefone, Whatsapp and NomeFantasia of this instance from account cont_id, then
        /// returns the number to use for contact. WhatsApp is preferred, then the phone, else null.
        /// For example, an empty WhatsApp with a phone of "1133" returns "1133". A null column
        /// reads as "" because DBNull.ToString returns an empty string.
        /// </summary>
        public async Task<string> CarregarTelefone(int cont_id)
        {
            using (Data dados = new Data())
            {
                dados.Sql = "SELECT cont_telefone ,cont_telefone2, cont_whatsapp ,cont_nome_fantasia FROM conta WHERE cont_id = @cont_id ";
                dados.AddParameter("@cont_id", cont_id);
                var retorno = await dados.GetFirstRow();
                Telefone = retorno["cont_telefone"].ToString();
                Whatsapp = retorno["cont_whatsapp"].ToString();
                NomeFantasia = retorno["cont_nome_fantasia"].ToString();

                if (!string.IsNullOrEmpty(Whatsapp))
                {
                    return Whatsapp;
                }
                else if (!string.IsNullOrEmpty(Telefone))
                {
                    return Telefone;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Being async void, it returns to the caller at its first await and cannot be awaited.
        /// Nome is only assigned later, when the query finishes.
        /// </summary>
        public async void CarregarVendendor(int Clie_id)
        {
            using (Data dados = new Data())
            {
                // Clie_id is matched against cola_id in colaborador, so the name loaded is that
                // collaborator's.
                dados.Sql = "SELECT cola_nome FROM colaborador WHERE cola_id = @clie_id ";
                dados.AddParameter("@clie_id", Clie_id);
                var retorno = await dados.GetFirstRow();

                Nome = retorno["cola_nome"].ToString();

            }

        }

        /// <summary>
        /// Queries the logged-in customer's own cliente row and returns only its clie_fax value as
        /// text.
        /// </summary>
        public async Task<string> TelefoneClie()
        {
            using (Data dados = new Data())
            {
                dados.Sql = "SELECT clie_nome_fantasia,clie_razao_social, clie_cnpj_cpf, clie_website,clie_endereco,clie_numero,clie_bairro,clie_cidade,clie_cep,clie_uf,clie_fax FROM public.cliente ";
                // The first part ends with a space, so appending here yields "... public.cliente
                // WHERE clie_id=@clie_id".
                dados.Sql +=   "WHERE clie_id=@clie_id";
                dados.AddParameter("@clie_id", UserSession.CustomerID);
                var retorno = await dados.GetFirstRow();

                return retorno["clie_fax"].ToString();

            }

        }

        //Buscar Raio de Distância de Checkin
        public async Task<string> DistanciaCheckin()
        {
            using (Data dados = new Data())
            {
                // The radius is returned as stored text, with no parsing; a null column comes back
                // as "". Converting it to a number is left to the caller.
                dados.Sql = "SELECT clie_raio_permitir_checkin FROM public.cliente ";
                dados.Sql += "WHERE clie_id=@clie_id";
                dados.AddParameter("@clie_id", UserSession.CustomerID);
                var retorno = await dados.GetFirstRow();

                return retorno["clie_raio_permitir_checkin"].ToString();

            }

        }

        /// <summary>
        /// Returns the largest cont_casas_decimais among the accounts owning the products on the
        /// order's items. For example, items from accounts set to 3 and 4 give 4.
        /// </summary>
        public async Task<int> CarregarCasasDecimais(int IdPedido)
        {
            using (Data dados = new Data())
            {
                dados.Sql = @"SELECT max(cont_casas_decimais)
                      FROM conta
                      WHERE cont_id IN
                      (
                        SELECT prod_cont_id
                        FROM produto
                        INNER JOIN pedido_item on (prod_id = peit_prod_id)
                        INNER JOIN pedido on (pedi_id = peit_pedi_id)
                        WHERE pedi_id = @pedi_id
                      )";

                dados.AddParameter("@pedi_id", IdPedido);
                var retorno = await dados.GetInteger();

                // A result of 0 falls back to two decimal places, so 0 → 2 and 4 → 4.
                return retorno == 0 ? 2 : retorno;
            }
        }
        /// <summary>
        /// Builds a new Cliente for order PediId. The steps run in order: carrier name, one wide
        /// order row, customer/order/carrier fields, decimal places, discounts, items, customer
        /// code, industry placeholders, and finally installments. Fields set after the items call
        /// land on the object that call returns.
        /// </summary>
        public async Task<Cliente> CarregarCliente(int PediId)
        {
            var cliente = new Cliente();

            // Fills this instance's transportadora. Its Nome is copied into the result further
            // down, instead of using trans_razao_social from the main query.
            transportadora.BuscarTransportadoraPedido(PediId);


            using (Data dados = new Data())
            {


                // conta is joined three times under aliases: c is the order's account, t the
                // carrier and f the supplier (pedi_forn_id). Columns get clie_, trans_ and indu_
                // prefixes so one row can be read by name. The INNER JOIN on colaborador v means
                // an order whose ys_cola_id matches no collaborator yields no row.
                string intosql = "SELECT pedido.*,c.cont_suframa as cont_suframa, c.cont_endereco_entrega AS cont_endereco_entrega, c.cont_endereco_cobranca AS cont_endereco_cobranca, f.cont_casas_decimais AS casas_decimais, comprador.cola_email2 AS comprador_email, comprador.cola_nome as comprador_nome, v.cola_nome as vendedor_nome, " +
                                    "c.cont_razao_social as clie_razao_social, c.cont_nome_fantasia as clie_nome_fantasia, c.cont_endereco as clie_endereco, c.cont_complemento as clie_complemento, c.cont_rg as clie_rg, c.cont_numero as clie_numero, c.cont_bairro as clie_bairro, c.cont_cep as clie_cep, c.cont_cidade as clie_cidade, c.cont_uf as clie_uf, c.cont_pais as clie_pais,"+
                                    "c.cont_telefone2 as clie_telefone2 , pest_nome , c.cont_info_bancaria as clie_info_banc, c.cont_info_comercial as clie_info_com, c.cont_cnpj_cpf as clie_cnpj, c.cont_codigo as clie_codigo, c.cont_inscricao_estadual as clie_ie, c.cont_email as clie_email, c.cont_fax as clie_fax, c.cont_obs as clie_obs, c.cont_telefone as clie_telefone, c.cont_whatsapp as clie_whatsapp,c.cont_suframa as clie_suframa, c.cont_inscricao_municipal as clie_im, c.cont_email_nfe as clie_email_nfe, " +

                                    "f.cont_logomarca as indu_logomarca, f.cont_email as indu_email, f.cont_razao_social as indu_razao_social,f.cont_nome_fantasia as indu_nome_fantasia,f.cont_cnpj_cpf as indu_cnpj, f.cont_inscricao_estadual as indu_ie," +
                                    "t.cont_razao_social as trans_razao_social, t.cont_telefone as trans_telefone, t.cont_email as trans_email, t.cont_fax as trans_fax, t.cont_cnpj_cpf as trans_cnpj, t.cont_inscricao_estadual as trans_ie, t.cont_endereco as trans_endereco, t.cont_numero as trans_numero, t.cont_bairro as trans_bairro, t.cont_cep as trans_cep, t.cont_cidade as trans_cidade, t.cont_uf as trans_uf, t.cont_pais as trans_pais " +
                                    "FROM pedido" +
                                    "\nLEFT JOIN conta AS c ON (c.cont_id = pedi_cont_id)" +
                                    "\nLEFT JOIN conta AS t ON (t.cont_id= pedi_cont_id_transp)" +
                                    "\nLEFT JOIN conta AS f ON (f.cont_id= pedi_forn_id)" +
                                    "\nLEFT JOIN pedido_status ON (pedi_pest_id= pest_id)" +
                                    "\nINNER JOIN colaborador AS v ON (pedido.ys_cola_id = v.cola_id)" +
                                    "\nLEFT JOIN colaborador AS comprador ON (comprador.cola_id = pedi_cola_id) " +
                                    "WHERE pedi_id=@pedi_id";

                dados.Sql = intosql;
                dados.AddParameter("@pedi_id", PediId);

                // The single row is indexed directly by every assignment below.
                var _DvClienteFornecedor = await dados.GetFirstRow();


                /*Cliente*/
                cliente.RazaoSocial = _DvClienteFornecedor["clie_razao_social"].ToString();
                cliente.NomeFantasia = _DvClienteFornecedor["clie_nome_fantasia"].ToString();
                // Parts are joined with spaces, except a dash between district and postal code.
                // With fields E, N, B, C, Ci, U, P the result is "E N B-C Ci U P".
                cliente.Endereco = _DvClienteFornecedor["clie_endereco"].ToString() + " " + _DvClienteFornecedor["clie_numero"].ToString() + " " + _DvClienteFornecedor["clie_bairro"].ToString() + "-" + _DvClienteFornecedor["clie_cep"].ToString() + " " + _DvClienteFornecedor["clie_cidade"].ToString() + " " + _DvClienteFornecedor["clie_uf"].ToString() + " " + _DvClienteFornecedor["clie_pais"].ToString();
                cliente.Complemento = _DvClienteFornecedor["clie_complemento"].ToString();
                cliente.RG = _DvClienteFornecedor["clie_rg"].ToString();
                cliente.CNPJ = _DvClienteFornecedor["clie_cnpj"].ToString();
                cliente.Codigo = _DvClienteFornecedor["clie_codigo"].ToString();
                cliente.InMu = _DvClienteFornecedor["clie_im"].ToString();
                cliente.Telefone = _DvClienteFornecedor["clie_telefone"].ToString();
                cliente.Whatsapp = _DvClienteFornecedor["clie_whatsapp"].ToString();
                cliente.Fax = _DvClienteFornecedor["clie_fax"].ToString();
                cliente.EmailNfe = _DvClienteFornecedor["clie_email_nfe"].ToString();
                cliente.InfoBancaria = _DvClienteFornecedor["clie_info_banc"].ToString();
                cliente.InfoComercial = _DvClienteFornecedor["clie_info_com"].ToString();
                cliente.Comprador = _DvClienteFornecedor["comprador_nome"].ToString();
                cliente.CompradorEmail = _DvClienteFornecedor["comprador_email"].ToString();
                cliente.InEs = _DvClienteFornecedor["clie_ie"].ToString();
                cliente.Suframa = _DvClienteFornecedor["clie_suframa"].ToString();
                cliente.Email = _DvClienteFornecedor["clie_email"].ToString();
                cliente.TelefoneAdd = _DvClienteFornecedor["clie_telefone2"].ToString();
                cliente.Obs = _DvClienteFornecedor["clie_obs"].ToString();

                /*Pedido*/
                cliente.pedido.PediTipo = _DvClienteFornecedor["pedi_tipo"].ToString();
                cliente.pedido.Numero = _DvClienteFornecedor["pedi_id"].ToString();
                cliente.pedido.Status = _DvClienteFornecedor["pest_nome"].ToString();
                // Date columns become dd/MM/yyyy text, or an empty string when null, so the view
                // never sees a DateTime.
                cliente.pedido.DataEmissao = _DvClienteFornecedor["pedi_data_cadastro"] is DBNull ? string.Empty : Convert.ToDateTime(_DvClienteFornecedor["pedi_data_cadastro"]).ToString("dd/MM/yyyy");
                cliente.pedido.DataFatura = _DvClienteFornecedor["pedi_data_fatura"] is DBNull ? string.Empty : Convert.ToDateTime(_DvClienteFornecedor["pedi_data_fatura"]).ToString("dd/MM/yyyy");
                cliente.pedido.DataValidade = _DvClienteFornecedor["pedi_validade"] is DBNull ? string.Empty : Convert.ToDateTime(_DvClienteFornecedor["pedi_validade"]).ToString("dd/MM/yyyy");
                cliente.pedido.PrevisaoEntrega = _DvClienteFornecedor["pedi_previsao_entrega"] is DBNull ? string.Empty : Convert.ToDateTime(_DvClienteFornecedor["pedi_previsao_entrega"]).ToString("dd/MM/yyyy");
                cliente.pedido.CondiPag = _DvClienteFornecedor["pedi_condicao"].ToString();
                cliente.pedido.TipoFrete = _DvClienteFornecedor["pedi_frete"].ToString();
                cliente.pedido.Nota = _DvClienteFornecedor["pedi_nf"].ToString();
                cliente.pedido.OrdemCompra = _DvClienteFornecedor["pedi_ordem_compra"].ToString();
                cliente.pedido.NoIndustria = _DvClienteFornecedor["pedi_numero_representada"].ToString();
                cliente.pedido.Talao = _DvClienteFornecedor["pedi_numero_talao"].ToString();
                cliente.pedido.EndEntrega = _DvClienteFornecedor["pedi_endereco_entrega"].ToString();
                cliente.pedido.EndCobranca = _DvClienteFornecedor["pedi_endereco_cobranca"].ToString();
                cliente.pedido.Observacao = _DvClienteFornecedor["pedi_obs"].ToString();
                cliente.pedido.InfoDescarga = _DvClienteFornecedor["pedi_descarga_informacao"].ToString();
                // These columns come from LEFT JOINs or may be null; the DBNull checks make the
                // empty-string result explicit.
                cliente.pedido.Comprador = _DvClienteFornecedor["comprador_nome"] is DBNull ? string.Empty : _DvClienteFornecedor["comprador_nome"].ToString();
                cliente.pedido.Vendedor = _DvClienteFornecedor["vendedor_nome"] is DBNull ? string.Empty : _DvClienteFornecedor["vendedor_nome"].ToString();
                cliente.pedido.CodRastreio = _DvClienteFornecedor["pedi_rastreio_codigo"] is DBNull ? string.Empty : _DvClienteFornecedor["pedi_rastreio_codigo"].ToString();
                cliente.pedido.CnpjIndustria = _DvClienteFornecedor["indu_cnpj"] is DBNull ? string.Empty : _DvClienteFornecedor["indu_cnpj"].ToString();

                /*Transportadora*/
                cliente.transportadora.Nome = transportadora.Nome;
                cliente.transportadora.Telefone = _DvClienteFornecedor["trans_telefone"].ToString();
                cliente.transportadora.Email = _DvClienteFornecedor["trans_email"].ToString();
                cliente.transportadora.CNPJ = _DvClienteFornecedor["trans_cnpj"].ToString();
                cliente.transportadora.Fax = _DvClienteFornecedor["trans_fax"].ToString();
                cliente.transportadora.InEs = _DvClienteFornecedor["trans_ie"].ToString();
                // Here the dash sits between city and state instead: "E N B C Ci-U P".
                cliente.transportadora.End = _DvClienteFornecedor["trans_endereco"].ToString() + " " + _DvClienteFornecedor["trans_numero"].ToString() + " " + _DvClienteFornecedor["trans_bairro"].ToString() + " " + _DvClienteFornecedor["trans_cep"].ToString() + " " + _DvClienteFornecedor["trans_cidade"].ToString() + "-" + _DvClienteFornecedor["trans_uf"].ToString() + " " + _DvClienteFornecedor["trans_pais"].ToString();

                // Runs its own query with a fresh Data object, while the outer one stays open.
                cliente.CasasDecimais = await CarregarCasasDecimais(PediId);

                // Written to this instance, not to the returned cliente; a null supplier gives 0.
                IdFornecedor = Convert.ToInt32(_DvClienteFornecedor["pedi_forn_id"] is DBNull ? 0 : _DvClienteFornecedor["pedi_forn_id"]);


                // The default test compares text with "0" exactly. Null or "0" gives 1; any other
                // value is converted as stored.
                cliente.CotacaoDolar = Convert.ToDecimal((_DvClienteFornecedor["pedi_dolar"] is DBNull) || _DvClienteFornecedor["pedi_dolar"].ToString().Equals("0") ? 1 : _DvClienteFornecedor["pedi_dolar"]);

                // True whenever the account's SUFRAMA column has any text.
                cliente.ContSuframa = string.IsNullOrEmpty(_DvClienteFornecedor["cont_suframa"].ToString()) ? false : true;


                // Industria, IndustriaIE and PediTipo go onto this instance. The returned cliente
                // gets its own industry values further down.
                Industria = _DvClienteFornecedor["indu_nome_fantasia"].ToString();

                IndustriaIE = _DvClienteFornecedor["indu_ie"].ToString();

                PediTipo = Convert.ToString(_DvClienteFornecedor["pedi_tipo"]);

                cliente.DescontoEncadeado = _DvClienteFornecedor["pedi_desconto_encadeado"].ToString();

                // Convert.ToDecimal on DBNull throws InvalidCastException, and the empty catch
                // swallows it. Assignments after the failing one are skipped and keep this
                // instance's earlier values. For example, a null pedi_acrescimo leaves Acrescimo,
                // Desconto and FreteValor unchanged.
                try
                {
                    // pedi_percentual 12.5 becomes 0.125.
                    Percentual = (Convert.ToDecimal(_DvClienteFornecedor["pedi_percentual"]) / 100);
                    Acrescimo = Convert.ToDecimal(_DvClienteFornecedor["pedi_acrescimo"]);
                    Desconto = -Convert.ToDecimal(_DvClienteFornecedor["pedi_desconto"]);
                    FreteValor = Convert.ToDecimal(_DvClienteFornecedor["pedi_frete_valor"] is DBNull ? 0 : _DvClienteFornecedor["pedi_frete_valor"]);
                }
                catch (Exception)
                {
                }


                // Copied from this instance's fields. If the try block stopped early, the fields
                // it did not reach carry whatever this instance held before.
                cliente.Percentual = Percentual;
                cliente.Acrescimo = Acrescimo;
                cliente.Desconto = Desconto;
                cliente.FreteValor = FreteValor;
                cliente.CotacaoDolar = Convert.ToDecimal((_DvClienteFornecedor["pedi_dolar"] is DBNull) || _DvClienteFornecedor["pedi_dolar"].ToString().Equals("0") ? 1 : _DvClienteFornecedor["pedi_dolar"]);

                // The items call receives cliente and returns the object used from here on,
                // including VariasIndustrias.
                cliente = await new PedidoItemVisualizacao().CarregarItemPedido(PediId, cliente);

                var _VariasIndustrias = cliente.VariasIndustrias;

                // Loaded by a separate query, then replaced by "VÁRIOS" below when several
                // industries are present.
                cliente.CodCliente = await CodigoCliente(PediId);

                // Set on the result, unlike IdFornecedor above, which went to this instance; null
                // gives 0.
                cliente.IdIndustria = _DvClienteFornecedor["pedi_forn_id"] is DBNull ? 0 : Convert.ToInt32(_DvClienteFornecedor["pedi_forn_id"]);

                cliente.Industria = _VariasIndustrias ? "VÁRIAS" : _DvClienteFornecedor["indu_nome_fantasia"].ToString();
                cliente.IndustriaIE = _VariasIndustrias ? "VÁRIOS" : _DvClienteFornecedor["indu_ie"].ToString();
                cliente.CodCliente = _VariasIndustrias ? "VÁRIOS" : cliente.CodCliente;
                cliente.IndustriaLogo = _DvClienteFornecedor["indu_logomarca"] is DBNull ? "" : _DvClienteFornecedor["indu_logomarca"].ToString();


                // Reuses the same open Data object for the installment query and keeps only rows
                // with excluido=0.
                dados.Sql = "SELECT * FROM pedido_parcelas WHERE pepa_pedi_id=@pedi_id AND excluido=0";
                dados.AddParameter("@pedi_id", PediId);


                var _Parcelas = await dados.GetDataTable();

                // Maps each installment row. A null value becomes 0 and a null date becomes "".
                // PepaPago is "Sim" only when pepa_valor_recebido is non-null and non-zero: 150
                // gives "Sim", 0 or null gives "Não".
                cliente.ParcelasRecebimento = _Parcelas.AsEnumerable().Select(l => new ParcelasRecebimento
                {
                    PepaId = Convert.ToInt32(l["pepa_id"]),
                    PepaTipoDocumento = l["pepa_tipo_documento"] is DBNull ? "" : l["pepa_tipo_documento"].ToString(),
                    PepaValor = l["pepa_valor"] is DBNull ? 0 : Convert.ToDecimal(l["pepa_valor"]),
                    PepaPago = l["pepa_valor_recebido"] is DBNull ? "Não" : (Convert.ToDecimal(l["pepa_valor_recebido"]) == 0) ? "Não" : "Sim",
                    PepaVencimento = l["pepa_data"] is DBNull ? "" : Convert.ToDateTime(l["pepa_data"]).ToString("dd/MM/yyyy")
                }).ToList();

                return cliente;
            }

        }

    }

    /// <summary>
    /// A page holding the appointments between Inicio and Fim. The constructor starts loading them,
    /// and Meetings receives one display entry per appointment.
    /// </summary>
    public class Compromissos : ContentPage
    {
        /// <summary>
        /// An ObservableCollection, so a bound view sees each entry as it is added during loading.
        /// </summary>
        public ObservableCollection<AgendaModel> Meetings { get; set; }

        public DateTime EndTimes { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }

        /// <summary>
        /// Intermediate rows mapped straight from the query, before display labels are built.
        /// </summary>
        public List<AgendaModel> CamposAgenda { get; set; } = new List<AgendaModel>();

        public Compromissos(DateTime inicio, DateTime fim)

        {
            Meetings = new ObservableCollection<AgendaModel>();
            Inicio = inicio;
            Fim = fim;
            // PopularCompromissos is async void, so the constructor returns before loading ends.
            // Meetings starts empty and fills in later.
            PopularCompromissos(Inicio, Fim);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Checks read permission, builds the owner filter, loads appointments whose start falls in
        /// the range, then builds each display entry. Each entry needs one extra query for its
        /// owner name.
        /// </summary>
        public async void PopularCompromissos(DateTime inicio, DateTime fim)
        {
            using (DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
            {
                // Only the first value of the permission tuple for 72/1 is used. When it is false,
                // an alert is shown and Meetings stays empty.
                var (lerCondicao, _) = await User.CheckPermissionRestrict(72, 1);

                if (!lerCondicao)
                {
                    await DisplayAlert(AppInfo.Name, "Você não tem permissão para acessar Agenda.", "OK");

                    return;
                }

                // Only appointments owned by the ids from GetIdsAllowed(72, 2) are kept. The
                // returned text is placed inside IN (...) as is.
                string condicao = "agenda.ys_cola_id IN (" + await User.GetIdsAllowed(72, 2) + ")";

                string wherePrincipal;

                // A salesperson also sees appointments whose agen_cola_id_dst is the current user.
                // The @cola_id parameter is added only in this branch, matching the SQL that uses
                // it.
                if (await Vendedor.SouVendedor())
                {
                    wherePrincipal = " AND (" + condicao + " OR agen_cola_id_dst=@cola_id)";
                    dados.AddParameter("@cola_id", UserSession.UserID);
                }
                else
                {
                    wherePrincipal = " AND " + condicao;
                }

                // wherePrincipal starts with " AND", so it joins onto the date filter directly.
                dados.Sql = @"SELECT agen_titulo, agen_id, agen_cont_id, agen_repete, agen_dia_todo, agen_dia_todo, agen_status, cont_nome_fantasia, cola_nome, cola_telefone, agen_texto, agen_inicio, agen_termino, agen_cor, agen_tipo, agen_agen_id, agen_cola_id, agen_cont_id, cola_celular, agen_cola_id_dst, agti_nome, agen_agti_id
                              FROM agenda
                              LEFT JOIN conta ON(cont_id=agen_cont_id)
                              LEFT JOIN colaborador ON(cola_id=agen_cola_id)
                              LEFT JOIN agenda_tipo ON (agti_id=agen_agti_id)
                              WHERE agenda.excluido = 0 AND agen_inicio BETWEEN @agen_inicio AND @agen_fim" + wherePrincipal;

                // The start bound is truncated to midnight, and the end bound covers the whole
                // end day up to its last second.
                dados.AddParameter("@agen_inicio", inicio.Date);
                dados.AddParameter("@agen_fim", fim.Date.AddDays(1).AddSeconds(-1));

                var meetigns = await dados.GetDataTable();
                // Tipo prefers the agenda_tipo name and falls back to agen_tipo. Telefone uses
                // cola_telefone, else cola_celular. Null ids become 0. Start and end are parsed
                // back from their text form, and agen_cor is read as a hex color.
                CamposAgenda = meetigns.AsEnumerable().Select(l => new AgendaModel
                {
                    Tipo = l["agti_nome"] is DBNull ? l["agen_tipo"].ToString() : l["agti_nome"].ToString(),
                    TipoID = Convert.ToInt32(l["agen_agti_id"] is DBNull ? 0 : l["agen_agti_id"]),
                    ID = Convert.ToInt32(l["agen_id"]),
                    EventName = l["agen_titulo"].ToString(),
                    Titulo = l["agen_titulo"].ToString(),
                    EventDesc = l["agen_texto"].ToString(),
                    NomeCliente = l["cont_nome_fantasia"].ToString(),
                    ClienteId = Convert.ToInt32(l["agen_cont_id"] is DBNull ? 0 : l["agen_cont_id"]),
                    NomeContato = l["cola_nome"].ToString(),
                    ContatoId = Convert.ToInt32(l["agen_cola_id"] is DBNull ? 0 : l["agen_cola_id"]),
                    Telefone = (l["cola_telefone"] is DBNull ? l["cola_celular"] : l["cola_telefone"]).ToString(),
                    Repete = l["agen_repete"].ToString(),
                    Status = l["agen_status"].ToString(),
                    From = Convert.ToDateTime(l["agen_inicio"].ToString()),
                    To = Convert.ToDateTime(l["agen_termino"].ToString()),
                    color = Xamarin.Forms.Color.FromHex(l["agen_cor"].ToString()),
                    IdPai = Convert.ToInt32(l["agen_agen_id"] is DBNull ? 0 : l["agen_agen_id"]),
                    TituloDonoCompromissoID = Convert.ToInt32(l["agen_cola_id_dst"] is DBNull ? 0 : l["agen_cola_id_dst"]),
                    AllDay = Convert.ToBoolean(l["agen_dia_todo"])
                }).ToList();

                // Builds a fresh display item per row, copying fields and adding the label and
                // owner text. Telefone and IdPai are not copied onto it.
                foreach (var item in CamposAgenda)
                {
                    var meeting = new AgendaModel();
                    // The label always starts with type/title/text. The client line is added only
                    // when a client name exists.
                    meeting.EventName = item.Tipo + "\n" + item.EventName + "\n" + item.EventDesc;
                    if (!string.IsNullOrWhiteSpace(item.NomeCliente))
                    {
                        meeting.EventName = meeting.EventName + "\nCliente: " + item.NomeCliente;
                    }

                    // A contact line is added only with a non-blank contact name, and the phone is
                    // appended only when non-blank.
                    if (!string.IsNullOrWhiteSpace(item.NomeContato))
                    {
                        if (!string.IsNullOrWhiteSpace(item.Telefone))
                        {
                            meeting.EventName = meeting.EventName + "\nContato: " + item.NomeContato + "     Telefone: " + item.Telefone;
                        }
                        else
                        {
                            meeting.EventName = meeting.EventName + "\nContato: " + item.NomeContato;
                        }
                    }
                    else if (string.IsNullOrEmpty(meeting.EventName))
                    {
                        meeting.EventName = item.Tipo + "\n" + item.EventName + "\n" + item.EventDesc;
                    }
                    meeting.ID = item.ID;
                    meeting.Tipo = item.Tipo;
                    meeting.TipoID = item.TipoID;
                    meeting.NomeCliente = item.NomeCliente;
                    meeting.NomeContato = item.NomeContato;
                    meeting.ClienteId = item.ClienteId;
                    meeting.ContatoId = item.ContatoId;
                    meeting.From = item.From;
                    meeting.To = item.To;
                    meeting.color = item.color;
                    meeting.EventDesc = item.EventDesc;
                    meeting.Status = item.Status;
                    meeting.Repete = item.Repete;
                    meeting.AllDay = item.AllDay;
                    meeting.Titulo = item.Titulo;
                    meeting.TituloDonoCompromissoID = item.TituloDonoCompromissoID;

                    // Looks up the owner's name by agen_cola_id_dst among non-deleted
                    // collaborators. An id of 0 or a deleted owner gives no row.
                    dados.Sql = @"SELECT cola_nome
                              FROM colaborador
                              WHERE excluido = 0 AND cola_id=@agen_cola_id_dst";
                    dados.AddParameter("@agen_cola_id_dst", item.TituloDonoCompromissoID);

                    var buscaColaboradorAgenda = await dados.GetFirstRow();

                    string TituloAgendamento;

                    // Titles over 15 characters keep their first 14 plus "...". "Reunião
                    // trimestral" (18) becomes "Reunião trimes...", while a 15-character title is
                    // kept whole.
                    if (item.Titulo.Length > 15)
                    {
                        TituloAgendamento = (item.Titulo.Substring(0, 14) + "...");
                    }
                    else
                    {
                        TituloAgendamento = item.Titulo;
                    }

                    // With no owner row the name is a single space, so the length check below
                    // still works and the text ends in " -  ".
                    if (buscaColaboradorAgenda == null)
                    {
                        meeting.NomeDonoCompromisso = " ";
                    }
                    else
                    {
                        meeting.NomeDonoCompromisso = buscaColaboradorAgenda["cola_nome"].ToString();
                    }
                    string NomeDonoCompromisso;

                    // Same rule as the title: over 15 characters keeps 14 plus "...".
                    if (meeting.NomeDonoCompromisso.Length > 15)
                    {
                        NomeDonoCompromisso = (meeting.NomeDonoCompromisso.Substring(0, 14) + "...");
                    }
                    else
                    {
                        NomeDonoCompromisso = meeting.NomeDonoCompromisso;
                    }

                    // Produces "T - N", for example "Visita - Maria".
                    meeting.TituloDonoCompromisso = TituloAgendamento + " - " + NomeDonoCompromisso;

                    Meetings.Add(meeting);
                }
            }
        }
    }

    public class ContatoModel
    {

        public int Cola_id { get; set; }

        public string Cola_nome { get; set; }

        /// <summary>
        /// The value passed is compared with cola_cont_id, so it selects contacts of that account.
        /// The first non-deleted buyer contact (cola_tipo 'CONTATO', cola_comprador = 1) is loaded.
        /// The query has no ORDER BY, so which of several buyers comes first is decided by the
        /// database. It returns false and leaves the fields unchanged when none exists.
        /// </summary>
        public async Task<bool> BuscaContato(int PediId)

         {

            using (Data dados = new Data())
            {

                var strSql = "SELECT cola_id,cola_nome,cola_email2,cont_nome_fantasia  FROM colaborador INNER JOIN conta ON(cont_id= cola_cont_id) WHERE cola_tipo = 'CONTATO' AND cola_comprador = 1 AND colaborador.excluido = 0 AND cola_cont_id = @pedi_id ";

                dados.Sql = strSql;

                dados.AddParameter("@pedi_id", PediId);

                var retorno = await dados.GetFirstRow();

                if (retorno != null)
                {
                    Cola_id = Convert.ToInt32(retorno["cola_id"]);

                    Cola_nome = retorno["cola_nome"].ToString();

                    return true;
                }
                else
                {
                    return false;
                }

            }
        }

    }



}

/*
 * Loads an order print layout from the pedido_layout table and turns it into boolean show/hide
 * flags. Init decides which layout rows to read: those of a given supplier, those of the single
 * supplier of an order's products, or the shared default rows whose pela_forn_id is NULL. When no
 * default rows exist, Init first seeds them from pedido_opcoes. It caches the values in Opcoes
 * keyed by option id. MostrarOpcao reads one cached value as text and loads on first use,
 * CheckShow turns that text into true only for "checked", and Chek runs Init and then assigns the
 * flag properties from fixed option ids.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Modulo.Visualizacoes {
    /// <summary>
    /// IdFornecedor or IdPedido should be set before Init runs, because they decide which layout
    /// rows are read; the flag properties keep their default false until Chek assigns them.
    /// </summary>
    public class PedidoLayout {
        /// <summary>
        /// Chek fills these flags from option ids looked up in Opcoes; before it runs they read
        /// false.
        /// </summary>
        public bool Logo { get; set; }
        public bool RazaoSocial { get; set; }
        public bool Telefone { get; set; }
        public bool TelefoneCliente { get; set; }
        public bool NomeFantasia { get; set; }
        public bool Suframa { get; set; }
        public bool CodInd { get; set; }

        public bool Razao { get; set; }
        public bool Nome { get; set; }
        public bool Cnpj { get; set; }
        public bool CodigoCliente { get; set; }
        public bool Ende { get; set; }
        public bool IE { get; set; }
        public bool IM { get; set; }
        public bool Fax { get; set; }
        public bool Email { get; set; }
        public bool Comp { get; set; }
        public bool IB { get; set; }
        public bool ICCLiente { get; set; }
        public bool ObsCLiente { get; set; }
        public bool EmailC { get; set; }
        public bool TeleAdd { get; set; }
        public bool Whatsapp { get; set; }
        public bool EmailNfe { get; set; }
        public bool Indu { get; set; }
        public bool TabPreco { get; set; }
        public bool CPag { get; set; }
        public bool Status { get; set; }
        public bool Frete { get; set; }
        public bool Nota { get; set; }

        public bool Emissao { get; set; }
        public bool Validade { get; set; }

        public bool Fatura { get; set; }
        public bool Entrega { get; set; }
        public bool Ordem { get; set; }
        public bool NoIndu { get; set; }
        public bool Talao { get; set; }
        public bool IEIndu { get; set; }
        public bool TalaoPedido { get; set; }
        public bool EndEntrega { get; set; }
        public bool EndCobr { get; set; }

        public bool NomeTranporte { get; set; }
        public bool CnpjTranporte { get; set; }
        public bool TeleTrans { get; set; }
        public bool FaxTranporte { get; set; }
        public bool EmailTranporte { get; set; }
        public bool InEsTrans { get; set; }
        public bool EndTrans { get; set; }
        public bool DATotal { get; set; }
        public bool TSTotal { get; set; }
        public bool TotalDesconto { get; set; }
        public bool DolarCotacao { get; set; }
        public bool QtdTotalItems { get; set; }

        /// <summary>
        /// Mostrar peso total do produto
        /// </summary>
        public bool PesoTotal { get; set; }
        /// <summary>
        /// Mostrar peso liquido do produto
        /// </summary>
        public bool PesoLiTotal { get; set; }
        public bool TotalVolume { get; set; }
        public bool IPITotal { get; set; }
        public bool STTotal { get; set; }
        public bool FreteTotal { get; set; }
        public bool FinalTotal { get; set; }
        public bool TotalItens { get; set; }
        public bool AssinaturaVendedor { get; set; }

        public bool categoria { get; set; }
        public bool localizacaoEstoque { get; set; }

        public bool AssinaturaComprador { get; set; }


        public bool codigo { get; set; }
        public bool produto { get; set; }
        public bool codbar { get; set; }
        public bool medida { get; set; }
        public bool industria { get; set; }
        public bool marca { get; set; }
        public bool precoEmbalagem { get; set; }
        public bool codorig { get; set; }
        public bool cor { get; set; }
        public bool embun { get; set; }
        public bool embalagem { get; set; }
        public bool ncm { get; set; }
        public bool modelo { get; set; }
        public bool qtde { get; set; }
        public bool tabelaPrecoItem { get; set; }
        public bool us { get; set; }
        public bool preco { get; set; }
        public bool precoImposto { get; set; }
        public bool precoTabela { get; set; }
        public bool ipi { get; set; }
        public bool ipiReais { get; set; }
        public bool st { get; set; }
        public bool stReais { get; set; }
        public bool peso { get; set; }
        public bool descontoAplicado { get; set; }
        public bool desconto { get; set; }
        public bool dolar { get; set; }
        public bool totalDolar { get; set; }
        public bool total { get; set; }
        public bool totalImposto { get; set; }

        public bool obsPedido { get; set; }
        public bool infoDescarga { get; set; }

        /// <summary>
        /// Order whose products pick the supplier when IdFornecedor is 0; with both at 0, Init
        /// reads the shared default layout.
        /// </summary>
        public int IdPedido { get; set; }
        /// <summary>
        /// Supplier whose layout rows are read. A nonzero value takes priority over IdPedido in
        /// Init, and Init may also set it from the order's products.
        /// </summary>
        public int IdFornecedor { get; set; }
        /// <summary>
        /// Raw pedido_layout rows from the last Init; Opcoes is built from their pela_peop_id and
        /// pela_valor columns.
        /// </summary>
        public DataTable PedidoOpcoes { get; set; }
        /// <summary>
        /// Option id to stored value; null means not loaded yet, which makes MostrarOpcao call Init
        /// before reading.
        /// </summary>
        public Dictionary<int, object> Opcoes { get; set; }

        public bool Acrescimo { get; set; }
        public bool Desconto { get; set; }
        /// <summary>
        /// Pedido efetuado pelo funcionario:
        /// Atualmente usado para puxar o layout do fornecedor ou usar o default
        /// </summary>
        public PedidoLayout(int IdPedi = 0) {
            // With the default 0 and no IdFornecedor set afterwards, Init falls through to the
            // default layout rows.
            IdPedido = IdPedi;
        }

        public async Task Init(bool reinit = false) {
            // Clearing first means that if the reload fails before the dictionary is rebuilt,
            // Opcoes stays null and the next MostrarOpcao call tries Init again instead of using
            // old values.
            if (reinit) {
                Opcoes = null;
            }
            using (Data Dados = new Data()) {
                // A supplier-specific layout wins; when that supplier has no rows, the shared
                // default rows (pela_forn_id NULL) are used, and this branch does not seed them.
                if (IdFornecedor != 0) {
                    Dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id=@pela_forn_id";
                    Dados.AddParameter("@pela_forn_id", IdFornecedor);
                    PedidoOpcoes = await Dados.GetDataTable();
                    if (PedidoOpcoes.Rows.Count == 0) {
                        Dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id IS NULL";
                        PedidoOpcoes = await Dados.GetDataTable();
                    }
                } else {
                    // No supplier and no order, so the default rows are read directly.
                    if (IdPedido == 0) {
                        Dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id IS NULL";
                        PedidoOpcoes = await Dados.GetDataTable();
                    } else {
                        // Grouping by the product's prod_cont_id gives one row per distinct
                        // supplier among the order's items; for example items from suppliers 4, 4
                        // and 7 give two rows.
                        Dados.Sql = @"SELECT prod_cont_id
                                    FROM pedido_item
                                    INNER JOIN produto ON prod_id = peit_prod_id
                                    WHERE peit_pedi_id=@pedi_id
                                    GROUP BY prod_cont_id";
                        Dados.AddParameter("@pedi_id", IdPedido);
                        DataTable ids = await Dados.GetDataTable();
                        // Only an order whose products all share one supplier uses that supplier's
                        // layout; an order with no items or with several suppliers goes to the
                        // else branch and uses the default rows.
                        if (ids.Rows.Count == 1) {
                            // Kept on the instance, so later Init calls take the supplier branch
                            // directly and skip the order lookup.
                            IdFornecedor = System.Convert.ToInt32(ids.Rows[0]["prod_cont_id"]);
                            Dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id=@pela_forn_id";
                            Dados.AddParameter("@pela_forn_id", IdFornecedor);
                            PedidoOpcoes = await Dados.GetDataTable();
                            if (PedidoOpcoes.Rows.Count == 0) {
                                Dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id IS NULL";
                                PedidoOpcoes = await Dados.GetDataTable();
                                // No default rows exist either: each pedido_opcoes option with
                                // excluido=0 is copied as a default row with its peop_default
                                // value, pela_forn_id NULL and ys_cola_id 2, then the defaults are
                                // read again.
                                if (PedidoOpcoes.Rows.Count == 0) {
                                    Dados.Sql = @"INSERT INTO pedido_layout(ys_cola_id, pela_forn_id, pela_peop_id, pela_valor)
                              SELECT 2, null as forn_id, peop_id, peop_default FROM public.pedido_opcoes WHERE excluido=0";
                                    // If the insert reports failure, PedidoOpcoes keeps the empty
                                    // table and Opcoes ends up empty, so every option reads as
                                    // unchecked.
                                    if (await Dados.ExecuteQuery()) {
                                        Dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id IS NULL";
                                        PedidoOpcoes = await Dados.GetDataTable();
                                    }
                                }
                            }
                        } else {
                            // Same default lookup and seeding as above, used when the order has
                            // zero or several suppliers.
                            Dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id IS NULL";
                            PedidoOpcoes = await Dados.GetDataTable();
                            if (PedidoOpcoes.Rows.Count == 0) {
                                Dados.Sql = @"INSERT INTO pedido_layout(ys_cola_id, pela_forn_id, pela_peop_id, pela_valor)
                              SELECT 2, null as forn_id, peop_id, peop_default FROM public.pedido_opcoes WHERE excluido=0";
                                if (await Dados.ExecuteQuery()) {
                                    Dados.Sql = "SELECT * FROM pedido_layout WHERE pela_forn_id IS NULL";
                                    PedidoOpcoes = await Dados.GetDataTable();
                                }
                            }
                        }
                    }
                }
            }
            // Rebuilt from scratch on every Init. Dictionary.Add throws on a repeated
            // pela_peop_id, so the rows are expected to hold one value per option.
            Opcoes = new Dictionary<int, object>();
            foreach(DataRow row in PedidoOpcoes.Rows) {
                Opcoes.Add(System.Convert.ToInt32(row["pela_peop_id"]), row["pela_valor"]);
            }
        }
        /// <summary>
        /// Reloads the layout, then sets each flag from its option id; the carrier flags are
        /// assigned a second time at the end with the same ids.
        /// </summary>
        public async void Chek() {
            // Loads once here so that each CheckShow below finds Opcoes filled and does not query
            // again.
            await Init();
            // Each flag is true only when its option's stored value is the text "checked"; for
            // example Opcoes[2] = "checked" makes Logo true, while a missing id 2 or any other
            // text makes it false.
            Logo = await CheckShow(2);
            RazaoSocial = await CheckShow(5);
            Telefone = await CheckShow(73);
            TelefoneCliente = await CheckShow(29);
            Suframa = await CheckShow(69);
            CodInd = await CheckShow(24);
            Razao = await CheckShow(6);
            NomeFantasia = await CheckShow(7);
            Cnpj = await CheckShow(26);
            CodigoCliente = await CheckShow(103);
            Ende = await CheckShow(25);
            IE = await CheckShow(27);
            IM = await CheckShow(69);
            Fax = await CheckShow(31);
            Email = await CheckShow(30);
            Comp = await CheckShow(88);
            IB = await CheckShow(104);
            ICCLiente = await CheckShow(105);
            ObsCLiente = await CheckShow(33);
            EmailC = await CheckShow(115);
            TeleAdd = await CheckShow(32);
            Whatsapp = await CheckShow(125);
            EmailNfe = await CheckShow(88);
            obsPedido = await CheckShow(111);
            infoDescarga = await CheckShow(120);
            Indu = await CheckShow(9);
            TabPreco = await CheckShow(93);
            CPag = await CheckShow(35);
            Status = await CheckShow(70);
            Frete = await CheckShow(10);
            Nota = await CheckShow(89);
            Emissao = await CheckShow(11);
            Validade = await CheckShow(117);
            Fatura = await CheckShow(12);
            Entrega = await CheckShow(34);
            Ordem = await CheckShow(36);
            NoIndu = await CheckShow(37);
            Talao = await CheckShow(38);
            IEIndu = await CheckShow(116);
            EndEntrega = await CheckShow(39);
            EndCobr = await CheckShow(40);
            Nome = await CheckShow(13);
            CnpjTranporte = await CheckShow(43);
            TeleTrans = await CheckShow(41);
            FaxTranporte = await CheckShow(41);
            EmailTranporte = await CheckShow(14);
            InEsTrans = await CheckShow(44);
            EndTrans = await CheckShow(45);
            DATotal = await CheckShow(87);
            Acrescimo = await CheckShow(118);
            Desconto = await CheckShow(119);
            TSTotal = await CheckShow(76);
            TotalDesconto = await CheckShow(114);
            DolarCotacao = await CheckShow(85);
            QtdTotalItems = await CheckShow(58);
            PesoTotal = await CheckShow(61);
            PesoLiTotal = await CheckShow(102);
            TotalVolume = await CheckShow(95);
            IPITotal = await CheckShow(59);
            STTotal = await CheckShow(60);
            FreteTotal = await CheckShow(68);
            FinalTotal = await CheckShow(23);
            TotalItens = await CheckShow(125);
            AssinaturaComprador = await CheckShow(64);
            AssinaturaVendedor = await CheckShow(65);
            categoria = await CheckShow(130);
            localizacaoEstoque = await CheckShow(123);
            codigo = await CheckShow(15);
            produto = await CheckShow(16);
            codbar = await CheckShow(57);
            medida = await CheckShow(106);
            industria = await CheckShow(90);
            precoEmbalagem = await CheckShow(124);
            marca = await CheckShow(99);
            codorig = await CheckShow(100);
            cor = await CheckShow(17);
            embun = await CheckShow(71);
            embalagem = await CheckShow(122);
            ncm = await CheckShow(107);
            modelo = await CheckShow(108);
            qtde = await CheckShow(47);
            tabelaPrecoItem = await CheckShow(126);
            us = await CheckShow(78);
            preco = await CheckShow(48);
            precoImposto = await CheckShow(49);
            precoTabela = await CheckShow(50);
            ipi = await CheckShow(52);
            ipiReais = await CheckShow(53);
            st = await CheckShow(54);
            stReais = await CheckShow(55);
            peso = await CheckShow(56);
            descontoAplicado = await CheckShow(92);
            desconto = await CheckShow(113);
            dolar = await CheckShow(80);
            totalDolar = await CheckShow(81);
            total = await CheckShow(51);
            totalImposto = await CheckShow(49);

            // The carrier flags are set from the same option ids used above for Nome and the
            // carrier fields.
            NomeTranporte = await CheckShow(13);
            CnpjTranporte = await CheckShow(43);
            TeleTrans = await CheckShow(41);
            FaxTranporte = await CheckShow(41);
            EmailTranporte = await CheckShow(14);
            InEsTrans = await CheckShow(44);
            EndTrans = await CheckShow(45);

        }
        /// <summary>
        /// Exact, case-sensitive comparison with "checked"; the "" returned for a missing option
        /// gives false.
        /// </summary>
        private async Task<bool> CheckShow(int id) {
            return (await MostrarOpcao(id)).Equals("checked");
        }
        /// <summary>
        /// Returns the option's stored value as text, calling Init first when Opcoes is null.
        /// </summary>
        public async Task<string> MostrarOpcao(int OpcaoId) {
            if (Opcoes == null)
                await Init();
            string result = "";
            try {
                // A missing id, or any other exception such as a null entry, leaves result as ""
                // instead of propagating; a DBNull value also converts to "".
                result = Opcoes[OpcaoId].ToString();
            } catch (KeyNotFoundException) {
                //Erro caso não ache a coluna dessa opcao, nesse caso não existe escolha, entao sera retornamdo ""
            } catch(System.Exception) {

            }
            return result;
        }
    }
}

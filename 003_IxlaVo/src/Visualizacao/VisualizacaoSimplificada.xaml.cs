/*
 * Builds a plain-text receipt for one order when the page first appears, and lets the user share
 * that text. OnAppearing loads the order's item rows, which are joined with product, showcase,
 * basket and grade data. It fills the header fields from those rows, reads the store's trade name
 * for the session schema, and appends one Label per receipt line to the stack layout. The Label
 * fields it assigns are read back by the share handler, which joins their texts and passes them to
 * the platform share sheet. FirstOpen stops the layout from being rebuilt on later appearances.
 */
using System;
using System.Data;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;
using DraroVio.UI;

namespace IxlaVo.Visualizacao
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisualizacaoSimplificada : ContentPage
    {
        /// <summary>
        /// Totals and buyer data that OnAppearing fills from the query rows and prints on the
        /// receipt.
        /// </summary>
        public decimal _QtdeItens = 0;
        public decimal _TotalPago = 0;
        public decimal _Troco = 0;
        public decimal Frete = 0;
        public decimal Desconto = 0;

        public string _Schema = "";
        public string _HashInformado = "";
        public string WhatsApp = "";
        public string NumeroPedido = "";
        public string FormaPagamento = "";
        public string NomeComprador = "";
        public string CpfCNPJComprador = "";
        public string Cep = "";
        public string Endereco = "";
        public string Uf = "";
        public string Cidade = "";
        public string Numero = "";
        public string Complemento = "";
        public string Bairro = "";
        public string NomeFantasia = "";
        private Label titulo;
        public DateTime DataFinalizacao;
        private Label subtitulo;
        private Label titulo2;
        private Label numeroPedido;
        private Label emitidoEm;
        private Label impressoEm;
        private Label detalhesDoPedido;
        private Label[] Lb_clubs;
        private Label linha;
        private Label taxaEntrega;
        private Label desconto;
        private Label troco;
        private Label total;
        private Label linha2;
        private Label wpp;
        private Label cliente;
        private Label obsPedido;
        private Label cep;
        private Label end;
        private Label rodape;

        private int  IdPedido { get; set; }
        /// <summary>
        /// Item subtotal plus Frete minus Desconto, computed in OnAppearing.
        /// </summary>
        public        decimal              TotalCesta { get; set; }
        /// <summary>
        /// Cleared only after a successful build, so the receipt is built once per page instance.
        /// </summary>
        private       bool                 FirstOpen = true;

        /// <summary>
        /// Keeps the order id for OnAppearing and adds a secondary toolbar item whose click shares
        /// the receipt text.
        /// </summary>
        public VisualizacaoSimplificada(int idPedido)
        {
            InitializeComponent();
            IdPedido = idPedido;

            ToolbarItem tbi_Compartilhar = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Priority = 0 };
            tbi_Compartilhar.IconImageSource = FontAwesome.Get("\uF1E0", Color.White);
            tbi_Compartilhar.Clicked += TbiCompartilhar_Clicked;
            ToolbarItems.Add(tbi_Compartilhar);
        }

        async void TbiCompartilhar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Rebuilds the receipt in display order from the label fields. The order note, CEP
                // and address labels are not part of the shared text. The fields are assigned only
                // by OnAppearing, so any exception raised here, such as from a label that has not
                // been assigned, is shown in an alert with its message.
                var Texto = titulo.Text + "\n" 
                            + subtitulo.Text                   + "\n" 
                            + titulo2.Text                     + "\n\n" 
                            + numeroPedido.Text                + "\n" 
                            + emitidoEm.Text                   + "\n" 
                            + impressoEm.Text                  + "\n\n" 
                            + detalhesDoPedido.Text            + "\n\n";

                foreach (Label l in Lb_clubs)
                {
                    // Item labels already end with a newline, so they are appended with no
                    // separator.
                    Texto += l.Text;
                }
                Texto += "\n" 
                         + linha.Text                             + "\n" 
                         + taxaEntrega.Text                       + "\n" 
                         + desconto.Text                          + "\n" 
                         + troco.Text                             + "\n" 
                         + total.Text                             + "\n" 
                         + linha2.Text                            + "\n" 
                         + wpp.Text                               +"\n" 
                         + cliente.Text                           +"\n\n" 
                         + rodape.Text;
        
                // Xamarin.Essentials opens the system share dialog with the joined text.
                await Share.RequestAsync(new ShareTextRequest
                {
                    Title = "Compartilhando Pedido",
                    Text  = Texto
                });
            }
            catch (Exception ex)
            {
                await DisplayAlert("", ex.Message.ToString(), "ok");
            }
        }

        protected override async void OnAppearing()
        {
            if (FirstOpen)
            {
                using (Data Dados = new Data())
                {
                    // Returns one row per order item, or one row per grade row with positive
                    // quantity for items that have them. qtde takes pixg_qtde when a grade row
                    // matched and peit_qtde otherwise. An item with grade rows of 1 and 2 gives
                    // two rows, with qtde 1 and 2, each priced at peit_preco. The basket join is
                    // LEFT, so its columns may be DBNull.
                    Dados.Sql = @"SELECT *,(CASE WHEN pixg_qtde > 0 THEN pixg_qtde ELSE peit_qtde END) AS qtde
                        FROM pedido

                        INNER JOIN pedido_item ON peit_pedi_id=pedi_id
                        INNER JOIN produto ON prod_id=peit_prod_id
                        INNER JOIN vitrine ON vitr_id=pedi_vitr_id
                        LEFT JOIN vitrine_cesta ON vice_id=pedi_vice_id
                        LEFT JOIN pedido_item_x_grade ON pixg_peit_id=peit_id AND pixg_qtde>0
                      WHERE pedi_id=@pedi_id";
                    Dados.AddParameter("@pedi_id", IdPedido);
                    var dt = await Dados.GetDataTable();
                    // An order with no item rows has nothing to show; the header below reads the first row.
                    if (dt.Rows.Count == 0)
                        return;

                    // The early return above leaves FirstOpen true, so an empty order is queried
                    // again on each appearance. Every row overwrites the same header fields, which
                    // keeps the last row's basket values. NumeroPedido is always read from the
                    // first row.
                    foreach (var dr in dt.AsEnumerable())
                    {
                        NumeroPedido =  dt.Rows[0]["pedi_id"].ToString();
                        FormaPagamento = dr["vice_forma_pagamento"].ToString();
                        // Troco, frete and desconto become 0 when their basket column is DBNull,
                        // and a missing finalization date falls back to the current time. The
                        // string fields use DBNull.ToString(), which gives an empty string.
                        _Troco = Convert.ToDecimal(dr["vice_pagamento_troco"] is DBNull ? 0 : dr["vice_pagamento_troco"]);
                        Frete = Convert.ToDecimal(dr["vice_frete"] is DBNull ? 0 : dr["vice_frete"]);
                        Desconto = Convert.ToDecimal(dr["vice_desconto"] is DBNull ? 0 : dr["vice_desconto"]);
                        NomeComprador = dr["vice_nome"]?.ToString();
                        CpfCNPJComprador = dr["vice_cnpj_cpf"].ToString();
                        DataFinalizacao = dr["vice_data_finalizacao"] is DBNull ? DateTime.Now : Convert.ToDateTime(dr["vice_data_finalizacao"]);
                        WhatsApp = dr["vice_whatsapp"].ToString();
                        Cep = dr["vice_endereco_cep"].ToString();
                        Endereco = dr["vice_endereco"].ToString();
                        Uf = dr["vice_endereco_uf"].ToString();
                        Cidade = dr["vice_endereco_cidade"].ToString();
                        Numero =  dr["vice_endereco_numero"].ToString();
                        Complemento = dr["vice_endereco_complemento"].ToString();
                        Bairro = dr["vice_endereco_bairro"].ToString();
                    }
                    // Projects each row into a receipt line. ValorTotal is price times qtde, so
                    // 12.50 with qtde 2 gives 25.00.
                    var produtos = dt.AsEnumerable().Select(l => new {
                        Codigo = l["prod_codigo"],
                        Descricao = l["prod_descricao"],
                        ValorUnitario = l["peit_preco"],
                        Quantidade = l["qtde"],
                        ValorTotal = (Convert.ToDecimal(l["peit_preco"]) * Convert.ToDecimal(l["qtde"])),
                        Unidade = l["prod_unidade"],
                        Cor = l["peit_cor"],
                        Grade = l["pixg_valor"],
                        Obs = l["peit_obs"],
                    }).ToList();

                    // Counts quantity across all rows, so grade rows of 1 and 2 add up to 3.
                    _QtdeItens = produtos.Sum(l => Convert.ToDecimal(l.Quantidade));

                    // Item subtotal plus delivery fee minus discount. Items of 25.00 and 10.00
                    // with Frete 5 and Desconto 3 give 37.00.
                    TotalCesta = produtos.Sum(l => Convert.ToDecimal(l.Quantidade) * Convert.ToDecimal(l.ValorUnitario))  + Frete - Desconto;

                    // Reuses the same Data instance to read the store row matching the session
                    // schema. Its trade name becomes the upper-case subtitle.
                    Dados.Sql = "SELECT * FROM public.cliente WHERE clie_schema=@clie_schema";
                    Dados.AddParameter("@clie_schema", UserSession.Schema);
                    var x = await Dados.GetFirstRow();

                    NomeFantasia = x["clie_nome_fantasia"].ToString().ToUpper();

                    // Each label goes onto the stack in receipt order and is also kept in a field,
                    // so the share handler can rebuild the same text.
                    titulo = new Label();
                    titulo.Text = "======== SV.VITRINE ========";
                    titulo.Margin = new Thickness(0, 20, 0, 10);
                    titulo.HorizontalTextAlignment = TextAlignment.Center;
                    stack.Children.Add(titulo);

                    subtitulo = new Label();
                    subtitulo.Text = NomeFantasia;
                    subtitulo.HorizontalTextAlignment = TextAlignment.Center;
                    stack.Children.Add(subtitulo);

                    titulo2 = new Label();
                    titulo2.Text = "==========================";
                    titulo2.HorizontalTextAlignment = TextAlignment.Center;
                    stack.Children.Add(titulo2);

                    numeroPedido = new Label();
                    numeroPedido.Margin = new Thickness(10, 10, 0, 0);
                    // The delivery type is taken from the first row, like the order number.
                    numeroPedido.Text = "PEDIDO N. " + NumeroPedido + " - " + dt.Rows[0]["vice_tipo_entrega"].ToString();
                    stack.Children.Add(numeroPedido);

                    emitidoEm = new Label();
                    emitidoEm.Text = "EMITIDO EM " + DataFinalizacao.ToString();
                    emitidoEm.Margin = new Thickness(10, 0, 0, 0);
                    stack.Children.Add(emitidoEm);

                    impressoEm = new Label();
                    impressoEm.Text = "IMPRESSO EM " + DateTime.Now.ToString();
                    impressoEm.Margin = new Thickness(10, 0, 0, 0);
                    stack.Children.Add(impressoEm);

                    detalhesDoPedido = new Label();
                    detalhesDoPedido.Margin = new Thickness(10, 10, 0, 10);
                    detalhesDoPedido.Text = "**** DETALHES DO PEDIDO ****";
                    stack.Children.Add(detalhesDoPedido);

                    // One label per item row, filled in query order through the cont index.
                    Lb_clubs = new Label[produtos.Count];

                    int cont = 0;
                    foreach (var pd in produtos)
                    {
                        Label L_clubs = new Label();
                        // Shows the quantity, the bracketed code and the description, then
                        // quantity times unit price and the line total. Both amounts use the "C"
                        // format, the current culture's currency format.
                        L_clubs.Text = pd.Quantidade?.ToString() + " x  [" + pd.Codigo?.ToString() + "] " + pd.Descricao.ToString().ToUpper() + " | (" + pd.Quantidade?.ToString() + " x " + Convert.ToDecimal(pd.ValorUnitario).ToString("C") + ") = " + pd.ValorTotal.ToString("C");
                        L_clubs.Margin = new Thickness(10, 0, 0, 0);

                        // A DBNull color, grade value or note gives an empty string here, so its
                        // extra line is skipped. This covers items with no grade row from the LEFT
                        // JOIN.
                        if (!pd.Cor.ToString().Trim().Equals(""))
                        {
                            L_clubs.Text = L_clubs.Text + "\n--> VARIAÇÃO: " + pd.Cor.ToString().ToUpper() + " | ";
                        }

                        if (!pd.Grade.ToString().Trim().Equals(""))
                        {
                            L_clubs.Text = L_clubs.Text + "\nTAMANHO: " + pd.Grade.ToString().ToUpper() + " | ";
                        }

                        if (!pd.Obs.ToString().Trim().Equals(""))
                        {
                            L_clubs.Text = L_clubs.Text + "\nOBS: ****" + pd.Obs.ToString().ToUpper() + "****";
                        }

                        // This trailing newline separates items in the shared text.
                        L_clubs.Text += "\n";
                        Lb_clubs[cont] = L_clubs;
                        cont++;
                    }

                    foreach (Label c in Lb_clubs)
                    {
                        stack.Children.Add(c);
                    }

                    linha = new Label();
                    linha.Margin = new Thickness(10, 10, 0, 0);
                    linha.Text = "==================================";
                    stack.Children.Add(linha);

                    taxaEntrega = new Label();
                    taxaEntrega.Text = "TAXA ENTREGA: R$ " + Frete.ToString("C");
                    taxaEntrega.Margin = new Thickness(10, 0, 0, 0);
                    stack.Children.Add(taxaEntrega);

                    desconto = new Label();
                    desconto.Text = "DESCONTO: R$ " + Desconto.ToString("C");
                    desconto.Margin = new Thickness(10, 0, 0, 0);
                    stack.Children.Add(desconto);

                    troco = new Label();
                    troco.Text = "TROCO: R$ " + _Troco.ToString("C");
                    troco.Margin = new Thickness(10, 0, 0, 0);
                    stack.Children.Add(troco);

                    total = new Label();
                    // TotalCesta already includes the delivery fee and the discount, so this line
                    // prints the final amount with the payment method.
                    total.Text = "TOTAL: " + TotalCesta.ToString("C") + " - PAGAMENTO: " + FormaPagamento.ToUpper();
                    total.Margin = new Thickness(10, 0, 0, 0);
                    stack.Children.Add(total);

                    linha2 = new Label();
                    linha2.Text = "==================================";
                    linha2.Margin = new Thickness(10, 0, 0, 0);
                    stack.Children.Add(linha2);

                    wpp = new Label();
                    wpp.Text = "WHATSAPP: " + WhatsApp;
                    wpp.Margin = new Thickness(10, 0, 0, 0);
                    stack.Children.Add(wpp);

                    cliente = new Label();
                    cliente.Text = "CLIENTE: " + NomeComprador.ToUpper();
                    cliente.Margin = new Thickness(10, 0, 0, 0);
                    stack.Children.Add(cliente);

                    // The order note, CEP and address lines are added only when their value is
                    // non-empty. A DBNull column reads as empty, so it is skipped.
                    if (!dt.Rows[0]["pedi_obs"].ToString().Equals(""))
                    {
                        obsPedido = new Label();
                        obsPedido.Text = "OBS DO PEDIDO: *** " + dt.Rows[0]["pedi_obs"].ToString() + "***";
                        obsPedido.Margin = new Thickness(10, 0, 0, 0);
                        stack.Children.Add(obsPedido);
                    }

                    if (!Cep.Equals(""))
                    {
                        cep = new Label();
                        cep.Text = "CEP: " + Cep;
                        cep.Margin = new Thickness(10, 0, 0, 0);
                        stack.Children.Add(cep);
                    }

                    if (!Endereco.Equals(""))
                    {
                        end = new Label();
                        // Joins street, number, neighbourhood and complement. Empty parts still
                        // leave their separators in place.
                        end.Text = "ENDEREÇO: " + Endereco + ", " + Numero + " - " + Bairro + ", " + Complemento;
                        end.Margin = new Thickness(10, 0, 0, 0);
                        stack.Children.Add(end);
                    }

                    rodape = new Label();
                    rodape.Margin = new Thickness(10, 10, 0, 0);
                    rodape.Text = "USE O SV.VITRINE E IMPULSIONE O RELACIONAMENTOS COM SEUS CLIENTES.";
                    stack.Children.Add(rodape);
                }

                // Set after the build so later appearances don't append a second copy of the
                // receipt to the stack.
                FirstOpen = false;
            }
        }
    }
}

/*
 * Keeps a sale's cart (Items) and payments (Parcelas) in observable collections and mirrors their
 * changes into SQLite tables through the Data helper. Adding the first product creates a draft
 * order and a billing row. After that, each new item or payment is inserted and given back its row
 * id, quantity edits update that row, and every total refresh writes the cart value to the billing
 * row. CarregarPedido sets carregandoPedido while it fills the collections from the database, so
 * the collection and property handlers skip writes for rows that already exist. Expandir and
 * Contrair animate the height of layMain and show or hide the Cobrar and Limpar buttons; Pagina
 * must be set before the methods that use it.
 */
using Acr.UserDialogs;
using IxlaVo.Classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Form;

namespace IxlaVo.Modulo.Controles
{
    public partial class VendaResumo : ContentView
    {

        public enum TiposVenda
        {
            Comum            = 0,
            Recarga          = 1
        }

        /// <summary>
        /// True from Expandir until Contrair. It makes both methods return early on a repeated call
        /// and decides what the tap and AdicionarProduto do.
        /// </summary>
        public bool expandido;
        /// <summary>
        /// Collapsed height, taken once from layMain.HeightRequest on the first Expandir while it
        /// is still 0. Contrair animates back to it, and its expandido guard means it never runs
        /// before this is captured.
        /// </summary>
        double alturaLayout;
        /// <summary>
        /// Set only inside CarregarPedido. While true, it blocks item inserts, quantity updates,
        /// the billing-value update and draft-order creation.
        /// </summary>
        bool carregandoPedido;

        /// <summary>
        /// Replaced by a new empty VendaParcela on every single Parcelas add, before the id check.
        /// So after a load it is an empty instance, and after a new payment it is that same payment
        /// object, with DataPagamento set to now.
        /// </summary>
        public VendaParcela Transacao { get; set; }

        public ObservableCollection<VendaItem> Items { get; set; } = new ObservableCollection<VendaItem>();

        public ObservableCollection<VendaParcela> Parcelas { get; set; } = new ObservableCollection<VendaParcela>();

        /// <summary>
        /// Raised after a quantity change is saved, with the VendaItem as sender and null event
        /// args.
        /// </summary>
        public event EventHandler QuantidadeMudou;

        /// <summary>
        /// Scratch value for CarregarPedido. Only the two card texts change it, so other rows take
        /// whatever value it last held.
        /// </summary>
        public TipoPagamento tipo { get; set; }

        public VendaNova Pagina { get; set; }
        public decimal ValorTotal { get => Items.Sum(x => x.Quantidade * x.ValorUnitario); }
        public TiposVenda TipoVenda { get; set; }
        public decimal ValorDescontoPercentual { get; set; } = 0;
        /// <summary>
        /// Example: ValorTotal 200 with ValorDescontoPercentual 10 gives a discount of 20 and 180
        /// here.
        /// </summary>
        public decimal ValorTotalComDesconto { get => ValorTotal - ValorDoDesconto; }
        public decimal ValorDoDesconto { get => ValorTotal * (ValorDescontoPercentual / 100); }

        /// <summary>
        /// Continuing the example, with one payment of 50 the amount still due is 130. It is
        /// computed on each read and is not stored.
        /// </summary>
        public decimal ValorAPagar { get => ValorTotalComDesconto - ValorPago; }
        public decimal ValorPago { get => Parcelas.Sum(x => x.ValorPago); }
        public int IdCliente { get; set; }
        public string CpfCliente { get; set; }
        public int IdPedido { get; set; }
        public bool IsExpandindoOuContraindo { get; set; }
        public TipoPagamento TipoPagamento { get; set; }
        /// <summary>
        /// Pagina is still null here and the cart is empty, so the blocking Wait on
        /// RepopularTotais(false) only sets the labels to zero, with no query and no animation.
        /// </summary>
        public VendaResumo()
        {
            InitializeComponent();
            ocultarBotoes();
            this.RepopularTotais(false).Wait();
            // Totals are refreshed on every change, including Clear. A database write happens only
            // for a single-item Add outside loading, and collapsing happens only on Remove.
            Items.CollectionChanged += async (sender, e) =>
            {
                await RepopularTotais(true);
                if(!carregandoPedido)
                {
                    using (Data dados = new Data())
                    {
                        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                        {
                            if (e.NewItems.Count == 1)
                            {
                                VendaItem item = (VendaItem)e.NewItems[0];

                                // Items loaded from the database already carry their row id, so
                                // they are not inserted again.
                                if (item.IdPedidoItem > 0)
                                    return;

                                // An item without a product id is kept in memory only.
                                if (item.IdProduto == 0)
                                    return;

                                try
                                {
                                    await dados.BeginTransaction();

                                    // The same unit price goes into both peit_preco and
                                    // peit_preco_real.
                                    dados.Sql = @"INSERT INTO pedido_item(peit_pedi_id,peit_prod_id,peit_preco,peit_qtde,peit_preco_real,ys_cola_id)
                                    VALUES (@peit_pedi_id,@peit_prod_id,@peit_preco,@peit_qtde,@peit_preco_real,@ys_cola_id)";
                                    dados.AddParameter("@peit_pedi_id", IdPedido);
                                    dados.AddParameter("@peit_prod_id", item.IdProduto);
                                    dados.AddParameter("@peit_preco", item.ValorUnitario);
                                    dados.AddParameter("@peit_qtde", item.Quantidade);
                                    dados.AddParameter("@peit_preco_real", item.ValorUnitario);
                                    dados.AddParameter("@ys_cola_id", UserSession.UserID);
                                    await dados.ExecuteQuery();

                                    // last_insert_rowid is read inside the same transaction,
                                    // before commit, so it returns this insert's id. Storing it on
                                    // the item lets VendaItem_PropertyChanged update the right row
                                    // later.
                                    dados.Sql = "SELECT last_insert_rowid()";
                                    item.IdPedidoItem = await dados.GetInteger();

                                    dados.CommitTransaction();
                                }
                                catch
                                {
                                    dados.RollbackTransaction();
                                    throw;
                                }
                            }
                        }
                        else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                        {
                            // When the last item is removed, the panel collapses. Clear raises
                            // Reset rather than Remove, so it does not reach this branch.
                            if(Items.Count == 0)
                            {
                                await this.Contrair();
                            }
                        }
                    }
                }
            };
            // This handler does not check carregandoPedido. Loaded payments are skipped by their
            // positive IdPedidoParcela instead.
            Parcelas.CollectionChanged += async (sender, e) =>
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    if (e.NewItems.Count == 1)
                    {
                        Transacao = new VendaParcela();

                        VendaParcela parcela = (VendaParcela)e.NewItems[0];

                        if (parcela.IdPedidoParcela > 0)
                            return;

                        // Turns the enum into the stored text. Any type other than the two cards
                        // and Dinheiro is saved as "Boleto". CarregarPedido maps only the two card
                        // texts back.
                        string tipoPagamento = String.Empty;
                        if (parcela.Tipo == TipoPagamento.CartaoCredito)
                        {
                            tipoPagamento = "Cartão de Crédito";
                        }
                        else if (parcela.Tipo == TipoPagamento.CartaoDebito)
                        {
                            tipoPagamento = "Cartão de Débito";
                        }
                        else if (parcela.Tipo == TipoPagamento.Dinheiro)
                        {
                            tipoPagamento = "Dinheiro";
                        }
                        else
                        {
                            tipoPagamento = "Boleto";
                        }

                        using (Data dados = new Data())
                        {
                            try
                            {
                                await dados.BeginTransaction();
                                dados.Sql = @"INSERT INTO pedido_parcelas(pepa_pedi_id,pepa_data,pepa_valor,pepa_tipo_documento,pepa_numero_documento,pepa_valor_recebido,pepa_data_recebimento,pepa_status,pepa_cv_number,ys_cola_id)
                                            VALUES (@pepa_pedi_id,@pepa_data,@pepa_valor,@pepa_tipo_documento,@pepa_numero_documento,@pepa_valor_recebido,@pepa_data_recebimento,@pepa_status,@pepa_cv_number,@ys_cola_id)";
                                dados.AddParameter("@pepa_pedi_id", IdPedido);
                                // Payments are written as already received: status "PG", received
                                // value equal to the value, and both dates set to now.
                                dados.AddParameter("@pepa_data", DateTime.Now);
                                dados.AddParameter("@pepa_valor", parcela.ValorPago);
                                dados.AddParameter("@pepa_tipo_documento", tipoPagamento);
                                // A null document number or cv number is stored as DBNull so the
                                // column gets SQL NULL.
                                dados.AddParameter("@pepa_numero_documento", parcela.NumeroDocumento != null ? (object)parcela.NumeroDocumento : DBNull.Value);
                                dados.AddParameter("@pepa_valor_recebido", parcela.ValorPago);
                                dados.AddParameter("@pepa_data_recebimento", DateTime.Now);
                                dados.AddParameter("@pepa_status", "PG");
                                dados.AddParameter("@pepa_cv_number", parcela.CvNumber != null ? (object)parcela.CvNumber : DBNull.Value);
                                dados.AddParameter("@ys_cola_id", UserSession.UserID);
                                await dados.ExecuteQuery();

                                // The id is written back to the parcela so a later pass through
                                // this handler returns early for it.
                                dados.Sql = "SELECT last_insert_rowid()";
                                parcela.IdPedidoParcela = await dados.GetInteger();

                                Transacao = parcela;
                                Transacao.DataPagamento = DateTime.Now;

                                dados.CommitTransaction();
                            }
                            catch
                            {
                                dados.RollbackTransaction();
                                throw;
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Starts with FinalizarCompra to empty both collections, then loads the order's lines
        /// joined to product and order and skips orders whose excluido is 1. The payments with
        /// excluido 0 are loaded only if at least one line was found. The finally block clears the
        /// loading flag even when a query or conversion throws.
        /// </summary>
        public async Task CarregarPedido(int idPedido)
        {
            try
            {
                carregandoPedido = true;

                // A non-positive id leaves the current IdPedido in place, but the queries below
                // still filter on the passed value.
                if (idPedido > 0)
                    this.IdPedido = idPedido;

                // carregandoPedido is already true, so the Clear inside FinalizarCompra only
                // zeroes the labels and does not write 0 to the billing row.
                await this.FinalizarCompra();

                using (Data dados = new Data())
                {
                    
                    dados.Sql = @"SELECT peit_id,peit_prod_id,peit_qtde,peit_preco,prod_descricao,pedi_cont_id 
                            FROM pedido_item
                            INNER JOIN produto ON (prod_id=peit_prod_id)
                            INNER JOIN pedido ON (pedi_id=peit_pedi_id)
                            WHERE pedi_id=@pedi_id AND pedido.excluido != 1";
                    dados.AddParameter("@pedi_id", idPedido);
                    DataTable result = await dados.GetDataTable();

                    if (result.Rows.Count > 0)
                    {
                        this.IdPedido = idPedido;
                        // An order without a contact gets IdCliente 0.
                        this.IdCliente = result.Rows[0]["pedi_cont_id"] is DBNull ? 0 : Convert.ToInt32(result.Rows[0]["pedi_cont_id"]);

                        foreach (var row in result.AsEnumerable())
                        {
                            VendaItem item = new VendaItem()
                            {
                                IdPedidoItem = Convert.ToInt32(row["peit_id"]),
                                IdProduto = Convert.ToInt32(row["peit_prod_id"]),
                                Quantidade = Convert.ToDecimal(row["peit_qtde"]),
                                ValorUnitario = Convert.ToDecimal(row["peit_preco"]),
                                NomeProduto = Convert.ToString(row["prod_descricao"]),
                                Colecao = this.Items,
                                Resumo = this
                            };

                            // Subscribed before Add so that later quantity edits are saved. During
                            // the load itself the flag makes the handler do nothing.
                            item.PropertyChanged += VendaItem_PropertyChanged;

                            this.Items.Add(item);
                        }

                        dados.Sql = @"SELECT pepa_id,pepa_data,pepa_valor,pepa_tipo_documento,pepa_numero_documento
                                    FROM pedido_parcelas
                                    WHERE pepa_pedi_id=@pepa_pedi_id AND excluido=0";
                        dados.AddParameter("@pepa_pedi_id", idPedido);
                        DataTable resultParcelas = await dados.GetDataTable();

                        foreach (var row in resultParcelas.AsEnumerable())
                        {
                            // Only the two card texts set tipo. Every other text keeps the value
                            // tipo already had.
                            switch (row["pepa_tipo_documento"].ToString())
                            {
                                case "Cartão de Crédito":
                                    tipo = TipoPagamento.CartaoCredito;
                                    break;
                                case "Cartão de Débito":
                                    tipo = TipoPagamento.CartaoDebito;
                                    break;
                            }

                            VendaParcela parcela = new VendaParcela()
                            {
                                IdPedidoParcela = Convert.ToInt32(row["pepa_id"]),
                                NumeroDocumento = row["pepa_numero_documento"].ToString(),
                                Tipo = tipo,
                                ValorPago = Convert.ToDecimal(row["pepa_valor"]),
                                DataPagamento = Convert.ToDateTime(row["pepa_data"])
                            };

                            Parcelas.Add(parcela);
                        }
                    }
                }
            }
            finally
            {
                carregandoPedido = false;
            }
        }

        /// <summary>
        /// Animates from the collapsed height to 110 in 16 ms steps over 250 ms, and fades the
        /// buttons in from the finish callback. Animate does not wait for the animation, so the
        /// finally block sets expandido as soon as it has started.
        /// </summary>
        public async Task Expandir()
        {
            if (expandido)
                return;

            try
            {
                IsExpandindoOuContraindo = true;

                if (alturaLayout == 0)
                    alturaLayout = layMain.HeightRequest;

                double height = 110;

                layMain.Animate("anim1", x =>
                {
                    layMain.HeightRequest = x;
                }, alturaLayout, height, 16, 250, Easing.BounceOut, async (x, y) =>{
                    await mostrarBotoes();
                }, null);
            }
            finally
            {
                expandido = true;
                IsExpandindoOuContraindo = false;
            }
        }

        /// <summary>
        /// Runs from the current height back to alturaLayout. The buttons are hidden right away
        /// instead of after the animation, and expandido is cleared at once.
        /// </summary>
        public async Task Contrair()
        {
            if (!expandido)
                return;
            try
            {
                IsExpandindoOuContraindo = true;

                double currentHeight = layMain.HeightRequest;


                layMain.Animate("anim2", x =>
                {
                    layMain.HeightRequest = x;
                }, currentHeight, alturaLayout, 16, 250, Easing.CubicOut, null, null);

                ocultarBotoes();
            }
            finally
            {
                expandido = false;
                IsExpandindoOuContraindo = false;
            }
        }

        /// <summary>
        /// With an empty cart it only shows an alert. Otherwise it pops the current page off this
        /// view's navigation stack.
        /// </summary>
        public async Task Cobrar()
        {
            if (Items.Count == 0)
            {
                await Pagina.DisplayAlert(AppInfo.Name, "Adicione um produto antes de Cobrar.", "Entendi");
                return;
            }

            await Navigation.PopAsync();           
        }

        async Task mostrarBotoes()
        {
            // The buttons become visible at opacity 0 so the fade starts from transparent instead
            // of showing them fully opaque first.
            btnCobrar.Opacity = 0;
            btnLimpar.Opacity = 0;

            btnCobrar.IsVisible = true;
            btnLimpar.IsVisible = true;

            await Task.WhenAll(
                    
                    btnCobrar.FadeTo(1, 250),
                    btnLimpar.FadeTo(1, 250)
                );
        }

        void ocultarBotoes()
        {
            btnCobrar.IsVisible = false;
            btnLimpar.IsVisible = false;
        }

        /// <summary>
        /// Collapses the panel, creates the draft order if none exists yet, then either adds Qtde
        /// to the existing line for that product or appends a new line. The Items handler then
        /// inserts the new line using IdPedido, which is why the order must exist first.
        /// </summary>
        public async Task AdicionarProduto(string nomeProduto, int IdProduto, decimal Preco, decimal Qtde = 1)
        {
            if (this.expandido)
            {
                await this.Contrair();
            }

            // A draft is created only for the first product of a cart that has no order yet and is
            // not being loaded.
            if(this.Items.Count == 0 && this.IdPedido == 0 && !carregandoPedido)
            {
                //Cria Pedido em Rascunho
                using (var dados = new Data())
                {
                    try
                    {
                        await dados.BeginTransaction();

                        dados.Sql = @"INSERT INTO pedido(pedi_rascunho,pedi_origem,pedi_tipo,pedi_geo_latitude,pedi_geo_longitude,pedi_comissao_padrao,
                                     ys_cola_id,excluido,pedi_bloqueado) 
                                VALUES (@pedi_rascunho,@pedi_origem,@pedi_tipo,@pedi_geo_latitude,@pedi_geo_longitude,100,
                                     @ys_cola_id,@excluido, @pedi_bloqueado)";
                        dados.AddParameter("@pedi_rascunho", true);
                        dados.AddParameter("@pedi_origem", "Vitrine");
                        dados.AddParameter("@pedi_tipo", "Orçamento");
                        dados.AddParameter("@pedi_geo_latitude", DBNull.Value);
                        dados.AddParameter("@pedi_geo_longitude", DBNull.Value);
                        dados.AddParameter("@ys_cola_id", UserSession.UserID);
                        dados.AddParameter("@excluido", 3);
                        dados.AddParameter("@pedi_bloqueado", false);
                        await dados.ExecuteQuery();

                        dados.Sql = "SELECT last_insert_rowid()";
                        int IdPedido;
                        // The new order id goes to Pagina.Page.RegistroId, the local and IdPedido
                        // in one chained assignment. Pagina and Pagina.Page must be non-null here.
                        this.IdPedido = Pagina.Page.RegistroId = IdPedido = await dados.GetInteger();

                        Pagina.Page.Operacao = FormOperacao.Incluir;

                        // The billing row starts at 0 with status "NC". RepopularTotais overwrites
                        // pefa_valor with the cart total after each change.
                        dados.Sql = @"INSERT INTO pedido_faturamento
                                    (
                                      pefa_pedi_id,
                                      pefa_data,
                                      pefa_valor,
                                      pefa_status,
                                      ys_cola_id
                                    )
                                    VALUES (
                                      @pefa_pedi_id,
                                      @pefa_data,
                                      @pefa_valor,
                                      @pefa_status,
                                      @ys_cola_id
                                    )";
                        dados.AddParameter("@pefa_pedi_id", this.IdPedido);
                        dados.AddParameter("@pefa_data", DateTime.Now);
                        dados.AddParameter("@pefa_valor", 0M);
                        dados.AddParameter("@pefa_status", "NC");
                        dados.AddParameter("@ys_cola_id", UserSession.UserID);
                        await dados.ExecuteQuery();


                        dados.CommitTransaction();

                    }
                    catch
                    {
                        dados.RollbackTransaction();
                        throw;
                    }
                }
            }
           
            // For a product already in the cart, the Preco and nomeProduto arguments are ignored
            // and only the quantity grows, for example from 2 to 3 with Qtde 1. The collection
            // does not change, so totals are refreshed explicitly.
            if (Items.Where(x => x.IdProduto == IdProduto).Count() > 0)
            {
                Items.Where(x => x.IdProduto == IdProduto).First().Quantidade += Qtde;
                await this.RepopularTotais(true);
            }
            else
            {
                VendaItem item = new VendaItem()
                {
                    NomeProduto = nomeProduto,
                    IdProduto = IdProduto,
                    ValorUnitario = Preco,
                    Quantidade = Qtde,
                    Colecao = this.Items,
                    Resumo = this
                };

                item.PropertyChanged += VendaItem_PropertyChanged;

                this.Items.Add(item);
            }
        }

        /// <summary>
        /// Saves the new quantity to the line row found by IdPedidoItem, then raises
        /// QuantidadeMudou. Only the Quantidade property is handled, and nothing happens during a
        /// load.
        /// </summary>
        private async void VendaItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Quantidade" && !carregandoPedido)
            {
                VendaItem item = (VendaItem)sender;

                using (Data dados = new Data())
                {

                    dados.Sql = @"UPDATE pedido_item SET peit_qtde=@peit_qtde WHERE peit_id=@peit_id";
                    dados.AddParameter("@peit_qtde", item.Quantidade);
                    dados.AddParameter("@peit_id", item.IdPedidoItem);
                    await dados.ExecuteQuery();

                }

                this.QuantidadeMudou?.Invoke(item, null);
            }
        }

        /// <summary>
        /// Totals are computed from Items without the discount. For example, 2 × 10.50 plus 1 × 4
        /// gives quantity "3" and value 25 formatted with the current culture's currency. Both go
        /// to the page (when present) and to the labels; the value is also written to the billing
        /// row once an order exists and no load is running, and an optional pulse animation
        /// follows.
        /// </summary>
        public async Task RepopularTotais(bool animar = true)
        {
            decimal totalItems = Items.Select(x => x.Quantidade).Sum();

            if (Pagina != null && Pagina.Page != null)
            {
                Pagina.Page.QtdeItens = totalItems.ToString("G");
                Pagina.Page.ValorTotal = Items.Select(x => (x.ValorUnitario * x.Quantidade)).Sum().ToString("C");
            }

            lblQtdeTotal.Text = totalItems.ToString("G");
            lblValorTotal.Text = Items.Select(x => (x.ValorUnitario * x.Quantidade)).Sum().ToString("C");

            if (IdPedido > 0 && !carregandoPedido)
            {
                using (Data dados = new Data())
                {
                    dados.Sql = @"UPDATE pedido_faturamento SET pefa_valor=@pefa_valor WHERE pefa_pedi_id=@pefa_pedi_id";
                    dados.AddParameter("@pefa_valor", this.ValorTotal);
                    dados.AddParameter("@pefa_pedi_id", IdPedido);
                    await dados.ExecuteQuery();
                }
            }

            // Scales the cart icon and the value to 1.5 over 200 ms, then back to 1 over another
            // 200 ms.
            if (animar)
            {
                await Task.WhenAll(
                    layCarrinho.ScaleTo(1.5, 200, Easing.CubicIn),
                    lblValorTotal.ScaleTo(1.5, 200, Easing.CubicIn)
                );

                await Task.WhenAll(
                    layCarrinho.ScaleTo(1, 200, Easing.CubicOut),
                    lblValorTotal.ScaleTo(1, 200, Easing.CubicOut)
                );
            }
        }

        /// <summary>
        /// Clearing Items runs the Items handler, which does not delete any rows. Outside a load,
        /// though, it writes 0 to the billing row of the current IdPedido, and IdPedido itself is
        /// not reset. With popToRoot true, the main detail navigation also returns to its root
        /// page.
        /// </summary>
        public async Task FinalizarCompra(bool popToRoot = false)
        {
            Items.Clear();
            Parcelas.Clear();
            await this.Contrair();
            if (popToRoot)
            {
                await DraroVio.Reg.MasterPage.Detail.Navigation.PopToRootAsync(true);
            }
        }

        /// <summary>
        /// The cart is deleted only after the user confirms with "Sim".
        /// </summary>
        async void BtnLimpar_Clicked(object sender, EventArgs e)
        {
            if (await App.Current.MainPage.DisplayAlert(AppInfo.Name, "Tem certeza que gostaria de remover todos os produtos adicionados?", "Sim", "Cancelar"))
            {
                await this.LimpaTudo();
            }
        }

        /// <summary>
        /// Deletes the order's lines and billing row in one transaction; the order row and its
        /// payments are left in place. It then repopulates Pagina and empties the cart, and the
        /// total update from that Clear finds no billing row left to change.
        /// </summary>
        public async Task LimpaTudo()
        {
            using (Data dados = new Data())
            {
                try
                {
                    await dados.BeginTransaction();

                    dados.Sql = @"DELETE FROM pedido_item WHERE peit_pedi_id=@peit_pedi_id";
                    dados.AddParameter("@peit_pedi_id", IdPedido);
                    await dados.ExecuteQuery();

                    dados.Sql = @"DELETE FROM pedido_faturamento WHERE pefa_pedi_id=@pefa_pedi_id";
                    dados.AddParameter("@pefa_pedi_id", IdPedido);
                    await dados.ExecuteQuery();

                    dados.CommitTransaction();
                }
                catch
                {
                    dados.RollbackTransaction();
                    throw;
                }
            }

            await Pagina.Popular(true);
            await this.FinalizarCompra();
        }

        /// <summary>
        /// Only an upward swipe collapses the panel; other directions are ignored.
        /// </summary>
        async void SwipeGestureRecognizer_Swiped(System.Object sender, SwipedEventArgs e)
        {
            if(e.Direction == SwipeDirection.Up)
            {
                await Contrair();
            }
        }

        async void BtnCobrar_Clicked(object sender, EventArgs e)
        {
            await this.Cobrar();
        }

        /// <summary>
        /// A tap toggles between expanded and collapsed.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!expandido)
            {
                await Expandir();
            }
            else
            {
                await Contrair();
            }
        }

        /// <summary>
        /// Needs at least one item. The loading dialog stays open until the details page has been
        /// pushed, and is then disposed.
        /// </summary>
        async void BtnDetalhar_Clicked(System.Object sender, System.EventArgs e)
        {
            if(Items.Count == 0)
            {
                await Pagina.DisplayAlert("Nenhum produto foi adicionado.", "OK");
                return;
            }

            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                VendaDetalhes detalhes = new VendaDetalhes(this);

                await Navigation.PushAsync(detalhes);
            }
        }

    }
}

// Orders and quotes on the phone stand-in against the server stand-in.
using System;
using System.Linq;
using DraroVio.Dados;
using DraroVio.UI;
using DraroVio.UI.GridViewColumns;
using DLToolkit.Forms.Controls;
using IxlaVo.Classes;
using IxlaVo.Modulo;
using IxlaVo.Modulo.Visualizacoes;
using IxlaVo.Visualizacao;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace IxlaVo.Tests
{
    /// <summary>
    /// End-to-end tests of the order and quote lists, their action sheets, the order form, the cart
    /// and sync, driven through the app's pages by S while the seed data is edited on the server
    /// with Server.Tenant() and read back with Query and Scalar.
    /// </summary>
    public class OrderTests : AppTest
    {
        readonly ITestOutputHelper output;
        public OrderTests(ITestOutputHelper output)
        {
            this.output = output;
            DraroVio.AccessControl.User.ClearCache();   // a new app process: no permissions read yet
        }

        /// <summary>
        /// Copies the device log and errors into the test output before base.Dispose runs the rest
        /// of teardown, so a failing test still shows what the app recorded.
        /// </summary>
        public override void Dispose()
        {
            foreach (var l in S.Device.Log) output.WriteLine(l);
            foreach (var e in S.Device.Errors) output.WriteLine("ERR " + e);
            base.Dispose();
        }

        /// The list row of an order, drawn from the grid's template as a CollectionView renderer draws it.
        View Row(int id)
        {
            // Only works while the current page is a GridPage; the order is matched on pedi_id,
            // and First throws if the list holds no such order.
            var list = ((GridPage)S.CurrentPage).Lista.CollectionView;
            var item = list.ItemsSource.Cast<YsDataRow>().First(r => Convert.ToInt32(r["pedi_id"]) == id);
            // A DataTemplateSelector picks a template per item, so it is resolved for this row, as
            // a CollectionView would resolve it, before any content is created.
            var template = list.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(item, list) : list.ItemTemplate;
            View row = null;
            S.Platform.Run(() => { row = (View)template.CreateContent(); row.BindingContext = item; });   // on the UI thread
            // Lets bindings and any queued UI work finish, so the returned row shows its bound
            // values.
            S.RunUntilIdle(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(5));
            return row;
        }

        /// Taps a list row: an order or quote by its number as the list shows it, else by the text it shows.
        void TapRow(object row) =>
            S.Tap(row is int id ? (S.CurrentPage is Orcamentos ? "Orçamento nº " : "Pedido nº ") + id : (string)row);

        /// Taps the row, waits for the action sheet and picks the action.
        void Choose(object row, string action)
        {
            // Waits for the list to settle first, since tapping a row that is not loaded yet would
            // find nothing.
            S.RunUntilIdle(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(10));
            TapRow(row);
            // The action sheet opens asynchronously after the tap, so the answer is given only
            // once S reports one open.
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet(action);
        }

        Pedidos OpenOrders()
        {
            SignIn();
            S.Tap("Vendas");
            var page = S.RunUntilPage<Pedidos>();
            // Rodape is set only when the page has built its footer, so callers can read the
            // totals straight away.
            S.RunUntil(() => page.Rodape != null);
            return page;
        }

        PedidoForm Edit(object row)
        {
            Choose(row, "Editar");
            var form = S.RunUntilPage<PedidoForm>();
            // Waits for the form's fields to be filled before tests read them.
            S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));
            return form;
        }

        /// <summary>
        /// Returns the most recent toast once any toast exists, so a toast left over from an
        /// earlier step is returned if no new one has come yet.
        /// </summary>
        string Toast() { S.RunUntil(() => S.Device.Toasts.Count > 0); return S.Device.Toasts.Last(); }

        [Fact]
        public void Orders_list_totals_orders_with_taxes_and_discount_and_marks_cancelled_and_blocked_ones()
        {
            // Gives item 2 of order 1 a 10% ST, then gives order 1 a discount of 100, a surcharge
            // of 20 and the blocked flag, and marks order 2 cancelled.
            Server.Tenant().Execute("UPDATE pedido_item SET peit_st=10 WHERE peit_id=2");
            Server.Tenant().Execute("UPDATE pedido SET pedi_desconto=100, pedi_acrescimo=20, pedi_bloqueado=1 WHERE pedi_id=1");
            Server.Tenant().Execute("UPDATE pedido SET pedi_cancelado=1 WHERE pedi_id=2");

            var page = OpenOrders();

            // 100 x 18,90 + 5% IPI; 40 x 42,50 + 5% IPI + 10% ST; + 20 - 100 | 12 x 129,90
            Assert.Equal(1984.50m + 1955.00m + 20 - 100, Value(page, 1));
            // Order 2 is cancelled yet keeps its value of 12 x 129,90 = 1558,80 in the list.
            Assert.Equal(1558.80m, Value(page, 2));
            // The footer total is the sum over the filtered rows, cancelled ones included,
            // formatted with the current culture's currency format.
            var total = page.DataSourceFiltrado.Sum(r => Convert.ToDecimal(r["pedi_valor"]));
            Assert.Equal("Total: " + total.ToString("C2"), ((Label)page.Rodape.FindByName("lblTotal")).Text);
            var blocked = (ColunaSimples)Row(1);
            // The blocked order's text is drawn in the dimmed color and it has no icon, while the
            // cancelled one has an icon and black text.
            Assert.Equal(Color.FromHex("#AAAAAA"), blocked.Label1.TextColor);
            Assert.Null(blocked.Icone.Source);
            var cancelled = (ColunaSimples)Row(2);
            Assert.NotNull(cancelled.Icone.Source);
            Assert.Equal(Color.Black, cancelled.Label1.TextColor);
        }

        [Fact]
        public void With_ST_on_IPI_the_order_value_takes_ST_over_the_price_with_IPI()
        {
            // The ST is set on the same item as in the test above, but the customer now has ST
            // computed on the price with IPI: 40 x 42,50 = 1700, + 5% = 1785, + 10% = 1963,50
            // instead of 1785 + 170 = 1955.
            Server.Tenant().Execute("UPDATE pedido_item SET peit_st=10 WHERE peit_id=2");
            Server.Tenant().Execute("UPDATE public__cliente SET clie_st_com_ipi=1");
            var page = OpenOrders();
            // 40 x (42,50 + 5%) + 10%
            Assert.Equal(1984.50m + 1963.50m, Value(page, 1));
        }

        /// <summary>
        /// Reads the value the list computed for an order; First throws if the order is not among
        /// the filtered rows.
        /// </summary>
        static decimal Value(GridPage page, int id) =>
            Convert.ToDecimal(page.DataSourceFiltrado.First(r => Convert.ToInt32(r["pedi_id"]) == id)["pedi_valor"]);

        [Fact]
        public void Quotes_list_shows_quotes_and_an_expired_one_cannot_be_viewed()
        {
            // Sets quote 3's validity to yesterday, so the quote is expired.
            Server.Tenant().Execute("UPDATE pedido SET pedi_validade=@d WHERE pedi_id=3", ("@d", DateTime.Today.AddDays(-1)));
            SignIn();
            var page = OpenMenu<Orcamentos>("Orçamentos");
            S.RunUntil(() => page.Rodape != null);
            // 24 x 59,90 = 1437,60.
            Assert.Equal(24 * 59.90m, Value(page, 3));
            Assert.Equal("Total: " + page.DataSourceFiltrado.Sum(r => Convert.ToDecimal(r["pedi_valor"])).ToString("C2"), ((Label)page.Rodape.FindByName("lblTotal")).Text);

            Choose(3, "Visualizar");
            Assert.StartsWith("Não é possível visualizar um orçamento vencido", Toast());
            // The refusal leaves the quotes list in place.
            Assert.IsType<Orcamentos>(S.CurrentPage);
        }

        [Fact]
        public void Editar_opens_the_order_form_and_Visualizar_the_showcase_view_but_a_blocked_order_is_refused()
        {
            Server.Tenant().Execute("UPDATE pedido SET pedi_bloqueado=1 WHERE pedi_id=2");
            OpenOrders();

            var form = Edit(1);
            Assert.Equal("Loja Primavera", form.CampoCliente.txt.Text);
            Assert.Equal("Carla Primavera", form.CampoContato.txt.Text);
            // The form total is 100 x 18,90 + 40 x 42,50 = 3590, without the IPI that the list
            // adds.
            Assert.Equal("Valor Total: R$ 3.590,00", form.LblValorTotal.Text);
            S.Back();
            S.RunUntilPage<Pedidos>();

            Choose(2, "Editar");
            Assert.Equal("Pedido bloqueado para edição.", Toast());
            Choose(1, "Visualizar");
            // Waits on this exact message instead of calling Toast(), because the earlier
            // "blocked" toast would be returned at once.
            S.RunUntil(() => S.Device.Toasts.Contains("Só é possível visualizar uma venda da vitrine."));
            Assert.IsType<Pedidos>(S.CurrentPage);

            // Order 10001 is a showcase sale, so Visualizar opens the simplified view, whose total
            // is 2 x 129,90 + 10 - 5 = 264,80.
            Choose(10001, "Visualizar");
            var view = S.RunUntilPage<VisualizacaoSimplificada>();
            S.RunUntil(() => S.All<Label>().Any(l => l.Text?.StartsWith("USE O SV.VITRINE") == true));
            Assert.Equal(2 * 129.90m + 10 - 5, view.TotalCesta);

            // A showcase order whose items are gone opens an empty view.
            S.Back();
            S.RunUntilPage<Pedidos>();
            // Removes the items straight from the phone's own SQLite database, which leaves the
            // order with none.
            using (var data = new DraroVio.Dados.SQLite.Data { Sql = "DELETE FROM pedido_item WHERE peit_pedi_id=10001" })
                data.ExecuteQuery().Wait();
            Choose(10001, "Visualizar");
            S.RunUntilPage<VisualizacaoSimplificada>();
            S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));
            // An order without items must still open the view without logging any error.
            Assert.Empty(S.Device.Errors);
        }

        [Fact]
        public void Detalhar_opens_the_orders_dashboard_with_its_tabs()
        {
            OpenOrders();
            Choose(1, "Detalhar");
            S.RunUntilPage<IxlaVo.Modulo.DashBoardPedido.DashboradPedido>();
            S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));
            // The dashboard is pushed modally, so it is read as the top of the modal stack.
            var dash = (DashBoard)S.App.MainPage.Navigation.ModalStack.Last();
            // Only the first four tabs are checked, in order.
            Assert.Equal(new[] { "Pedido", "Informações", "Produtos", "Parcelas" }, dash.Children.Take(4).Select(p => p.Title).ToArray());
            Assert.Empty(S.Device.Errors);
        }

        [Fact]
        public void Detalhar_opens_the_quotes_dashboard()
        {
            SignIn();
            var page = OpenMenu<Orcamentos>("Orçamentos");
            S.RunUntil(() => page.Rodape != null);
            Choose(3, "Detalhar");
            S.RunUntilPage<IxlaVo.Modulo.DashBoardOrcamento.DashboardOrcamentos>();
            S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));
            // Only the first tab's title is checked.
            Assert.Equal("Orçamento", ((DashBoard)S.App.MainPage.Navigation.ModalStack.Last()).Children[0].Title);
            Assert.Empty(S.Device.Errors);
        }

        [Fact]
        public void Visualizar_in_a_customers_orders_shows_the_carriers_address_and_each_items_brand()
        {
            var server = Server.Tenant();
            // Points order 1 at account 2 as its carrier, so the view has a carrier address to
            // show.
            server.Execute("UPDATE pedido SET pedi_cont_id_transp=2 WHERE pedi_id=1");     // Calçados Boa Vista carries it
            server.Execute("UPDATE conta SET cont_fax='(43) 3333-2001' WHERE cont_id=2");
            server.Execute("UPDATE produto SET prod_marca='Aurora Premium' WHERE prod_id=1");
            // Adds a "Marca" order option, checked by default, so that the view shows each item's
            // brand.
            server.Execute("INSERT INTO public__pedido_opcoes (peop_id, peop_nome, peop_default) VALUES (99, 'Marca', 'checked')");
            SignIn();
            // What the customer's Pedidos tab opens for "Visualizar" (the seed has no grid for that tab).
            S.Platform.Run(() => S.CurrentPage.Navigation.PushAsync(new PedidoVisualizacao("Pedido", 1, false)));
            // Waits up to 30 seconds for the page, and for its log line, since loading the items
            // can take longer than the default wait.
            var view = S.RunUntilPage<PedidoVisualizacao>(TimeSpan.FromSeconds(30));
            S.RunUntil(() => S.Device.Log.Contains("loading closed: Carregando 2 itens"), TimeSpan.FromSeconds(30));
            // The carrier's address parts are joined into one line; Trim drops any surrounding
            // whitespace.
            Assert.Equal("Rua do Couro 12 Centro 86010-000 Londrina-PR", view.FindByName<Label>("TransEnd").Text.Trim());
            Assert.Contains(S.All<Label>(), l => l.Text == "Aurora Premium");
            Assert.Empty(S.Device.Errors);
        }

        [Fact]
        public void A_restricted_user_may_edit_only_his_own_orders()
        {
            // Restricts one action for this module, and the next statement lists seller ids 2 and
            // 3 on another action.
            Server.Tenant().Execute("UPDATE permissao SET perm_restrito=1 WHERE perm_modu_id=35 AND perm_acao_id=4");
            // sees his own and seller 3's orders, edits only his own
            Server.Tenant().Execute("UPDATE permissao SET perm_ids_colaboradores='2,3' WHERE perm_modu_id=35 AND perm_acao_id=2");
            // Gives order 2 to seller 3, so the signed-in user sees it but may not edit it.
            Server.Tenant().Execute("UPDATE pedido SET ys_cola_id=3 WHERE pedi_id=2");
            OpenOrders();

            TapRow(2);
            S.RunUntil(() => S.OpenActionSheet != null);
            // The sheet for seller 3's order has no "Editar"; null button entries are filtered out
            // before comparing.
            Assert.Equal(new[] { "Detalhar", "Visualizar" }, S.OpenActionSheet.Buttons.Where(b => b != null).ToArray());
            S.AnswerActionSheet("Cancelar");

            // Editing his own order 1 still opens the form; Edit would time out otherwise.
            Edit(1);
        }

        [Fact]
        public void Order_header_takes_the_customers_buyer_and_a_status_and_is_saved()
        {
            OpenOrders();
            var form = Edit(2);
            // Passes whether the contact text is null or empty: a null Length makes the comparison
            // false.
            Assert.False(form.CampoContato.txt.Text?.Length > 0);

            S.Tap("Cliente *");
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet("Alterar opção");
            // Waits for the picker's grid to load at least one row before tapping a customer in
            // it.
            S.RunUntil(() => S.CurrentPage is GridPage g && g.Lista.CollectionView.ItemsSource?.Cast<object>().Any() == true);
            TapRow("Loja Primavera");
            S.RunUntilPage<PedidoForm>();
            // Picking the customer fills the contact with that customer's buyer.
            S.RunUntil(() => form.CampoContato.txt.Text == "Carla Primavera");
            Assert.True(form.CampoStatus.cmb.IsEnabled);
            // The status combo's selection is set on the UI thread, by its description.
            S.Platform.Run(() => form.CampoStatus.cmb.SelectedItem = form.CampoStatus.cmb.DataSource.Cast<DraroVio.UI.Form.CampoComboBoxItem>().First(i => i.Descricao == "Em aberto"));
            S.Tap("Salvar");
            S.RunUntilPage<Pedidos>();

            var row = Query("SELECT pedi_cont_id, pedi_cola_id, pedi_pest_id, pedi_rascunho FROM pedido WHERE pedi_id=2").Result.Rows[0];
            // Contact, buyer and status become 3, 3 and 1, and the draft flag is cleared; values
            // are converted to long because the database can return other integer types.
            Assert.Equal(new object[] { 3L, 3L, 1L, 0L }, row.ItemArray.Select(v => (object)Convert.ToInt64(v)).ToArray());
        }

        [Fact]
        public void An_order_without_a_buyer_saves_the_buyer_its_form_shows()
        {
            Server.Tenant().Execute("UPDATE pedido SET pedi_cola_id=NULL WHERE pedi_id=1");
            OpenOrders();
            var shown = Edit(1).CampoContato.txt.Text;
            S.Tap("Salvar");
            S.RunUntilPage<Pedidos>();
            // A missing buyer name reads as "", so a form showing no buyer also passes.
            Assert.Equal(shown, Scalar("SELECT cola_nome FROM pedido LEFT JOIN colaborador ON cola_id=pedi_cola_id WHERE pedi_id=1") as string ?? "");
        }

        [Fact]
        public void A_showcase_order_offers_its_delivery_and_payment_and_without_the_status_permission_keeps_its_status()
        {
            // Switches one permission off for the module, and the last assertion expects the
            // status combo to be disabled.
            Server.Tenant().Execute("UPDATE permissao SET perm_permissao=0 WHERE perm_modu_id=35 AND perm_acao_id=19");
            OpenOrders();
            var form = Edit(10001);

            // Both delivery and payment pickers show for a showcase order, preset from the order.
            Assert.True(form.cbb.IsVisible && form.cbb2.IsVisible);
            Assert.Equal("PIX", ((DraroVio.UI.Form.CampoComboBoxItem)form.cbb.SelectedItem).Descricao);
            Assert.Equal("Entregar", ((DraroVio.UI.Form.CampoComboBoxItem)form.cbb2.SelectedItem).Descricao);
            Assert.False(form.CampoStatus.cmb.IsEnabled);
        }

        [Fact]
        public void Cart_adds_products_changes_and_removes_them_and_empties_with_the_totals_following()
        {
            OpenOrders();
            var form = Edit(2);
            S.Tap("Produtos");
            var sale = S.RunUntilPage<VendaNova>();
            S.RunUntil(() => sale.Lista.CollectionView.ItemsSource?.Cast<object>().Any() == true);

            TapRow("Sandália feminina rasteira");
            // The new line counts as saved once its IdPedidoItem is positive.
            S.RunUntil(() => sale.Resumo.Items.Count == 2 && sale.Resumo.Items.Last().IdPedidoItem > 0);
            TapRow("Sandália feminina rasteira");
            // A second tap on the same product raises its quantity instead of adding a line.
            S.RunUntil(() => sale.Resumo.Items.Last().Quantidade == 2);
            S.RunUntil(() => Convert.ToDecimal(Scalar("SELECT peit_qtde FROM pedido_item WHERE peit_pedi_id=2 AND peit_prod_id=4")) == 2);
            // 12 x 129,90 + 2 x 59,90 = 1558,80 + 119,80 = 1678,60.
            Assert.Equal((12 * 129.90m + 2 * 59.90m).ToString("C"), ((Label)sale.Resumo.FindByName("lblValorTotal")).Text);

            S.Tap("btnCobrar2");
            var details = S.RunUntilPage<VendaDetalhes>();
            var lines = ((FlowListView)details.FindByName("lstResumo"));
            Press(lines, "Sandália feminina rasteira", "Plus");
            // 12 + 3 = 15 items after the plus.
            S.RunUntil(() => ((Label)details.FindByName("lblQtdeItens")).Text == "15 itens");
            Assert.Equal((12 * 129.90m + 3 * 59.90m).ToString("C"), ((Label)details.FindByName("lblValorTotal")).Text);
            Press(lines, "Sapatênis couro marrom", "Minus");
            S.RunUntil(() => ((Label)details.FindByName("lblQtdeItens")).Text == "14 itens");
            var item = sale.Resumo.Items.Last();
            for (int i = 0; i < 3; i++) Press(lines, "Sandália feminina rasteira", "Minus");
            // Three minuses take the sandal from 3 to 0, which drops its line and leaves 11 items.
            S.RunUntil(() => sale.Resumo.Items.Count == 1 && ((Label)details.FindByName("lblQtdeItens")).Text == "11 itens");
            // A line removed by "minus" is kept in the table with excluido set, not deleted.
            Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT excluido FROM pedido_item WHERE peit_id=@id", ("@id", item.IdPedidoItem))));
            Assert.Equal(11m, Convert.ToDecimal(Scalar("SELECT peit_qtde FROM pedido_item WHERE peit_id=3")));

            S.Tap("Voltar");
            S.RunUntilPage<VendaNova>();
            S.Tap("lblValorTotal");
            // Emptying the cart asks for confirmation, and, unlike removing a line, deletes every
            // item row of the order.
            S.Tap("Esvaziar");
            S.RunUntil(() => S.OpenAlert != null);
            S.AnswerAlert(true);
            S.RunUntil(() => sale.Resumo.Items.Count == 0);
            Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM pedido_item WHERE peit_pedi_id=2")));
            Assert.Equal("R$ 0,00", ((Label)sale.Resumo.FindByName("lblValorTotal")).Text);
        }

        /// Presses the +/- button of a cart line, as drawn from the list's template.
        void Press(FlowListView list, string product, string icon)
        {
            // Finds the cart line by product name; First throws if the product is not in the list.
            var item = list.FlowItemsSource.Cast<VendaItem>().First(i => i.NomeProduto == product);
            S.Device.Record($"tap {icon}: {product}");
            S.Platform.Run(() =>
            {
                // The list's template is built and bound off-screen, as the list would draw the
                // line, and the button is clicked in it on the UI thread.
                var view = (View)list.FlowColumnTemplate.CreateContent();
                view.BindingContext = item;
                // The button is chosen by its Icone value, "Plus" or "Minus" in the tests here.
                view.Descendants().OfType<RalviLor>().First(b => b.Icone == icon).SendClicked();
            });
            // S.Check runs after the click and its queued UI work.
            S.Check();
        }

        [Fact]
        public void A_showcase_order_is_shared_as_text()
        {
            // Adds two size rows, 36 and 38, each with quantity 1, to item 10001, so the text
            // lists the item once per size.
            Server.Tenant().Execute("INSERT INTO pedido_item_x_grade (pixg_peit_id, pixg_valor, pixg_qtde) VALUES (10001, 36, 1), (10001, 38, 1)");
            OpenOrders();
            Choose(10001, "Visualizar");
            var view = S.RunUntilPage<VisualizacaoSimplificada>();
            S.RunUntil(() => S.All<Label>().Any(l => l.Text?.StartsWith("USE O SV.VITRINE") == true));
            // The view's first toolbar item starts the share.
            S.Platform.Run(() => ((IMenuItemController)view.ToolbarItems[0]).Activate());
            S.RunUntil(() => S.Device.ShareRequests.Count > 0);
            var text = ((Xamarin.Essentials.ShareTextRequest)S.Device.ShareRequests.Last()).Text;
            Assert.Contains("PEDIDO N. 10001 - Entregar", text);
            Assert.Contains("SAPATÊNIS COURO MARROM", text);
            // Counts the occurrences of the line by splitting on it: two occurrences give three
            // parts.
            Assert.Equal(2, text.Split("(1 x R$ 129,90) = R$ 129,90").Length - 1);     // a line per size: 36 and 38
            Assert.Contains("TOTAL: R$ 264,80 - PAGAMENTO: PIX", text);
            Assert.Contains("CLIENTE: ANA SOUZA", text);
        }

        [Fact]
        public void Sync_carries_changed_orders_and_their_new_items_to_the_server_which_renumbers_them()
        {
            // Adds a server-side item to order 1.
            Server.Tenant().Execute("INSERT INTO pedido_item (peit_id, peit_pedi_id, peit_prod_id, peit_qtde, peit_preco) VALUES (10101, 1, 4, 1, 59.90)");
            OpenOrders();
            var form = Edit(2);
            S.Type("Observações", "Entregar à tarde");
            S.Tap("Produtos");
            var sale = S.RunUntilPage<VendaNova>();
            S.RunUntil(() => sale.Lista.CollectionView.ItemsSource?.Cast<object>().Any() == true);
            TapRow("Tecido linho azul 1,40 m");
            S.RunUntil(() => sale.Resumo.Items.Count == 2 && sale.Resumo.Items.Last().IdPedidoItem > 0);
            // The phone's own id for the new line, before any sync.
            var localId = sale.Resumo.Items.Last().IdPedidoItem;
            S.Back();
            S.RunUntilPage<PedidoForm>();
            S.Tap("Salvar");
            S.RunUntilPage<Pedidos>();
            // the server gave that number to an item of its own meanwhile
            Server.Tenant().Execute("INSERT INTO pedido_item (peit_id, peit_pedi_id, peit_prod_id, peit_qtde, peit_preco) VALUES (@id, 1, 1, 1, 18.90)", ("@id", localId));

            S.OpenMenu();
            S.Tap("btnSincronizar");
            // The sync is done once its page has been logged twice, the app is back on the
            // Dashboard and no unsynced data is left, within 60 seconds.
            S.RunUntil(() => S.Device.Log.Count(l => l.StartsWith("page: IxlaVo.Sincronia")) >= 2 && S.CurrentPage is Dashboard
                && IxlaVo.Classes.Sincronia.CheckUnsyncedData().Result == 0, TimeSpan.FromSeconds(60));

            var db = Server.Tenant();
            Assert.Equal("Entregar à tarde", db.Scalar("SELECT pedi_obs FROM pedido WHERE pedi_id=2"));
            var serverId = Convert.ToInt64(db.Scalar("SELECT peit_id FROM pedido_item WHERE peit_pedi_id=2 AND peit_prod_id=2"));
            // The server gave the pushed item a new number, since localId was already taken.
            Assert.NotEqual(localId, serverId);
            Assert.Equal(42.5m, Convert.ToDecimal(db.Scalar("SELECT peit_preco FROM pedido_item WHERE peit_id=@id", ("@id", serverId))));
            // The phone's database now has the server's number for the pushed item, on order 2,
            // while localId holds the server's own item on order 1.
            Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT peit_pedi_id FROM pedido_item WHERE peit_id=@id", ("@id", serverId))));
            Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT peit_pedi_id FROM pedido_item WHERE peit_id=@id", ("@id", localId))));
        }
    }
}

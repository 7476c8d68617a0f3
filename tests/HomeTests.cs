// The home Dashboard, Configuracao, the web portals and the reports, on the phone stand-in against the
// server stand-in.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using DraroVio;
using IxlaVo.Classes;
using IxlaVo.Modulo;
using IxlaVo.Modulo.ModuloRelatorio;
using IxlaVo.Visualizacao;
using DraroVio.UI;
using DraroVio.UI.Form;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace IxlaVo.Tests
{
    public class HomeTests : AppTest
    {
        public HomeTests() => DraroVio.AccessControl.User.ClearCache();   // a new app process: no permissions read yet

        void Idle() => S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));

        /// The tile (card) of the Dashboard holding the button that reads text.
        YsMaterialCard Tile(string text)
        {
            // Single finds the only button whose trimmed text matches, ignoring case. The loop
            // then climbs its parents to the card that holds it.
            Element e = S.All<Button>().Single(b => b.Text?.Trim().Equals(text, StringComparison.OrdinalIgnoreCase) == true);
            while (!(e is YsMaterialCard)) e = e.Parent;
            return (YsMaterialCard)e;
        }

        void Home()
        {
            // Home goes back one page at a time, letting the phone run for 100 ms after each step,
            // until the Dashboard is current.
            while (!(S.CurrentPage is Dashboard)) { S.Back(); S.RunFor(TimeSpan.FromMilliseconds(100)); }
        }

        // ---- the account's rules ----
        [Fact]
        public void Dashboard_loads_the_account_rules_into_MovelReg()
        {
            // The flags are set on the server before sign-in, so the Dashboard loads them with the
            // account's rules.
            Server.Tenant().Execute("UPDATE public__cliente SET clie_ident_clie_nome=1, clie_bloquear_ao_enviar=1, clie_nao_emitir_status='Bloqueado'");
            SignIn();
            // The rules arrive after the Dashboard opens, so the test waits for the user type
            // before reading the other values.
            S.RunUntil(() => MovelReg.tipoUsuario == "ADMINISTRADOR");
            // escolhaNomeTipo is 1 because clie_ident_clie_nome was set to 1 above.
            Assert.Equal(1, MovelReg.escolhaNomeTipo);
            Assert.True(MovelReg.emitirPedidoProdutoSemEstoque);
            Assert.True(MovelReg.usarNovoEmissorPedido);
            Assert.False(MovelReg.calcularSTnoIPIdoProduto);
            Assert.True(MovelReg.bloquearPedidoAoEnviar);
            Assert.Equal("Bloqueado", MovelReg.naoEmitirPedidoClienteStatus);
            Assert.Null(S.OpenAlert);
            Assert.Empty(S.Device.Errors);
        }

        // ---- last showcase sales ----
        [Fact]
        public void Last_showcase_sales_open_a_draft_in_the_order_form_and_an_order_in_the_view()
        {
            SignIn();
            var list = S.All<DLToolkit.Forms.Controls.FlowListView>().Single();
            // The list is read only once it is visible and its source has been set.
            S.RunUntil(() => list.IsVisible && list.FlowItemsSource != null);
            // Each sale is a dictionary keyed by column name, with ids stored as long.
            var sales = list.FlowItemsSource.Cast<System.Collections.Generic.Dictionary<string, object>>().ToList();
            Assert.Contains(sales, v => v["PediId"].Equals(13002L) && v["PediStatus"].Equals("PEDIDO") && v["ContNome"].Equals("Mercado Sol Nascente"));
            Assert.Contains(sales, v => v["PediId"].Equals(13001L) && v["PediStatus"].Equals("RASCUNHO"));
            // Order 1 exists but is left out of the showcase sales.
            Assert.DoesNotContain(sales, v => v["PediId"].Equals(1L));           // an order made in the app, not the showcase

            S.Tap("13001");
            // A draft opens in the order form, while order 13002 below opens in the view instead.
            var form = S.RunUntilPage<PedidoForm>();
            Assert.Equal(13001, form.RegistroId);
            Home();

            S.Tap("13002");
            S.RunUntilPage<VisualizacaoSimplificada>();
            Assert.Empty(S.Device.Errors);
        }

        // ---- tiles ----
        [Fact]
        public void Tiles_open_agenda_orders_showcases_and_a_new_product()
        {
            SignIn();
            Idle();
            // Each tile is tapped from the Dashboard, and Home brings the test back to the
            // Dashboard before the next tap.
            S.Tap("Agenda");
            S.RunUntilPage<CompromissosDia>();
            Home();
            S.Tap("Vendas");
            S.RunUntilPage<Pedidos>();
            Home();
            S.Tap("Vitrines");
            S.RunUntilPage<Vitrine>();
            Home();
            S.Tap("Novo Produto");
            Assert.Equal("Novo Produto", S.RunUntilPage<ProdutoForm>().Title);
            Assert.Empty(S.Device.Errors);
        }

        [Fact]
        public void Tiles_and_Nova_Postagem_hide_without_permission()
        {
            // The Agenda tile checks module 72, as the first assertion below shows.
            Server.Tenant().Execute("DELETE FROM permissao WHERE perm_modu_id=72 OR (perm_modu_id=31 AND perm_acao_id=3)");
            SignIn();
            Idle();
            Assert.False(Tile("Agenda").IsVisible);
            // "Nova Postagem" and the "Novo Produto" tile both need the right to add products (31/3)
            Assert.False(S.All<Button>().Single(b => "Nova Postagem".Equals(b.Text?.Trim(), StringComparison.OrdinalIgnoreCase)).IsVisible);
            Assert.False(Tile("Novo Produto").IsVisible);
            // Tiles whose permissions are kept stay visible.
            Assert.True(Tile("Vendas").IsVisible);
            Assert.True(Tile("Vitrines").IsVisible);
        }

        // ---- "Nova Postagem" ----
        [Fact]
        public void Nova_Postagem_turns_a_photo_into_a_product_published_to_a_showcase_and_synced()
        {
            // The image field is pointed at the emulator. The "arquivo" container is created with
            // public blob access so the photo can be downloaded below without credentials.
            CampoImagemAzure.ConnectionString = Azurite.ConnectionString;
            var container = CloudStorageAccount.Parse(Azurite.ConnectionString).CreateCloudBlobClient().GetContainerReference("arquivo");
            container.CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, null, null).Wait();
            SignIn();
            Idle();
            S.Tap("Nova Postagem");
            var form = S.RunUntilPage<ProdutoForm>();
            // Nova Postagem opens the product form with one photo already in it.
            S.RunUntil(() => form.CampoImagemAzure2.imagens.Count == 1);
            S.Type("Descrição*", "Bolsa de palha");
            S.Platform.Run(() => form.CampoPreco.Valor = 89.90m);   // the currency box takes its digits one keystroke at a time
            var picker = form.Vitrines.Descendants().OfType<Picker>().Single();
            // The showcase list fills later, so the test waits up to 5 s for the wanted item to
            // appear.
            S.RunUntil(() => picker.ItemsSource?.Cast<CampoComboBoxItem>().Any(i => i.Descricao == "vitrine.sv/demo.vitrine.example") == true,
                TimeSpan.FromSeconds(5));
            var showcase = picker.ItemsSource.Cast<CampoComboBoxItem>().Single(i => i.Descricao == "vitrine.sv/demo.vitrine.example");
            S.Platform.Run(() => picker.SelectedItem = showcase);
            S.Tap("Publicar");
            // Publishing is done once the log shows the "Publicando Alterações..." loading closed.
            S.RunUntil(() => S.Device.Log.Contains("loading closed: Publicando Alterações..."), TimeSpan.FromSeconds(60));
            Assert.Contains("Alterações realizadas com sucesso.", S.Device.Toasts);

            var server = Server.Tenant();
            var product = server.Scalar("SELECT prod_id FROM produto WHERE prod_descricao='Bolsa de palha' AND prod_origem='Vitrine APP'");
            Assert.NotNull(product);
            // The price 89.90 is stored on the showcase's product row. It is compared as a double,
            // so it reads 89.9.
            Assert.Equal(89.9, Convert.ToDouble(server.Scalar("SELECT vipr_preco FROM vitrine_produto WHERE vipr_vitr_id=1 AND vipr_prod_id=@p", ("@p", product))));
            var photo = server.Scalar("SELECT prfo_url FROM produto_foto WHERE prfo_prod_id=@p", ("@p", product)).ToString();
            // The photo is downloaded from its stored URL and compared byte for byte with the
            // local file the form holds.
            using (var http = new System.Net.Http.HttpClient())
                Assert.Equal(File.ReadAllBytes(form.CampoImagemAzure2.imagens.Select(i => ((CampoImagemAzureGaleriaFoto)i.ItemContent).CaminhoArquivo).Single()),
                    http.GetByteArrayAsync(photo).Result);
        }

        // ---- trial and payment ----
        [Fact]
        public void Trial_days_left_button_opens_AcessoSuspenso()
        {
            SignIn();
            S.RunUntil(() => S.CurrentPage.ToolbarItems.Any(t => t.Text?.EndsWith("restantes") == true));
            var days = S.CurrentPage.ToolbarItems.First(t => t.Text?.EndsWith("restantes") == true).Text;
            // The pattern accepts 14 or 15 days left.
            Assert.Matches(@"^1[45] dias restantes$", days);
            S.Tap(days);
            S.RunUntilPage<AcessoSuspenso>();
        }

        [Fact]
        public void Paid_account_near_its_date_with_an_open_invoice_opens_the_payment_page()
        {
            // The account is set as "AT" and paid until three days from now, with an unpaid
            // invoice below. This is what routes the toolbar button to payment.
            Server.BillingStatus = "AT";
            Server.PaidUntil = DateTime.Today.AddDays(3);
            Server.Tenant().Execute("INSERT INTO public__fin_cobranca (cobr_id, cobr_pago, cobr_datahora_emissao) VALUES (13001, 0, '2026-12-01 00:00:00')");
            SignIn();
            S.RunUntil(() => S.CurrentPage.ToolbarItems.Any(t => t.Text?.Contains("restante") == true));
            S.Tap(S.CurrentPage.ToolbarItems.First(t => t.Text?.Contains("restante") == true).Text);
            S.RunUntil(() => S.Device.OpenedAddresses.Any());
            var address = S.Device.OpenedAddresses.Single();
            // The l parameter is the invoice id 13001 as UTF-8 bytes encoded in Base64.
            Assert.StartsWith("https://cobranca.example/EmitirCobranca.aspx?l=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("13001")) + "&a=", address);
        }

        // ---- settings ----
        [Fact]
        public void Configuracao_saves_name_phone_and_password_at_open()
        {
            SignIn();
            OpenMenu<Configuracao>("Configurações");
            // The page fills its fields later, so the test waits for the stored name before typing
            // over it.
            S.RunUntil(() => Text("txtNome") == "Vera Demo");
            S.Type("txtNome", "Vera Lima");
            S.Type("txtTelefone", "(41) 98765-4321");
            S.Find<DraroVio.UI.SyncFusion.YsCheckBox>("swAutenticacaoBiometria").Selecionado = true;
            S.Tap("Salvar");
            S.RunUntilPage<Dashboard>();
            Assert.Contains("Dados salvos com sucesso.", S.Device.Toasts);
            // The name is saved to the colaborador row, while the phone number and the password
            // flag are saved to the public.cliente row.
            Assert.Equal("Vera Lima", Scalar("SELECT cola_nome FROM colaborador WHERE cola_id=2"));
            Assert.Equal("(41) 98765-4321", Scalar("SELECT clie_fax FROM public.cliente WHERE clie_id=1"));
            Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT clie_exigir_senha FROM public.cliente WHERE clie_id=1")));
            Assert.True(Reg.UsarAutenticacaoLocal);
        }

        /// <summary>
        /// Text reads the named element if it is an InputView, and otherwise the first InputView
        /// inside it. It gives null when the name is not found.
        /// </summary>
        string Text(string name) => S.Find<Element>(name) is Element e ? (e as InputView ?? e.Descendants().OfType<InputView>().FirstOrDefault())?.Text : null;

        [Fact]
        public void Menu_logo_shows_the_about_alert()
        {
            SignIn();
            S.OpenMenu();
            S.Tap("logo");
            S.RunUntil(() => S.OpenAlert != null);
            Assert.Equal("RallaDex Vitrine", S.OpenAlert.Title);
            Assert.Contains("Seu Site no SV: demo", S.OpenAlert.Message);
            S.AnswerAlert(true);
        }

        // ---- portals ----
        [Theory]
        [InlineData("Financeiro", "https://app.vendor.example/Login.aspx?", "/Modulo/NordeLio/Financeiro/Default.aspx")]
        [InlineData("NF-e", "https://app.sales-portal.example/Login.aspx?", "/Modulo/YourSales/NFe.aspx")]
        [InlineData("Catálogo", "https://app4.portal.example/Login.aspx?", "/Modulo/NordeLio/CatalogoV2.aspx")]
        public void Portal_opens_in_the_browser_with_the_schema_and_token_encrypted(string entry, string address, string returnUrl)
        {
            SignIn();
            Idle();
            S.OpenMenu();
            S.Tap(entry);
            // The test waits until the browser address has been opened and the app is back on the
            // Dashboard.
            S.RunUntil(() => S.Device.OpenedAddresses.Any() && S.CurrentPage is Dashboard);
            var opened = S.Device.OpenedAddresses.Single();
            Assert.StartsWith(address, opened);
            var query = HttpUtility.ParseQueryString(new Uri(opened).Query);
            Assert.Equal(returnUrl, query["ReturnUrl"]);
            // S and T are not sent in plain text, but they decrypt to the schema and the token.
            Assert.NotEqual("demo", query["S"]);
            Assert.NotEqual(Reg.Token, query["T"]);
            Assert.Equal("demo", Decrypt(query["S"]));
            Assert.Equal(Reg.Token, Decrypt(query["T"]));
        }

        static string Decrypt(string text)
        {
            // Aes.Create defaults to CBC mode with PKCS7 padding. Key and IV are the UTF-8 bytes
            // of the app's two constants.
            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(VALNOTRA.Security.RijndaelSimple.Chave);
                aes.IV = Encoding.UTF8.GetBytes(VALNOTRA.Security.RijndaelSimple.VetorInicial);
                var bytes = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        // ---- reports ----
        Label Footer(string name) => S.Find<Label>(name);
        /// <summary>
        /// The report's rows come from the only CollectionView whose ItemsSource is set.
        /// </summary>
        System.Collections.Generic.List<DraroVio.Dados.YsDataRow> Rows() =>
            S.All<CollectionView>().Single(c => c.ItemsSource != null).ItemsSource.Cast<DraroVio.Dados.YsDataRow>().ToList();

        [Fact]
        public void Minhas_Vendas_lists_the_users_orders_with_their_total()
        {
            SignIn();
            OpenMenu<Relatorios>("Relatórios");
            S.Tap("Minhas Vendas");
            S.RunUntil(() => Footer("label2")?.Text != null);
            // The expected values come from the phone's database, with one row for each live order
            // of this user.
            var rows = Query("SELECT SUM(peit_qtde * peit_preco) FROM pedido JOIN pedido_item ON (peit_pedi_id = pedi_id AND pedido_item.excluido = 0) WHERE pedido.excluido=0 AND pedi_tipo='Pedido' AND pedido.ys_cola_id=2 GROUP BY pedi_id").Result;
            Assert.Equal("Quantidade: " + rows.Rows.Count, Footer("label1").Text);
            // Each order's total is rounded to 2 places before adding. For example, order totals
            // of 10.50 and 5.25 give "Total: 15,75".
            var total = rows.Rows.Cast<System.Data.DataRow>().Sum(r => Math.Round(Convert.ToDecimal(r[0]), 2));
            Assert.Equal("Total: " + total.ToString().Replace(".", ","), Footer("label2").Text);
            Assert.Contains(Rows(), r => r["cont_nome_fantasia"].Equals("Mercado Sol Nascente"));
        }

        [Fact]
        public void Aniversariantes_and_Vendas_por_Regiao_show_their_rows_and_totals()
        {
            SignIn();
            OpenMenu<Relatorios>("Relatórios");
            S.Tap("Aniversariantes");
            S.RunUntil(() => Footer("label1")?.Text != null);
            Assert.Equal("Quantidade: 1", Footer("label1").Text);
            Assert.Equal("Carla Primavera", Rows().Single()["cola_nome"]);
            S.Back();
            S.RunUntilPage<Relatorios>();
            S.Tap("Vendas Por Região");
            S.RunUntil(() => Footer("label2")?.Text != null);
            // The zones are compared in the order the report lists them.
            Assert.Equal(new object[] { "Capital", "Interior" }, Rows().Select(r => r["zona_nome"]));
            Assert.StartsWith("Pedidos: ", Footer("label2").Text);
        }

        // ---- visits map ----
        [Fact]
        public void Visits_map_shows_the_sellers_visits_for_the_period_chosen()
        {
            SignIn();
            OpenMenu<Relatorios>("Relatórios");
            S.Tap("Visitas");
            var page = S.RunUntilPage<VisitaVendedorMapa>();
            var map = S.Find<Map>("MapConteirner");
            S.RunUntil(() => map.Pins.Count > 0);
            Assert.Equal(new[] { "Loja Primavera" }, map.Pins.Select(p => p.Label));     // the last 24 hours, this seller only

            S.Tap("Circulo");
            S.RunUntilPage<FiltroMapaPopUp>();
            // The dates are typed in day/month/year form, as the filter's boxes take them.
            S.Type("Data Inicio", DateTime.Today.AddDays(-15).ToString("dd/MM/yyyy"));
            S.Type("Data Fim", DateTime.Today.ToString("dd/MM/yyyy"));     // the end day counts whole: today's visit is on the map
            S.Tap("Buscar");
            S.RunUntilPage<VisitaVendedorMapa>();
            // With 15 days chosen, both visits show, in the order the map adds its pins.
            Assert.Equal(new[] { "Mercado Sol Nascente", "Loja Primavera" }, map.Pins.Select(p => p.Label));
        }

        [Fact]
        public void Visits_filter_refuses_a_period_that_ends_before_it_starts()
        {
            SignIn();
            OpenMenu<Relatorios>("Relatórios");
            S.Tap("Visitas");
            S.RunUntilPage<VisitaVendedorMapa>();
            S.Tap("Circulo");
            S.RunUntilPage<FiltroMapaPopUp>();
            S.Type("Data Inicio", DateTime.Today.ToString("dd/MM/yyyy"));
            // The end date is 15 days before the start date.
            S.Type("Data Fim", DateTime.Today.AddDays(-15).ToString("dd/MM/yyyy"));
            S.Tap("Buscar");
            S.RunUntil(() => S.OpenAlert != null);
            // The reversed period is refused with an alert, not a toast.
            Assert.Equal("Data Inválida", S.OpenAlert.Title);
        }
    }
}

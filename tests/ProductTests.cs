// Products and the showcase on the phone stand-in
// against the server stand-in: the product list (grid 78) with a seller's markup and the tenant's inactive flag,
// new/edit/delete/duplicate in ProdutoForm (form 13), its photos uploaded to blob storage (Azurite) within the
// tenant's quota (R124000), the stock popup against the server's stock API, the barcode scanner, the showcase
// list (grid 86) with VitrineForm (form 86) and its products (VitrineProdutos, grid 87, its product link), and the sync.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using DraroVio.Dados;
using DraroVio.UI;
using DraroVio.UI.Form;
using IxlaVo.Modulo;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace IxlaVo.Tests
{
    /// <summary>
    /// Tests the product list, product form, photos, stock, barcode scanner and showcase screens
    /// from the user's side, checking the results on both the phone and the server. Each test signs
    /// in and opens a list through OpenList. It then acts on rows with Choose, which taps a row and
    /// answers the action sheet it opens. After each action it polls with RunUntil until the grid,
    /// an alert, a toast or a database value shows the result. Bare Scalar and Query read the
    /// phone's database, while Server.Tenant() reads the tenant's database on the server. Tests
    /// that must keep the forms' own incremental sync from sending work early set
    /// Connectivity.NetworkAccess to None first.
    /// </summary>
    public class ProductTests : AppTest
    {
        // ---- the list ----

        [Fact]
        public void Products_list_shows_the_active_products_and_the_inactive_ones_once_the_tenant_says_so()
        {
            // Set on the server before sign-in, so the first sync brings product 4 down already
            // inactive, and the first list leaves it out.
            Server.Tenant().Execute("UPDATE produto SET prod_status='IN' WHERE prod_id=4");
            SignIn();
            var grid = OpenList<Produtos>("Produtos");
            Assert.Equal(new[] { "Sapatênis couro marrom", "Tecido algodão cru 1,60 m", "Tecido linho azul 1,40 m" }, Shown(grid));
            // prod_preco2 holds the grid's formatted price text, not the stored number.
            Assert.Equal("R$ 129,90", Row(grid, "Sapatênis couro marrom")["prod_preco2"]);
            Assert.Equal("Calçados Boa Vista", Row(grid, "Sapatênis couro marrom")["cont_nome_fantasia"]);

            // The inactive flag lives on the tenant's customer row on the server, so the phone
            // only learns it through a Sync, and the list must be reopened to be rebuilt.
            Server.Tenant().Execute("UPDATE public__cliente SET clie_prod_inativo=1");
            Sync();
            grid = OpenList<Produtos>("Produtos");
            Assert.Equal(new[] { "Sandália feminina rasteira", "Sapatênis couro marrom", "Tecido algodão cru 1,60 m", "Tecido linho azul 1,40 m" }, Shown(grid));
            // The inactive row is shown with its status rather than being filtered, so product 4
            // is the sandal that was missing before.
            Assert.Equal("IN", Row(grid, "Sandália feminina rasteira")["prod_status"]);
        }

        [Fact]
        public void A_seller_sees_only_his_suppliers_products_with_his_markup_on_the_price()
        {
            // Makes collaborator 2 a PREPOSTO and links it to account 1 through
            // preposto_x_fornecedor, before sign-in, so the first sync brings both rows down.
            Server.Tenant().Execute("UPDATE colaborador SET cola_tipo='PREPOSTO' WHERE cola_id=2");
            Server.Tenant().Execute("INSERT INTO preposto_x_fornecedor (pxfo_id, pxfo_cola_id, pxfo_cont_id, pxfo_tabela, ys_cola_id) VALUES (9001, 2, 1, 10, 2)");
            SignIn();
            var grid = OpenList<Produtos>("Produtos");
            // Only the two products of the linked account remain, and the prices shown below are
            // the seller's, not the stored prod_preco.
            Assert.Equal(new[] { "Tecido algodão cru 1,60 m", "Tecido linho azul 1,40 m" }, Shown(grid));
            Assert.Equal("R$ 20,79", Row(grid, "Tecido algodão cru 1,60 m")["prod_preco2"]);
            Assert.Equal("R$ 46,75", Row(grid, "Tecido linho azul 1,40 m")["prod_preco2"]);
        }

        // ---- new and edit ----

        [Fact]
        public void A_new_product_gets_a_code_and_the_default_supplier_and_is_then_edited()
        {
            SignIn();
            var grid = OpenList<Produtos>("Produtos");
            // NewProduct waits for the form's own sync, so by the next line the product has been
            // saved locally.
            NewProduct("Camiseta básica branca", "3990");
            S.RunUntil(() => Shown(grid).Contains("Camiseta básica branca"));
            // Single() fails if saving created two rows with this description.
            var row = Query("SELECT prod_id, prod_codigo, prod_preco, prod_origem, cont_nome_fantasia, cont_tipo FROM produto JOIN conta ON cont_id=prod_cont_id WHERE prod_descricao='Camiseta básica branca'").Result.Rows.Cast<DataRow>().Single();
            // The code is generated, and only its form (9 to 14 digits) is checked.
            Assert.Matches("^[0-9]{9,14}$", row["prod_codigo"].ToString());
            // The price field takes keystrokes as cents: "3990" typed through S.Keys is stored as
            // 39.90.
            Assert.Equal(39.90m, Convert.ToDecimal(row["prod_preco"]));
            Assert.Equal("Vitrine APP", row["prod_origem"]);
            // No supplier was picked, so the form attached a default supplier account of type
            // FORNECEDOR.
            Assert.Equal("Indústria Padrão (Vitrine)", row["cont_nome_fantasia"]);
            Assert.Equal("FORNECEDOR", row["cont_tipo"]);

            Choose("Camiseta básica branca", "Editar");
            var form = S.RunUntilPage<ProdutoForm>();
            // The edit form must reload the same generated code, not make a new one.
            Assert.Equal(row["prod_codigo"].ToString(), form.BuscaCampo("prod_codigo").Valor.ToString());
            S.Type("Descrição*", "Camiseta básica off-white");
            S.Type("Cores", "Branca, Cru;Gelo");
            S.Type("Peso bruto (kg)", "0,35");
            S.Tap("Salvar");
            S.RunUntilPage<Produtos>();
            S.RunUntil(() => Shown(grid).Contains("Camiseta básica off-white"));
            Assert.Equal("Branca\nCru\nGelo", Scalar("SELECT prod_cor FROM produto WHERE prod_id=@id", ("@id", row["prod_id"])));
            // A weight typed with the pt-BR comma is saved, and synced by the form, as that number.
            S.RunUntil(() => Convert.ToString(Server.Tenant().Scalar("SELECT prod_peso FROM produto WHERE prod_descricao='Camiseta básica off-white'"),
                System.Globalization.CultureInfo.InvariantCulture) == "0.35", TimeSpan.FromSeconds(30));
            // A second product or a later save must reuse the default supplier account, not create
            // another one.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM conta WHERE cont_nome_fantasia='Indústria Padrão (Vitrine)'"));
            Assert.Empty(S.Device.Errors);
        }

        // ---- delete, which also takes the product out of the showcases ----

        [Fact]
        public void Deleting_a_product_also_unlinks_it_from_the_showcase()
        {
            SignIn();
            var grid = OpenList<Produtos>("Produtos");
            Choose("Sapatênis couro marrom", "Excluir");
            // The confirmation names the product, which shows that the sheet acted on the tapped
            // row.
            S.RunUntil(() => S.OpenAlert?.Message?.Contains("excluir o produto Sapatênis couro marrom") == true);
            S.AnswerAlert(true);
            S.RunUntil(() => !Shown(grid).Contains("Sapatênis couro marrom"));
            // Deletion is soft: the row stays with excluido=1, and the list hides it.
            Assert.Equal(1L, Scalar("SELECT excluido FROM produto WHERE prod_id=3"));
            // The showcase link is polled rather than asserted, because its soft delete may land
            // after the product's.
            S.RunUntil(() => 1L.Equals(Scalar("SELECT excluido FROM vitrine_produto WHERE vipr_prod_id=3")));
        }

        // ---- duplicate with the photos ----

        [Fact]
        public void Duplicating_a_product_copies_it_with_its_photos_and_opens_the_copy()
        {
            // The photo URLs point under the server's own img/logo/ path so that they resolve over
            // HTTP. They are inserted before sign-in so the first sync brings them down for
            // product 3.
            var photo = Server.BaseUrl + "img/logo/";
            Server.Tenant().Execute("INSERT INTO produto_foto (prfo_id, prfo_prod_id, prfo_url, prfo_nome, prfo_ordem, ys_cola_id) VALUES " +
                "(9001, 3, @a, 'frente.jpg', 1, 2), (9002, 3, @b, 'lado.jpg', 2, 2)", ("@a", photo + "frente.jpg"), ("@b", photo + "lado.jpg"));
            SignIn();
            OpenList<Produtos>("Produtos");
            Choose("Sapatênis couro marrom", "Duplicar");
            S.RunUntil(() => S.OpenAlert?.Message?.Contains("duplicar o produto Sapatênis couro marrom") == true);
            S.AnswerAlert(true);
            var form = S.RunUntilPage<ProdutoForm>();
            var copy = Convert.ToInt64(Scalar("SELECT MAX(prod_id) FROM produto WHERE prod_descricao='Sapatênis couro marrom'"));
            Assert.NotEqual(3L, copy);
            // After duplicating, the form is open on the copy's id, not on the original's.
            Assert.Equal(copy, (long)form.RegistroId);
            Assert.Equal("CB-10", form.BuscaCampo("prod_codigo").Valor.ToString());
            // The photo rows are copied with their names and order.
            Assert.Equal(new[] { "frente.jpg", "lado.jpg" }, Query("SELECT prfo_nome FROM produto_foto WHERE prfo_prod_id=@id ORDER BY prfo_ordem", ("@id", copy))
                .Result.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            // The form's image field shows both copied photos.
            Assert.Equal(2, form.CampoImagemAzure2.imagens.Count);
        }

        // ---- products' photos from the gallery and the camera to blob storage, deleted and renumbered ----

        [Fact]
        public void Photos_from_gallery_and_camera_are_uploaded_saved_in_order_and_a_deleted_one_renumbers_the_rest()
        {
            // The gallery and camera pickers read these files, so two colours give two different
            // images.
            Jpeg("gallery.jpg", SKColors.Red);
            Jpeg("camera.jpg", SKColors.Green);
            Start();
            CampoImagemAzure.ConnectionString = Azurite.ConnectionString;
            Container().CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, null, null).Wait();
            SignIn();
            var grid = OpenList<Produtos>("Produtos");
            Choose("Sapatênis couro marrom", "Editar");
            var form = S.RunUntilPage<ProdutoForm>();
            var field = form.CampoImagemAzure2;
            S.Tap("Galeria");
            // Each pick adds one entry to imagens, and the count is the only sign that it
            // finished.
            S.RunUntil(() => field.imagens.Count == 1);
            S.Tap("Câmera");
            S.RunUntil(() => field.imagens.Count == 2);
            S.Tap("Salvar");
            S.RunUntilPage<Produtos>(TimeSpan.FromSeconds(30));
            // Saving starts the form's own sync, and the checks below need it to have finished.
            S.RunUntil(() => !OblaTra.Client.Mobile.Sync.IsSyncing, TimeSpan.FromSeconds(30));   // the form's own sync

            // Only live photos, in display order, so index 0 is the gallery photo and index 1 the
            // camera photo.
            var photos = Query("SELECT prfo_id, prfo_url, prfo_nome, prfo_ordem FROM produto_foto WHERE prfo_prod_id=3 AND excluido=0 ORDER BY prfo_ordem").Result.Rows.Cast<DataRow>().ToList();
            // The gallery and the camera give each photo a name of its own.
            var names = photos.Select(p => p["prfo_nome"].ToString()).ToArray();
            Assert.All(names, n => Assert.Matches(@"^IMG_\w+\.jpg$", n));
            Assert.NotEqual(names[0], names[1]);
            // prfo_ordem numbers the photos 1 and 2 in the order they were added.
            Assert.Equal(new[] { 1L, 2L }, photos.Select(p => Convert.ToInt64(p["prfo_ordem"])));
            using (var http = new HttpClient())
                Assert.Equal(File.ReadAllBytes(Path.Combine(Files, "gallery.jpg")), http.GetByteArrayAsync(photos[0]["prfo_url"].ToString()).Result);
            // Blobs are stored in the container under the 1/ prefix, followed by the photo's own
            // name.
            Assert.True(Container().GetBlockBlobReference("1/" + names[1]).ExistsAsync().Result);
            // Each photo also gets a live anexo row for module 54, linked through anex_prfo_id.
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM anexo WHERE anex_prfo_id IN (@a, @b) AND excluido=0 AND anex_modu_id=54", ("@a", photos[0]["prfo_id"]), ("@b", photos[1]["prfo_id"])));
            // The list row's prfo_url shows the first photo, once the grid is refreshed.
            S.RunUntil(() => Row(grid, "Sapatênis couro marrom")["prfo_url"].ToString().Contains(names[0]));
            // The sync also fills the phone's image cache, from which the form shows the photos.
            S.RunUntil(() => photos.All(p => File.Exists(Path.Combine(DraroVio.Reg.DiretorioCacheImagens,
                OblaTra.Client.Mobile.Utilities.ToSHA512Hash(p["prfo_url"].ToString()) + ".jpg"))), TimeSpan.FromSeconds(30));

            Choose("Sapatênis couro marrom", "Editar");
            form = S.RunUntilPage<ProdutoForm>();
            field = form.CampoImagemAzure2;
            S.RunUntil(() => field.imagens.Count == 2);
            // Each gallery tile's ItemContent is a CampoImagemAzureGaleriaFoto, and clicking it
            // opens that photo's action sheet.
            var first = (CampoImagemAzureGaleriaFoto)field.imagens[0].ItemContent;
            S.Platform.Run(() => ((IButtonController)first).SendClicked());
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet("Apagar Imagem");
            S.RunUntil(() => field.imagens.Count == 1);
            // Removal is soft: the photo row is marked excluido=1, not deleted.
            Assert.Equal(1L, Scalar("SELECT excluido FROM produto_foto WHERE prfo_id=@id", ("@id", photos[0]["prfo_id"])));
            // The remaining photo moves from order 2 to order 1, so the order has no gap.
            Assert.Equal(1L, Scalar("SELECT prfo_ordem FROM produto_foto WHERE prfo_id=@id", ("@id", photos[1]["prfo_id"])));
            // The photo's anexo row is soft-deleted with it, so it stops counting against storage.
            Assert.Equal(1L, Scalar("SELECT excluido FROM anexo WHERE anex_prfo_id=@id", ("@id", photos[0]["prfo_id"])));
            Assert.Empty(S.Device.Errors);
        }

        [Fact]
        public void A_photo_past_the_tenants_storage_space_is_refused()
        {
            // 600 MB of files already in the tenant's drive, whose quota is 500 MB.
            Server.Tenant().Execute("INSERT INTO anexo (anex_id, anex_nome, anex_tamanho, anex_modu_id, ys_cola_id, ys_datahora) VALUES (9001, 'video.mp4', '614400', 124, 2, '2026-12-01 10:00:00')");
            SignIn();
            OpenList<Produtos>("Produtos");
            Choose("Sapatênis couro marrom", "Editar");
            var form = S.RunUntilPage<ProdutoForm>();
            S.Tap("Galeria");
            // The quota check runs before any upload, and the alert is shown instead of adding the
            // photo.
            S.RunUntil(() => S.OpenAlert?.Message == "Espaço de armazenamento excedido.");
            S.AnswerAlert(true);
            // After the refusal no image is added to the field.
            Assert.Empty(form.CampoImagemAzure2.imagens);
        }

        // ---- stock through the stock API ----

        [Fact]
        public void Stock_shows_the_servers_quantity_and_posts_a_purchase_entry()
        {
            SignIn();
            OpenList<Produtos>("Produtos");
            Choose("Sapatênis couro marrom", "Atualizar Estoque");
            var popup = S.RunUntilPage<EstoquePopup>();
            // The current quantity is fetched from the server's stock API, so the test waits for
            // the box to show the server's 60.
            S.RunUntil(() => popup.FindByName<DraroVio.UI.SyncFusion.YsSFNumericBox>("quantidadeAtual").Text == "60");
            S.Type("quantidade", "12");
            S.Type("obs", "Compra de dezembro");
            S.Tap("Confirmar");
            S.RunUntil(() => S.Device.Toasts.Contains("Estoque atualizado com sucesso!"));
            S.RunUntilPage<Produtos>();
            var db = Server.Tenant();
            // The entry adds to the server's stock: 60 + 12 = 72.
            Assert.Equal(72L, Convert.ToInt64(db.Scalar("SELECT prod_estoque FROM produto WHERE prod_id=3")));
            // The stock entry keeps the quantity, the product's price as purchase price (129.9,
            // shown as R$ 129,90 in the list), the note and the product code.
            Assert.Equal("12|129.9|Compra de dezembro|CB-10", db.Scalar("SELECT pres_qtde_novo || '|' || pres_preco_compra || '|' || pres_obs || '|' || pres_prod_codigo FROM produto_estoque WHERE pres_prod_id=3"));
            Assert.Empty(S.Device.Errors);
        }

        [Fact]
        public void Stock_of_a_product_not_yet_synced_is_refused()
        {
            SignIn();
            var grid = OpenList<Produtos>("Produtos");
            // Made offline, so the form's own sync could not send it.
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
            NewProduct("Boné aba reta", "4990");
            S.RunUntil(() => Shown(grid).Contains("Boné aba reta"));
            Choose("Boné aba reta", "Atualizar Estoque");
            // The app refuses before opening the popup, so the list stays the current page.
            S.RunUntil(() => S.Device.Toasts.Contains("Não é possível atualizar o estoque de um produto ainda não sincronizado"));
            // The list is still the current page after the refusal.
            Assert.IsType<Produtos>(S.CurrentPage);
        }

        // ---- the barcode field's scanner ----

        [Fact]
        public void The_scanner_reads_a_barcode_into_the_products_field()
        {
            // Writes an EAN-13 image into Files, where the scanner's camera input is read from.
            Ean13("scan.png", "4006381333931");
            Start();
            SignIn();
            OpenList<Produtos>("Produtos");
            S.Tap("btnNovo");
            var form = S.RunUntilPage<ProdutoForm>();
            var field = (CampoCodigoBarras)form.BuscaCampo("prod_cod_barras");
            // Scanning starts from the field's single RalviLor descendant, clicked on the platform
            // thread.
            S.Platform.Run(() => field.Descendants().OfType<RalviLor>().Single().SendClicked());
            // The scanner page opens and closes itself once it decodes, which returns to the form.
            S.RunUntilPage<ZXing.Net.Mobile.Forms.ZXingScannerPage>();
            S.RunUntilPage<ProdutoForm>();
            // The decoded digits go straight into the field's Valor.
            S.RunUntil(() => "4006381333931".Equals(field.Valor));
            S.Type("Descrição*", "Caderno espiral");
            // As with NewProduct, "1500" typed as keys gives a price of 15,00.
            S.Keys("Preço *", "1500");
            S.Tap("Salvar");
            S.RunUntilPage<Produtos>();
            S.RunUntil(() => "4006381333931".Equals(Scalar("SELECT prod_cod_barras FROM produto WHERE prod_descricao='Caderno espiral'")));
        }

        // ---- the showcases ----

        [Fact]
        public void Showcases_are_listed_edited_and_the_site_opens_in_the_browser()
        {
            SignIn();
            var grid = OpenList<Vitrine>("Vitrine");
            // The showcase grid is read by its vitr_nome_url column, not by prod_descricao.
            Assert.Equal(new[] { "demo.vitrine.example" }, Shown(grid, "vitr_nome_url"));
            Choose("demo.vitrine.example", "Visualizar Vitrine");
            S.RunUntil(() => S.Device.OpenedAddresses.Contains("https://demo.vitrine.example"));

            Choose("demo.vitrine.example", "Editar");
            var form = S.RunUntilPage<VitrineForm>();
            Assert.Equal("demo.vitrine.example", form.BuscaCampo("vitr_nome_url").Valor);
            S.Type("Endereço da vitrine*", "loja.vitrine.example");
            S.Tap("Salvar");
            S.RunUntilPage<Vitrine>();
            // The grid is polled until the edited address replaces the old one.
            S.RunUntil(() => Shown(grid, "vitr_nome_url").SequenceEqual(new[] { "loja.vitrine.example" }));
            Assert.Equal("loja.vitrine.example", Scalar("SELECT vitr_nome_url FROM vitrine WHERE vitr_id=1"));
            Assert.Empty(S.Device.Errors);
        }

        // ---- the showcase's products: add (published to the showcase) and remove ----

        [Fact]
        public void A_product_is_added_to_the_showcase_and_another_removed()
        {
            SignIn();
            OpenList<Vitrine>("Vitrine");
            Choose("demo.vitrine.example", "Gerenciar produtos da Vitrine");
            var page = S.RunUntilPage<VitrineProdutos>();
            // At the start the showcase holds only product 3.
            S.RunUntil(() => Shown(page).SequenceEqual(new[] { "Sapatênis couro marrom" }));

            // The add button is the enabled toolbar item without text, and activating it opens the
            // product list as a picker.
            S.Platform.Run(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == null && t.IsEnabled)).Activate());
            var pick = S.RunUntilPage<Produtos>();
            // The picker offers the three products that are not yet in this showcase.
            S.RunUntil(() => Shown(pick).Length == 3);
            Assert.DoesNotContain("Sapatênis couro marrom", Shown(pick));
            S.Tap("Tecido linho azul 1,40 m");
            // Tapping a product opens VitrinePopup, and Confirmar publishes it to the showcase.
            S.RunUntilPage<VitrinePopup>();
            S.Tap("Confirmar");
            S.RunUntil(() => S.Device.Toasts.Contains("Produto incluido com sucesso!"));
            S.RunUntilPage<Produtos>();
            // The added product drops out of the picker.
            S.RunUntil(() => !Shown(pick).Contains("Tecido linho azul 1,40 m"));
            // The link is saved with its own showcase price of 42,50 for product 2.
            Assert.Equal(42.50m, Convert.ToDecimal(Scalar("SELECT vipr_preco FROM vitrine_produto WHERE vipr_vitr_id=1 AND vipr_prod_id=2 AND excluido=0")));
            S.Back();
            S.RunUntilPage<VitrineProdutos>();
            // Sorted, because the order of the showcase rows is not fixed.
            S.RunUntil(() => Shown(page).OrderBy(x => x).SequenceEqual(new[] { "Sapatênis couro marrom", "Tecido linho azul 1,40 m" }));

            // The share text uses the vitrine_produto id, not the product id, in the /produto/
            // path.
            var added = Scalar("SELECT vipr_id FROM vitrine_produto WHERE vipr_vitr_id=1 AND vipr_prod_id=2");
            Choose("Tecido linho azul 1,40 m", "Compartilhar produto da Vitrine");
            // The trailing space marks the end of the id, so a longer id starting with the same
            // digits would not match.
            S.RunUntil(() => S.Device.ShareRequests.OfType<Xamarin.Essentials.ShareTextRequest>().Any(r => r.Text.Contains($"https://demo.vitrine.example/produto/{added} ")));

            Choose("Sapatênis couro marrom", "Remover produto da Vitrine");
            S.RunUntil(() => S.OpenAlert != null);
            S.AnswerAlert(true);
            S.RunUntil(() => Shown(page).SequenceEqual(new[] { "Tecido linho azul 1,40 m" }));
            Assert.Equal(1L, Scalar("SELECT excluido FROM vitrine_produto WHERE vipr_id=1"));
            Assert.Equal(0L, Scalar("SELECT excluido FROM produto WHERE prod_id=3"));
            Assert.Empty(S.Device.Errors);
        }

        // ---- the sync: new and changed products and showcases reach the server ----

        [Fact]
        public void The_showcase_pages_sync_carries_new_and_changed_products_and_showcases_to_the_server()
        {
            SignIn();
            // Work done offline: the forms' own syncs send nothing, the showcase page's sync sends it all.
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
            OpenList<Produtos>("Produtos");
            NewProduct("Meia cano alto", "1250");
            // The new product gets a local id on the phone even while offline.
            S.RunUntil(() => Scalar("SELECT prod_id FROM produto WHERE prod_descricao='Meia cano alto'") != null);
            Choose("Tecido algodão cru 1,60 m", "Editar");
            S.RunUntilPage<ProdutoForm>();
            S.Type("Descrição*", "Tecido algodão cru 1,50 m");
            S.Tap("Salvar");
            S.RunUntilPage<Produtos>();
            S.RunUntil(() => "Tecido algodão cru 1,50 m".Equals(Scalar("SELECT prod_descricao FROM produto WHERE prod_id=1")));
            S.Back();
            S.RunUntilPage<Dashboard>();

            OpenList<Vitrine>("Vitrine");
            Choose("demo.vitrine.example", "Editar");
            S.RunUntilPage<VitrineForm>();
            S.Type("Endereço da vitrine*", "loja.vitrine.example");
            S.Tap("Salvar");
            var vitrine = S.RunUntilPage<Vitrine>();
            // The network is back before the sync, and the next line checks that nothing had
            // reached the server yet.
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            Assert.Null(Server.Tenant().Scalar("SELECT prod_id FROM produto WHERE prod_descricao='Meia cano alto'"));
            // The showcase page's sync button is the first toolbar item with priority 0 and no
            // text, and it asks for confirmation first.
            S.Platform.Run(() => ((IMenuItemController)vitrine.ToolbarItems.First(t => t.Priority == 0 && t.Text == null)).Activate());
            S.RunUntil(() => S.OpenAlert?.Message == "Deseja fazer uma sincronia?");
            S.AnswerAlert(true);
            var db = Server.Tenant();
            S.RunUntil(() => "loja.vitrine.example".Equals(db.Scalar("SELECT vitr_nome_url FROM vitrine WHERE vitr_id=1")), TimeSpan.FromSeconds(60));
            S.RunUntil(() => !OblaTra.Client.Mobile.Sync.IsSyncing, TimeSpan.FromSeconds(30));
            Assert.Equal("Tecido algodão cru 1,50 m", db.Scalar("SELECT prod_descricao FROM produto WHERE prod_id=1"));
            // The product made offline reaches the server with the default supplier attached.
            Assert.Equal("Indústria Padrão (Vitrine)", db.Scalar("SELECT cont_nome_fantasia FROM produto JOIN conta ON cont_id=prod_cont_id WHERE prod_descricao='Meia cano alto'"));
        }

        // ---- helpers: what the user sees and does ----

        T OpenList<T>(string entry) where T : GridPage
        {
            // Waits for at least one row, so this helper only suits lists that are not empty.
            var grid = OpenMenu<T>(entry);
            S.RunUntil(() => grid.Source?.Colecao?.Count > 0);
            return grid;
        }

        /// <summary>
        /// Returns an empty array while the list is hidden or not loaded, so RunUntil predicates
        /// never meet a null collection.
        /// </summary>
        static string[] Shown(GridPage grid, string field = "prod_descricao") =>
            grid.Lista.IsVisible && grid.Source?.Colecao != null ? grid.Source.Colecao.Select(r => r[field].ToString()).ToArray() : new string[0];

        /// <summary>
        /// Matches a row when any column's text equals the description, and First throws when there
        /// is none.
        /// </summary>
        static YsDataRow Row(GridPage grid, string descricao) => grid.Source.Colecao.First(r => r.Values.Any(v => descricao.Equals(v?.ToString())));

        /// Taps a row and picks an action from the sheet it opens.
        void Choose(string row, string action)
        {
            S.Tap(row);
            // The action sheet opens asynchronously after the tap, so the test waits for it before
            // answering.
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet(action);
        }

        /// "+" on the product list, the form filled with a description and a price, and saved.
        void NewProduct(string descricao, string preco)
        {
            S.Tap("btnNovo");
            S.RunUntilPage<ProdutoForm>();
            S.Type("Descrição*", descricao);
            S.Keys("Preço *", preco);
            S.Tap("Salvar");
            S.RunUntilPage<Produtos>();
            // The form sends the new product on its own when the phone is online (AutoSyncMode.Incremental).
            S.RunUntil(() => !OblaTra.Client.Mobile.Sync.IsSyncing, TimeSpan.FromSeconds(30));
        }

        /// The menu's "Sincronizar", back on the home Dashboard when done.
        void Sync()
        {
            S.OpenMenu();
            S.Tap("btnSincronizar");
            // The sync counts as done once the log has at least two page entries starting with
            // "page: IxlaVo.Sincronia" and the Dashboard is current again.
            S.RunUntil(() => S.Device.Log.Count(l => l.StartsWith("page: IxlaVo.Sincronia")) >= 2 && S.CurrentPage is Dashboard, TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// A new reference to the "arquivo" container in Azurite on each call, used for setup and
        /// for checking blobs.
        /// </summary>
        static CloudBlobContainer Container() =>
            CloudStorageAccount.Parse(Azurite.ConnectionString).CreateCloudBlobClient().GetContainerReference("arquivo");

        /// A photo in the phone's files (what its camera or gallery gives).
        void Jpeg(string name, SKColor color)
        {
            Directory.CreateDirectory(Files);
            // A 40×30 image filled with one colour, encoded as JPEG at quality 80.
            using (var bitmap = new SKBitmap(40, 30))
            {
                bitmap.Erase(color);
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 80))
                    File.WriteAllBytes(Path.Combine(Files, name), data.ToArray());
            }
        }

        /// A printed EAN-13 barcode in front of the phone's camera.
        void Ean13(string name, string code)
        {
            Directory.CreateDirectory(Files);
            // ZXing renders the code to raw pixels at 320×120 with a margin of 10.
            var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.EAN_13, Options = new ZXing.Common.EncodingOptions { Width = 320, Height = 120, Margin = 10 } }.Write(code);
            using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888)))
            {
                // Copies the writer's pixel bytes straight into a Bgra8888 bitmap of the same
                // size, which is then encoded as PNG.
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(Path.Combine(Files, name), data.ToArray());
            }
        }
    }
}

// The file drive SV.Drive and sending the database to support, on the phone
// stand-in against the server stand-in; blob storage is Azurite (the container "arquivo", public as the app's links
// need) and e-mail goes to an SMTP server run here (netDumbster).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using DraroVio;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using IxlaVo.Classes;
using IxlaVo.Modulo;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using netDumbster.smtp;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace IxlaVo.Tests
{
    /// <summary>
    /// Each test first runs AppTest's constructor (server started, app started, not yet signed in)
    /// and then this one, which adds the blob container and the SMTP server; the tests read results
    /// from three places: the phone's local anexo table through Query and Scalar, the server
    /// tenant's table, and the blobs themselves.
    /// </summary>
    public class DriveTests : AppTest
    {
        readonly CloudBlobContainer arquivo;
        readonly SimpleSmtpServer smtp;

        public DriveTests()
        {
            arquivo = CloudStorageAccount.Parse(Azurite.ConnectionString).CreateCloudBlobClient().GetContainerReference("arquivo");
            // Anonymous blob reads are what let Blob() fetch a file by its URL with a plain
            // HttpClient and no account key.
            arquivo.CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, null, null).Wait();
            // Binding to port 0 lets the OS choose a free port; the listener is stopped at once so
            // that SimpleSmtpServer can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            smtp = SimpleSmtpServer.Start(port);
            // The base constructor has already started the phone, so these settings must be
            // applied after that start to take effect.
            PointAtThisMachine();
        }

        /// The phone points storage and e-mail at this machine's standard places; the test's own are these.
        void PointAtThisMachine()
        {
            StorageConfig.ConnectionString = Azurite.ConnectionString;
            SmtpConfig.Host = "127.0.0.1";
            // This is the port chosen above, read back from the running server.
            SmtpConfig.Porta = smtp.Configuration.Port;
            SmtpConfig.Ssl = false;
        }

        /// Starts the phone again, so it has the files written to Files at hand.
        void Restart()
        {
            // Start disposes the session, clears the static caches and starts the app afresh, so
            // the storage and e-mail settings have to be applied again after it.
            Start();
            PointAtThisMachine();
        }

        public override void Dispose()
        {
            // The phone session and the server are shut down, and Root is deleted, before the SMTP
            // server stops.
            base.Dispose();
            smtp.Dispose();
        }

        /// A file of the tenant already in the drive: its blob under the tenant's folder and its anexo row on the server.
        string Stored(string name, byte[] bytes, long kb)
        {
            // The "1/" prefix is the tenant's folder; files stored here have no random folder,
            // unlike the ones the app uploads.
            var blob = arquivo.GetBlockBlobReference("1/" + name);
            blob.UploadFromByteArrayAsync(bytes, 0, bytes.Length).Wait();
            // anex_tamanho is in KB: 358400 KB / 1024 = 350 MB, which is the "350 MB de 500 MB
            // (70%)" the quota test expects.
            Server.Tenant().Execute("INSERT INTO anexo (anex_nome, anex_caminho, anex_tamanho, anex_modu_id, anex_origem, ys_cola_id) " +
                "VALUES (@n, @c, @t, 124, 'Web', 2)", ("@n", name), ("@c", blob.Uri.ToString()), ("@t", kb));
            return blob.Uri.ToString();
        }

        static byte[] Pdf()
        {
            using (var doc = new PdfSharpCore.Pdf.PdfDocument())
            using (var stream = new MemoryStream())
            {
                doc.AddPage();
                // The false argument leaves the MemoryStream open, so ToArray can still read it
                // after saving.
                doc.Save(stream, false);
                return stream.ToArray();
            }
        }

        byte[] Photo() => File.ReadAllBytes(Path.Combine(Root, "phone", "storage", "camera.jpg"));

        SvDrive OpenDrive()
        {
            // The total label stays empty until the quota has loaded, so waiting on it keeps later
            // steps from running against a half-loaded page.
            var drive = OpenMenu<SvDrive>("SV.Drive");
            S.RunUntil(() => !string.IsNullOrEmpty(S.Find<Label>("total").Text));
            return drive;
        }

        /// <summary>
        /// While the list is hidden or has no rows, this returns an empty array, so waits on its
        /// length stay false until rows are shown; names come out in the order of Colecao.
        /// </summary>
        static string[] Shown(GridPage grid) =>
            grid.Lista.IsVisible && grid.Source?.Colecao != null ? grid.Source.Colecao.Select(r => r["anex_nome"].ToString()).ToArray() : new string[0];

        /// Adds a file from the source the user picks in the sheet (Câmera, Rolo da Câmera, Arquivos).
        void Upload(string source)
        {
            // btnNovo is disabled until the page is ready, and a tap before that would open no
            // sheet.
            S.RunUntil(() => S.Find<Button>("btnNovo").IsEnabled);
            S.Tap("btnNovo");
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet(source);
        }

        /// Taps a file of the list and picks an action of its sheet.
        void Act(string file, string action)
        {
            S.Tap(file);
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet(action);
        }

        byte[] Blob(string url)
        {
            // No credentials are sent, so this read relies on the container's public access.
            using (var web = new System.Net.Http.HttpClient())
                return web.GetByteArrayAsync(url).Result;
        }

        [Fact]
        public void Drive_lists_the_tenants_files_with_the_quota_bar()
        {
            Stored("tabela-precos.pdf", Pdf(), 358400);
            SignIn();
            var drive = OpenDrive();
            S.RunUntil(() => Shown(drive).Length == 1);
            Assert.Equal(new[] { "tabela-precos.pdf" }, Shown(drive));
            Assert.Equal("350 MB de 500 MB (70%)", S.Find<Label>("total").Text);
            var bar = S.Find<ProgressBar>("progressBar");
            Assert.Equal(Color.FromHex("#FFC107"), bar.ProgressColor);
            // Progress is waited for rather than asserted at once, since it may reach 0.7 only
            // after the label text is set.
            S.RunUntil(() => Math.Abs(bar.Progress - 0.7) < 0.001);
        }

        [Fact]
        public void Upload_from_camera_gallery_and_file_puts_the_file_in_the_tenants_folder_and_an_anexo_row()
        {
            File.WriteAllBytes(Path.Combine(Files, "gallery.png"), Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
            File.WriteAllBytes(Path.Combine(Files, "pick.pdf"), Pdf());
            Restart();
            SignIn();
            var drive = OpenDrive();

            // Each new name is inserted at the front, so the list ends newest first, which is the
            // order the drive is expected to show.
            var names = new List<string>();
            // The camera and the gallery name each photo anew (IMG_...); the picker gives the file's own name.
            foreach (var (source, name, bytes) in new[] { ("Câmera", "IMG_%.jpg", Photo()), ("Rolo da Câmera", "IMG_%.png", File.ReadAllBytes(Path.Combine(Files, "gallery.png"))),
                ("Arquivos", "pick.pdf", File.ReadAllBytes(Path.Combine(Files, "pick.pdf"))) })
            {
                Upload(source);
                // The % pattern matches the IMG_ names that the camera and gallery generate;
                // "pick.pdf" has no % and matches exactly.
                S.RunUntil(() => Query("SELECT * FROM anexo WHERE anex_nome LIKE @n", ("@n", name)).Result.Rows.Count == 1);
                var row = Query("SELECT * FROM anexo WHERE anex_nome LIKE @n", ("@n", name)).Result.Rows.Cast<System.Data.DataRow>().Single();
                names.Insert(0, row["anex_nome"].ToString());
                S.RunUntil(() => Shown(drive).Contains(names[0]));
                // The path is the tenant folder, then a folder of 32 lower-case hex characters,
                // then the file name, so each upload gets its own blob path.
                Assert.Matches($"^{Regex.Escape(arquivo.Uri + "/1/")}[0-9a-f]{{32}}/{Regex.Escape(names[0])}$", row["anex_caminho"].ToString());
                // The app stores the size as bytes / 1000 with integer division, so a 2500-byte
                // file gives "2", unlike the KB used by Stored.
                Assert.Equal((bytes.Length / 1000).ToString(), row["anex_tamanho"].ToString());
                Assert.Equal(124L, row["anex_modu_id"]);
                Assert.Equal("Mobile", row["anex_origem"]);
                Assert.Equal(2L, row["ys_cola_id"]);
                Assert.Equal(bytes, Blob(row["anex_caminho"].ToString()));
            }
            Assert.Equal(names, Shown(drive));

            // Another file of the same name gets a blob of its own; the first keeps its content.
            var first = File.ReadAllBytes(Path.Combine(Files, "pick.pdf"));
            // The same name now holds the photo's bytes, so the fourth upload is a different file
            // under an existing name.
            File.WriteAllBytes(Path.Combine(Files, "pick.pdf"), Photo());
            Upload("Arquivos");
            S.RunUntil(() => Shown(drive).Length == 4);
            // Ordering by anex_id puts the first upload at index 0.
            var paths = Query("SELECT anex_caminho FROM anexo WHERE anex_nome='pick.pdf' ORDER BY anex_id").Result.Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToArray();
            Assert.Equal(first, Blob(paths[0]));
            Assert.Equal(Photo(), Blob(paths[1]));
            Assert.Empty(S.Device.Errors);
        }

        [Fact]
        public void A_file_is_viewed_as_photo_or_pdf_page_shared_and_deleted()
        {
            var photo = Photo();
            var pdf = Pdf();
            Stored("foto-vitrine.jpg", photo, 1);
            Stored("catalogo.pdf", pdf, 1);
            SignIn();
            var drive = OpenDrive();
            S.RunUntil(() => Shown(drive).Length == 2);

            Act("foto-vitrine.jpg", "Visualizar");
            S.RunUntilPage<SvDriveDetalhesFotos>();
            // The editor's Source is read back as a stream and compared byte for byte with the
            // stored blob.
            var source = (StreamImageSource)S.Find<SfImageEditor>("imageViewer").Source;
            using (var shown = new MemoryStream())
            {
                source.Stream(System.Threading.CancellationToken.None).Result.CopyTo(shown);
                Assert.Equal(photo, shown.ToArray());
            }
            S.Back();
            S.RunUntilPage<SvDrive>();

            Act("catalogo.pdf", "Visualizar");
            S.RunUntilPage<SvDriveDetalhes>();
            // Pdf() has one page, so the viewer's label reads "1 / 1".
            Assert.Contains(S.All<Label>(), l => l.Text == "1 / 1");
            S.Back();
            S.RunUntilPage<SvDrive>();

            Act("catalogo.pdf", "Compartilhar");
            S.RunUntil(() => S.Device.ShareRequests.Count == 1);
            // The share's title is the file name, and the shared file holds the blob's bytes.
            var share = (ShareFileRequest)S.Device.ShareRequests[0];
            Assert.Equal("catalogo.pdf", share.Title);
            Assert.Equal(pdf, File.ReadAllBytes(share.File.FullPath));

            Act("foto-vitrine.jpg", "Excluir");
            S.RunUntil(() => S.OpenAlert != null);
            Assert.Equal("Tem certeza que deseja excluir o arquivo?", S.OpenAlert.Message);
            S.AnswerAlert(true);
            S.RunUntil(() => Shown(drive).SequenceEqual(new[] { "catalogo.pdf" }));
            // Deleting is soft: the list drops the file, but the row stays with excluido = 1.
            Assert.Equal(1L, Scalar("SELECT excluido FROM anexo WHERE anex_nome='foto-vitrine.jpg'"));
            Assert.Empty(S.Device.Errors);
        }

        [Fact]
        public void A_sync_carries_the_new_anexo_rows_to_the_server()
        {
            SignIn();
            OpenDrive();
            Upload("Câmera");
            // Convert.ToInt64 accepts whatever numeric type the query returns for COUNT(*).
            S.RunUntil(() => Convert.ToInt64(Scalar("SELECT COUNT(*) FROM anexo WHERE anex_nome LIKE 'IMG_%.jpg'")) == 1);
            var url = Scalar("SELECT anex_caminho FROM anexo WHERE anex_nome LIKE 'IMG_%.jpg'");

            S.OpenMenu();
            S.Tap("btnSincronizar");
            // Sync is given up to 60 seconds; the server row must then carry the same blob URL and
            // ys_cola_id as the phone's row.
            S.RunUntil(() => Convert.ToInt64(Server.Tenant().Scalar("SELECT COUNT(*) FROM anexo WHERE anex_nome LIKE 'IMG_%.jpg'")) == 1, TimeSpan.FromSeconds(60));
            Assert.Equal(url, Server.Tenant().Scalar("SELECT anex_caminho FROM anexo WHERE anex_nome LIKE 'IMG_%.jpg'"));
            Assert.Equal(2L, Server.Tenant().Scalar("SELECT ys_cola_id FROM anexo WHERE anex_nome LIKE 'IMG_%.jpg'"));
        }

        /// Configurações, a double tap on the version, a reason, Enviar; the e-mail the support team gets.
        SmtpMessage SendDatabase(string reason)
        {
            OpenMenu<Configuracao>("Configurações");
            S.Tap("NumeroVersao");
            S.RunUntilPage<EnvioBasePopUp>();
            // The first tap, with no reason typed, must give the "Informe o motivo do envio."
            // toast.
            S.Tap("Enviar");
            S.RunUntil(() => S.Device.Toasts.Contains("Informe o motivo do envio."));
            S.Type("Resposta", reason);
            S.RunUntil(() => S.Find<Button>("BtnEnviar").IsEnabled);
            S.Tap("Enviar");
            // Both conditions are needed: the mail has arrived, and the popup has closed after
            // sending.
            S.RunUntil(() => smtp.ReceivedEmailCount == 1 && !(S.CurrentPage is EnvioBasePopUp), TimeSpan.FromSeconds(60));
            var mail = smtp.ReceivedEmail[0];
            Assert.Contains("support1@company.example", mail.ToAddresses.Select(a => a.Address));
            Assert.Equal("Base de dados (Demo Representações)", mail.Headers["Subject"]);
            Assert.Empty(S.Device.Alerts.Where(a => a.Message == "Falha ao enviar a base de dados."));
            return mail;
        }

        [Fact]
        public void Sending_the_database_to_support_mails_the_database_and_its_xsd()
        {
            SignIn();
            var mail = SendDatabase("Pedido não aparece");
            Assert.Contains("Motivo Envio: Pedido não aparece", mail.MessageParts[0].BodyData);
            var names = mail.MessageParts.Skip(1).Select(p => p.HeaderData).ToArray();
            Assert.Contains(names, h => h.Contains("db.db3"));
            Assert.Contains(names, h => h.Contains("db.xsd"));
            // The database went as attachments, so no anexo row was written.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM anexo"));
        }

        [Fact]
        public void A_database_over_the_size_limit_is_uploaded_and_its_links_mailed()
        {
            SignIn();
            // A table of 25 * 1024 * 1024 = 26214400 zero bytes grows the database file past the
            // app's size limit for attachments.
            using (var data = new Data { Sql = "CREATE TABLE lastro AS SELECT zeroblob(25 * 1024 * 1024) AS b" })
                data.ExecuteQuery().Wait();
            // The size is taken after the table is created, so it matches the file that is sent.
            var size = new FileInfo(Reg.CaminhoBaseDados).Length;

            var mail = SendDatabase("Base grande");
            var body = mail.MessageParts[0].BodyData;
            // With a single part and no attachments, the links must appear in the body.
            Assert.Single(mail.MessageParts);
            foreach (var name in new[] { "db.db3", "db.xsd" })
            {
                // These blobs go straight under the tenant folder with no random folder, so their
                // URLs can be predicted.
                var url = $"{arquivo.Uri}/1/{name}";
                Assert.Contains(url, body);
                Assert.Equal(url, Scalar("SELECT anex_caminho FROM anexo WHERE anex_nome=@n", ("@n", name)));
            }
            // Here anex_tamanho holds the file's full byte count, not bytes / 1000 as drive
            // uploads do.
            Assert.Equal(size.ToString(), Scalar("SELECT anex_tamanho FROM anexo WHERE anex_nome='db.db3'").ToString());
            var blob = arquivo.GetBlockBlobReference("1/db.db3");
            blob.FetchAttributesAsync().Wait();
            Assert.Equal(size, blob.Properties.Length);
        }
    }
}

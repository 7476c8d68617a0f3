/*
 * Collects a reason from the user and sends the app's local database file and its XSD file to a
 * fixed list of mailboxes over SMTP, then closes the popup. The route depends on size. If the
 * combined size is small, both files go as mail attachments. Otherwise Salvar uploads each file to
 * Azure Blob Storage, records the upload in the local anexo table, and returns the blob URL, which
 * goes into the mail body in place of the file.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnvioBasePopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Filled from the Resposta text on each send attempt and read only when the mail body is
        /// built.
        /// </summary>
        private string MotivoEnvio;


        public EnvioBasePopUp()
        {
            InitializeComponent();
        }

        async void BtnFechar_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        async void BtnEnviar_Clicked(object sender, EventArgs e)
        {

            // An empty reason stops here with a toast and returns before Navigation.PopPopupAsync
            // at the end, so the popup stays open for another try.
            if(string.IsNullOrEmpty(Resposta.Text))
            {
                DraroVio.UI.YsToast.Toast("Informe o motivo do envio.", 4);
                return;
            }

            MotivoEnvio = Resposta.Text;

            FileInfo file = new FileInfo(DraroVio.Reg.CaminhoBaseDados);
            FileInfo file2 = new FileInfo(DraroVio.Reg.CaminhoXSD);
            // Each file's size is floored to whole megabytes on its own before the two are added.
            // For example, a database of 25,165,824 bytes gives 24, and a 900 KB XSD gives 0, so a
            // total of about 24.9 MB still counts as 24.
            long tamanho = file.Length / 1024 / 1024;
            tamanho += file2.Length / 1024 / 1024;
 
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Enviando Base de dados..."))
            {

                // At 24 or less the files are attached directly. Above that they are uploaded
                // first and only their URLs are mailed.
                if (tamanho <= 24)
                {
                    try
                    {
                        // Yields once to the UI loop before the blocking Send call below.
                        await Task.Delay(10);

                        SmtpClient mailClient = new SmtpClient(IxlaVo.Classes.SmtpConfig.Host, IxlaVo.Classes.SmtpConfig.Porta);
                        mailClient.Credentials = new NetworkCredential(IxlaVo.Classes.SmtpConfig.Usuario, IxlaVo.Classes.SmtpConfig.Senha);

                        string String_MARCA_CELULAR = string.Format("{0} - {1} - {2}", DeviceInfo.Platform, DeviceInfo.Manufacturer.ToUpper(), DeviceInfo.Model);

                        //resgata versao do app
                        string BUILD_NUMBER;

                        // On iOS the build number is appended in parentheses, giving text like
                        // "1.2 (45)". Other platforms report the version string alone.
                        if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                            BUILD_NUMBER = VersionTracking.CurrentVersion + " (" + VersionTracking.CurrentBuild + ")";
                        else
                            BUILD_NUMBER = VersionTracking.CurrentVersion;

                        mailClient.EnableSsl = IxlaVo.Classes.SmtpConfig.Ssl;

                        MailMessage mail = new MailMessage();
                        mail.To.Add("support1@company.example");
                        mail.To.Add("support2@company.example");
                        mail.To.Add("support3@company.example");
                        mail.To.Add("support4@company.example");
                        mail.To.Add("app-backup@company.example");
                        mail.From = new MailAddress("orders@company.example");
                        mail.Subject = "Base de dados (" + UserSession.CustomerName + ")";
                        // Attachment opens the file at this path, so both files must still exist
                        // when Send runs.
                        mail.Attachments.Add(new Attachment(DraroVio.Reg.CaminhoBaseDados));
                        mail.Attachments.Add(new Attachment(DraroVio.Reg.CaminhoXSD));

                        // The verbatim strings keep their line breaks and leading indentation, so
                        // the body text is laid out one field per line with that indentation.
                        mail.Body += @"
                            SCHEMA: " + UserSession.Schema + @"
                            Enviado por: " + UserSession.UserName + " - " + UserSession.UserEmail + @"
                            Através de um: " + String_MARCA_CELULAR + @"
                            Versão do App: " + AppInfo.Name + " - " + BUILD_NUMBER + @"
                            Motivo Envio: " + MotivoEnvio + @" ";

                        // Send is synchronous, so the calling thread waits for the whole SMTP
                        // exchange while the loading dialog is shown. Any failure is caught below,
                        // shows an alert, and falls through to closing the popup.
                        mailClient.Send(mail);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(AppInfo.Name, "Falha ao enviar a base de dados.", "OK");
                    }
                }
                else
                {
                    try
                    {
                        string CaminhoBaseDados = DraroVio.Reg.CaminhoBaseDados;
                        // The database file is uploaded before the XSD file. If either upload
                        // throws, the outer catch shows the alert and no mail is sent.
                        string UrlCaminhoBaseDados = await Salvar(CaminhoBaseDados);

                        CaminhoBaseDados = DraroVio.Reg.CaminhoXSD;
                        string UrlCaminhoXSD = await Salvar(CaminhoBaseDados);

                        // This inner try separates mail failures from upload failures. Both show
                        // the same alert, but here the uploads and their table rows have already
                        // been made.
                        try
                        {
                            await Task.Delay(10);

                            SmtpClient mailClient = new SmtpClient(IxlaVo.Classes.SmtpConfig.Host, IxlaVo.Classes.SmtpConfig.Porta);
                            mailClient.Credentials = new NetworkCredential(IxlaVo.Classes.SmtpConfig.Usuario, IxlaVo.Classes.SmtpConfig.Senha);

                            string String_MARCA_CELULAR = string.Format("{0} - {1} - {2}", DeviceInfo.Platform, DeviceInfo.Manufacturer.ToUpper(), DeviceInfo.Model);

                            //resgata versao do app
                            string BUILD_NUMBER;

                            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                                BUILD_NUMBER = VersionTracking.CurrentVersion + " (" + VersionTracking.CurrentBuild + ")";
                            else
                                BUILD_NUMBER = VersionTracking.CurrentVersion;

                            mailClient.EnableSsl = IxlaVo.Classes.SmtpConfig.Ssl;

                            MailMessage mail = new MailMessage();
                            mail.To.Add("support1@company.example");
                            mail.To.Add("support2@company.example");
                            mail.To.Add("support3@company.example");
                            mail.To.Add("support4@company.example");
                            mail.To.Add("app-backup@company.example");
                            mail.From = new MailAddress("orders@company.example");
                            mail.Subject = "Base de dados (" + UserSession.CustomerName + ")";
                            // The body carries the blob URLs returned by Salvar instead of
                            // attachments, followed by the same session and device details used in
                            // the attachment route.
                            mail.Body = @"
                                Caminho Base Dados: " + UrlCaminhoBaseDados + @"
                                Caminho XSD: " + UrlCaminhoXSD + @"
                                SCHEMA: " + UserSession.Schema + @"
                                Enviado por: " + UserSession.UserName + " - " + UserSession.UserEmail + @"
                                Através de um: " + String_MARCA_CELULAR + @"
                                Versão do App: " + AppInfo.Name + " - " + BUILD_NUMBER + @"
                                Motivo Envio: " + MotivoEnvio;

                            mailClient.Send(mail);
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert(AppInfo.Name, "Falha ao enviar a base de dados.", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(AppInfo.Name, "Falha ao enviar a base de dados.", "OK");
                    }
                }
            }

            // Reached after success or after any caught failure, so the popup closes either way
            // once a reason was given.
            await Navigation.PopPopupAsync();
        }

        public async Task<string> Salvar(string caminhoFoto)
        {
            // dados de apoio
            string tabelaReferenciada = "anexo";
            // These are the column names of the anexo table that the INSERT below fills.
            string campoUrl = "anex_caminho";
            string campoNomeArquivo = "anex_nome";
            string campoTamanhoArquivo = "anex_tamanho";
            string anex_modu_id = "anex_modu_id";
            string anex_origem = "anex_origem";

            // variáveis
            string urlImagem = "VAZIO";

            // The arguments are title, no cancel action, no cancel text, shown at once, and a
            // black mask. This dialog appears while the caller's own loading dialog is still open.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Enviando Base", null, null, true, Acr.UserDialogs.MaskType.Black))
            {
                // envia imagem para o blob azure
                var StorageAccount = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(IxlaVo.Classes.StorageConfig.ConnectionString);
                var Client = StorageAccount.CreateCloudBlobClient();
                // Blob names combine the customer ID and the bare file name, so the same file sent
                // twice by one customer maps to the same blob.
                var container = Client.GetContainerReference("arquivo");

                string fileName = System.IO.Path.GetFileName(caminhoFoto);

                // conecta com o azure

                var arquivoAzure = container.GetBlockBlobReference(UserSession.CustomerID + "/" + fileName);

                // envia arquivo

                await arquivoAzure.UploadFromFileAsync(caminhoFoto);

                // pega url

                urlImagem = arquivoAzure.Uri.ToString();

                // salva referencia no banco de dados
                using (Data dados = new Data())
                {
                    // Each part of the INSERT is added only when its name is non-null. With the
                    // names set above, every optional column is included.
                    if (tabelaReferenciada != null)
                    {
                        StringBuilder SQL = new StringBuilder();
                        StringBuilder VALUES = new StringBuilder();

                        // The column list and the VALUES list are built in parallel so that each
                        // column has a placeholder in the same position. The result is INSERT INTO
                        // anexo
                        // (anex_caminho,anex_nome,anex_tamanho,anex_modu_id,anex_origem,ys_cola_id)
                        // VALUES (@anex_caminho,@anex_nome,...,@ys_cola_id).
                        SQL.Append("INSERT INTO " + tabelaReferenciada + " (" + campoUrl);
                        VALUES.Append(") VALUES (@" + campoUrl);

                        if (campoNomeArquivo != null)
                        {
                            SQL.Append("," + campoNomeArquivo);
                            VALUES.Append(",@" + campoNomeArquivo);
                            dados.AddParameter("@" + campoNomeArquivo, fileName);
                        }

                        if (campoTamanhoArquivo != null)
                        {
                            FileInfo fileInfo = new FileInfo(caminhoFoto);

                            SQL.Append("," + campoTamanhoArquivo);
                            VALUES.Append(",@" + campoTamanhoArquivo);
                            // The size is stored in bytes, unlike the megabyte figure used by the
                            // caller.
                            dados.AddParameter("@" + campoTamanhoArquivo, fileInfo.Length);
                        }

                        if (anex_modu_id != null)
                        {
                            SQL.Append("," + anex_modu_id);
                            VALUES.Append(",@" + anex_modu_id);
                            dados.AddParameter("@" + anex_modu_id, 124);
                        }

                        if (anex_origem != null)
                        {
                            SQL.Append("," + anex_origem);
                            VALUES.Append(",@" + anex_origem);
                            dados.AddParameter("@" + anex_origem, "Mobile");
                        }

                        SQL.Append(",ys_cola_id");
                        VALUES.Append(",@ys_cola_id");
                        // The session's UserID is stored on every row, whatever the optional
                        // columns above contain.
                        dados.AddParameter("@ys_cola_id", UserSession.UserID);

                        // The VALUES builder starts with ") VALUES (", which closes the column
                        // list before the placeholders are appended. The last ")" closes the
                        // placeholder list.
                        SQL.Append(VALUES.ToString());
                        SQL.Append(")");

                        dados.Sql = SQL.ToString();
                        // The URL parameter is added after the others, but the statement refers to
                        // it by name.
                        dados.AddParameter("@" + campoUrl, urlImagem);
                        await dados.ExecuteQuery();
                    }
                }            
            }

            // When no exception occurs, this returns the blob URI assigned after the upload.
            return urlImagem;
        }
    }
}

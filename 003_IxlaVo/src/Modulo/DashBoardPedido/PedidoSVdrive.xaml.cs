/*
 * Lists the attachments of one order in a grid page and lets the user add, view, share or delete
 * them. Adding a file starts in MostrarFormPage without a row: the camera, the photo gallery or a
 * file picker each yields a local file path, and Salvar uploads that file to Azure blob storage,
 * inserts an anexo row tied to Pedi_id and calls Popular. With a row, MostrarFormPage offers
 * actions, and Excluir is shown only when a permission check allows it. Visualizar picks a detail
 * page by file extension. All of MostrarFormPage's actions first require internet access.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using static Xamarin.Essentials.Permissions;

namespace IxlaVo.Modulo.DashBoardPedido
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidoSVdrive : YSPages.SVGridPage
    {
        /// <summary>
        /// Pedi_id is set before InitializeComponent, so it already holds the order id when the
        /// component is set up. The two messages are the texts shown when the order has no files,
        /// and SelecionarItens is turned off for this list.
        /// </summary>
        public PedidoSVdrive(int pedi_id) : base(18)
        {
            this.Pedi_id = pedi_id;
            this.InitializeComponent();
            this.MensagemNenhumRegistroTitulo = "Nenhum arquivo encontrado.";
            this.MensagemNenhumRegistroSubTitulo = "Associe um arquivo a este pedido.";
            this.SelecionarItens = false;
        }

        /// <summary>
        /// The order whose attachments are listed and saved. ManipularConsulta filters by it and
        /// Salvar writes it into anex_pedi_id.
        /// </summary>
        public int Pedi_id { get; set; }

        public override void ManipularConsulta(Data dados)
        {
            dados.Sql = dados.Sql.Replace("{0}", "AND anex_pedi_id=@anex_pedi_id {0}");
            dados.AddParameter("@anex_pedi_id", this.Pedi_id);
        }

        /// <summary>
        /// Opens the stored file of a row in a viewer page chosen by its extension. A null row does
        /// nothing.
        /// </summary>
        public async Task Visualizar(YsDataRow linha)
        {
            if (linha != null)
            {
                // The path is lowercased before its extension is taken, so "Foto.JPG" gives ".jpg"
                // and matches the image branch.
                var info_arquivo = System.IO.Path.GetExtension(linha["anex_caminho"].ToString().ToLowerInvariant());

                if (info_arquivo == ".png" || info_arquivo == ".jpg" || info_arquivo == ".jpeg")
                {
                    using (UserDialogs.Instance.Loading("Carregando"))
                    {
                        // The loading dialog stays up for 300 ms and is closed by the using block
                        // only after the page push completes.
                        await Task.Delay(300);
                        var pg = new SvDriveDetalhesFotos(linha["anex_caminho"].ToString());
                        await this.Navigation.PushAsync(pg, true);
                    }
                }
                else if (info_arquivo == ".doc" || info_arquivo == ".docx" || info_arquivo == ".pdf" || info_arquivo == ".xls" || info_arquivo == ".xlsx")
                {
                    using (UserDialogs.Instance.Loading("Carregando"))
                    {
                        await Task.Delay(300);

                        var pg = new SvDriveDetalhes(linha["anex_caminho"].ToString());

                        await this.Navigation.PushAsync(pg, true);
                    }
                }
                else
                {
                    // Any other extension, or a path with no extension (which gives an empty
                    // string), only shows this toast.
                    UserDialogs.Instance.Toast("Formato do arquivo não pode ser visualizado!", TimeSpan.FromSeconds(3));
                }
            }
        }

        /// <summary>
        /// Without a row, this adds a new attachment from a chosen source. With a row, it offers
        /// actions on that attachment. Nothing happens offline except a toast.
        /// </summary>
        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (linha == null)
                {
                    // DisplayActionSheet returns the tapped button text, or "Cancelar" or null on
                    // cancel. Those values match none of the branches below and reach the final
                    // return.
                    string resultado = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, new[] { "Câmera", "Rolo da Câmera", "Arquivos" });

                    if (resultado == "Câmera")
                    {
                        try
                        {
                            await CrossMedia.Current.Initialize();

                            if (!CrossMedia.Current.IsTakePhotoSupported || !CrossMedia.Current.IsCameraAvailable)
                            {
                                UserDialogs.Instance.Toast("Nenhuma câmera encontrada.", TimeSpan.FromSeconds(3));
                                return;
                            }

                            // false.Equals(1) compares a bool with a boxed int, so it evaluates to
                            // false and the photo is not saved to the album.
                            using (var foto = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                CompressionQuality = Convert.ToInt32(90),
                                RotateImage = true,
                                SaveToAlbum = false.Equals(1)
                            }))
                            {

                                if (foto == null)
                                    return;

                                var caminhoFoto = "";

                                // On iOS the photo is rewritten with its rotation applied into the
                                // app's temporary directory, and that copy is what gets uploaded.
                                // On other platforms the original path is used directly.
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    using (var memoryStream = new MemoryStream())
                                    {
                                        foto.GetStreamWithImageRotatedForExternalStorage().CopyTo(memoryStream);

                                        caminhoFoto = DraroVio.Reg.DiretorioTemporario + "/" + System.IO.Path.GetFileName(foto.Path);

                                        File.WriteAllBytes(caminhoFoto, memoryStream.ToArray());
                                    }
                                }
                                else
                                {
                                    caminhoFoto = foto.Path;
                                }

                                await Salvar(caminhoFoto);

                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            UserDialogs.Instance.Toast("O aplicativo não tem permissão para acessar a câmera.", TimeSpan.FromSeconds(3));
                            return;
                        }
                    }
                    if (resultado == "Rolo da Câmera")
                    {
                        try
                        {
                            await CrossMedia.Current.Initialize();

                            if (!CrossMedia.Current.IsPickPhotoSupported)
                            {
                                UserDialogs.Instance.Toast("Galeria de fotos não encontrada.", TimeSpan.FromSeconds(3));
                                return;
                            }

                            // A null result means the user left the gallery without picking a
                            // photo.
                            using (var foto = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions() { CompressionQuality = Convert.ToInt32(90) }))
                            {
                                if (foto == null)
                                    return;

                                var caminhoFoto = foto.Path;

                                await Salvar(caminhoFoto);

                                return;
                            }


                        }
                        catch (Exception ex)
                        {
                            UserDialogs.Instance.Toast("O aplicativo não tem permissão para acessar o rolo da câmera.", TimeSpan.FromSeconds(3));
                            return;
                        }
                    }
                    if (resultado == "Arquivos")
                    {
                        //permissoes
                        try
                        {
                            // The storage permissions are checked together. A Denied result for
                            // either one stops the flow before the picker opens.
                            PermissionStatus statusWrite = await Xamarin.Essentials.Permissions.RequestAsync<Permissions.StorageWrite>();
                            PermissionStatus statusRead = await Xamarin.Essentials.Permissions.RequestAsync<Permissions.StorageRead>();

                            if (statusWrite == PermissionStatus.Denied || statusRead == PermissionStatus.Denied)
                            {
                                UserDialogs.Instance.Toast("O aplicativo não tem permissão para acessar os arquivos do dispositivo.", TimeSpan.FromSeconds(3));
                                return;
                            }

                            var arquivo1 = await CrossFilePicker.Current.PickFile();

                            if (arquivo1 != null)
                            {
                                string fileName = arquivo1.FileName;
                                byte[] documentData = arquivo1.DataArray;

                                // On Android the picked bytes are written to the Download folder
                                // under the picked file name, which replaces any file of that name
                                // already there. Salvar then receives a real file path it can
                                // upload and measure.
                                if (Device.RuntimePlatform == "Android")
                                {
                                    var folderref = Path.Combine("/storage/emulated/0/Download/", fileName);

                                    using (var memoryStream = new MemoryStream())
                                    {
                                        File.WriteAllBytes(folderref, documentData);
                                    }

                                    await Salvar(folderref);
                                }
                                else
                                {
                                    // On other platforms the picker's own file path is passed to
                                    // Salvar.
                                    var filePath = arquivo1.FilePath;

                                    await Salvar(filePath);

                                }
                            }
                            else
                            {
                                return;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Unlike the camera and gallery branches, an error here shows the full
                            // exception text in an alert.
                            await this.DisplayAlert(AppInfo.Name, ex.ToString(), "OK");
                            return;
                        }

                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // Deletion is offered only when the user holds the permission. When that
                    // permission is flagged as restricted, the attachment's ys_cola_id must also
                    // equal the current user. For example, permitido true, restrito true and an
                    // uploader id of 7 with UserID 9 hides Excluir.
                    bool podeExcluir = true;
                    var permissao = await User.CheckPermissionRestrict(this.ModuleId, 5);
                    bool permitido = permissao.Item1;
                    bool restrito = permissao.Item2;

                    if (!permitido)
                        podeExcluir = false;

                    if (permitido && restrito)
                    {
                        using (var dados = new Data())
                        {
                            dados.Sql = "SELECT ys_cola_id FROM anexo WHERE anex_id=@anex_id";
                            dados.AddParameter("@anex_id", linha["anex_id"]);
                            // The uploader is read from the database by anex_id, not from the grid
                            // row.
                            int colaboradorArquivo = await dados.GetInteger();

                            if (colaboradorArquivo != UserSession.UserID)
                                podeExcluir = false;
                        }
                    }

                    string acao = string.Empty;

                    if (podeExcluir)
                        acao = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, new[] { "Visualizar", "Compartilhar", "Excluir" });
                    else
                        acao = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, new[] { "Visualizar", "Compartilhar" });

                    // Null means the sheet was dismissed. "Cancelar" falls through, because it
                    // matches none of the three actions.
                    if (acao == null)
                        return;

                    if (acao.Equals("Visualizar"))
                    {
                        await Visualizar(linha);
                    }
                    else if (acao.Equals("Compartilhar"))
                    {
                        await Compartilhar(linha["anex_caminho"].ToString(), linha["anex_nome"].ToString());
                    }
                    else if (acao.Equals("Excluir"))
                    {
                        // ExcluirRegistro runs only after the user confirms with "Sim".
                        if (await this.DisplayAlert(AppInfo.Name, "Tem certeza que deseja excluir o arquivo?", "Sim", "Não"))
                        {
                            await this.ExcluirRegistro(Convert.ToInt32(linha["anex_id"]));
                        }
                    }
                }
            }
            else
            {
                UserDialogs.Instance.Toast("Você precisa estar conectado a internet.", TimeSpan.FromSeconds(3));
            }
        }

        /// <summary>
        /// Gets a shareable local file for the stored path from FilesHelper.BaixarArquivo and hands
        /// it to the system share sheet, titled with the attachment name.
        /// </summary>
        public async Task Compartilhar(string path, string name)
        {
            FilesHelper filesHelper = new FilesHelper();
            var compartilhado = filesHelper.BaixarArquivo(path);

            await Share.RequestAsync(new ShareFileRequest
            {
                Title = name,
                File = new ShareFile(compartilhado)
            });
        }

        /// <summary>
        /// Uploads the local file, then records it. The blob's URL goes into anex_caminho, and the
        /// local file name and size are stored with it. The file must still exist after the upload,
        /// because FileInfo reads its length afterwards.
        /// </summary>
        public async Task Salvar(string caminhoFoto)
        {
            string tabelaReferenciada = "anexo";
            string campoUrl = "anex_caminho";
            string campoNomeArquivo = "anex_nome";
            string campoTamanhoArquivo = "anex_tamanho";
            string anex_modu_id = "anex_modu_id";
            string anex_origem = "anex_origem";

            using (UserDialogs.Instance.Loading("Salvando Imagem"))
            {
                // Every upload goes to the "arquivo" container of the account in
                // StorageConfig.ConnectionString.
                var container = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(IxlaVo.Classes.StorageConfig.ConnectionString)
                                            .CreateCloudBlobClient().GetContainerReference("arquivo");
                var fileName = System.IO.Path.GetFileName(caminhoFoto);

                // The blob name is CustomerID + "/" + a unique folder + "/" + file name, so every
                // upload gets its own blob even when file names repeat, and the extension stays last.
                var arquivoAzure = container.GetBlockBlobReference(UserSession.CustomerID.ToString() + "/" + Guid.NewGuid().ToString("N") + "/" + fileName);
                await arquivoAzure.UploadFromFileAsync(caminhoFoto);
                string Url = arquivoAzure.Uri.ToString();

                using (var dados = new Data())
                {
                    // The table and column names are all non-null constants, so each optional
                    // block below runs. The insert always carries the same seven columns.
                    if (tabelaReferenciada != null)
                    {
                        StringBuilder sqlCols = new StringBuilder();
                        StringBuilder sqlValues = new StringBuilder();

                        // Columns and parameter names are built in two parallel builders and
                        // joined at the end. The result is "INSERT INTO anexo (anex_caminho,
                        // anex_pedi_id,anex_nome,anex_tamanho,anex_modu_id,anex_origem,ys_cola_id)
                        // VALUES (@anex_caminho,
                        // @pedi_id,@anex_nome,@anex_tamanho,@anex_modu_id,@anex_origem,@ys_cola_id)".
                        sqlCols.Append("INSERT INTO " + tabelaReferenciada + " (" + campoUrl + ", anex_pedi_id");
                        sqlValues.Append(") VALUES (@" + campoUrl + ", @pedi_id");
                        dados.AddParameter("@pedi_id", this.Pedi_id);

                        if (campoNomeArquivo != null)
                        {
                            sqlCols.Append("," + campoNomeArquivo);
                            sqlValues.Append(",@" + campoNomeArquivo);
                            // The stored name is the local file name only, without the blob folder
                            // prefix.
                            dados.AddParameter("@" + campoNomeArquivo, fileName);
                        }

                        if (campoTamanhoArquivo != null)
                        {
                            FileInfo file = new FileInfo(caminhoFoto);
                            sqlCols.Append("," + campoTamanhoArquivo);
                            sqlValues.Append(",@" + campoTamanhoArquivo);
                            dados.AddParameter("@" + campoTamanhoArquivo, file.Length);
                        }
                        if (anex_modu_id != null)
                        {
                            sqlCols.Append("," + anex_modu_id);
                            sqlValues.Append(",@" + anex_modu_id);
                            dados.AddParameter("@" + anex_modu_id, 35);
                        }
                        if (anex_origem != null)
                        {
                            sqlCols.Append("," + anex_origem);
                            sqlValues.Append(",@" + anex_origem);
                            dados.AddParameter("@" + anex_origem, "Mobile");
                        }

                        sqlCols.Append(",ys_cola_id");
                        sqlValues.Append(",@ys_cola_id");
                        dados.AddParameter("@ys_cola_id", UserSession.UserID);

                        sqlCols.Append(sqlValues.ToString());
                        sqlCols.Append(")");

                        dados.Sql = sqlCols.ToString();
                        // The URL parameter is added last, but it still binds by name to
                        // @anex_caminho, the first value.
                        dados.AddParameter("@" + campoUrl, Url);
                        await dados.ExecuteQuery();
                    }
                }

                // Popular is called inside the loading dialog, so the dialog stays up until it
                // finishes. Popular runs only after the insert completes.
                await this.Popular(true);
            }
        }

    }
}

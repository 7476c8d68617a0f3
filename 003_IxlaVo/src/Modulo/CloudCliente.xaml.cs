/*
 * Shows the files attached to one client and lets the user add, view, share or delete them. The
 * grid query is narrowed to the client by injecting a filter into the base SQL. MostrarFormPage
 * with no row is the add flow: the chosen source (camera, photo gallery or file picker) yields a
 * local path, and Salvar uploads it to Azure Blob storage, inserts an anexo row holding the blob
 * URL and reloads the grid. With a row, it offers view and share, plus delete when the permission
 * and creator checks allow it. Every action first requires internet access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.FilePicker;
using Microsoft.WindowsAzure.Storage;
using Plugin.Media;
using Plugin.Media.Abstractions;
using IxlaVo.YSPages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloudCliente : SVGridPage
    {
        /// <summary>
        /// Set once by the constructor; it filters the grid query, forms the second segment of each
        /// blob name and fills anex_clie_id on insert.
        /// </summary>
        public int IdCliente { get; set; }

        public CloudCliente(int id) : base(18)
        {
            IdCliente = id;

            InitializeComponent();

            // Texts shown when the filtered query returns no rows.
            this.MensagemNenhumRegistroTitulo = "Nenhum arquivo encontrado.";
            this.MensagemNenhumRegistroSubTitulo = "Associe um arquivo a este cliente.";
            this.SelecionarItens = false;
        }

        public override void ManipularConsulta(Data dados)
        {
            // The added condition starts with AND, so the base SQL must already have a WHERE
            // before "{0}". The placeholder is kept after it so further text can still be
            // injected: "... WHERE x {0}" becomes "... WHERE x AND anex_clie_id=@clie_id {0}".
            dados.Sql = dados.Sql.Replace("{0}", "AND anex_clie_id=@clie_id {0}");
            dados.AddParameter("@clie_id", this.IdCliente);
        }

        public async Task Visualizar(YsDataRow linha)
        {
            if (linha != null)
            {
                // The extension is lower-cased, so a stored "FOTO.JPG" matches ".jpg". The path is
                // the blob URL written by Salvar.
                string extensao = Path.GetExtension(linha["anex_caminho"].ToString().ToLowerInvariant());
                if (extensao == ".png" || extensao == ".jpg" || extensao == ".jpeg")
                {
                    // The loading overlay stays up until the page push finishes and is disposed
                    // when the using block ends.
                    using (var dialog = UserDialogs.Instance.Loading("Carregando", null, null, true, MaskType.None))
                    {
                        // Waits 300 ms with the overlay shown before the viewer page is built.
                        await Task.Delay(300);
                        var page = new SvDriveDetalhesFotos(linha["anex_caminho"].ToString());

                        await Navigation.PushAsync(page, true);
                    }
                }
                else if (extensao == ".doc" || extensao == ".docx" || extensao == ".pdf" || extensao == ".xls" || extensao == ".xlsx")
                {
                    using (var dialog = UserDialogs.Instance.Loading("Carregando", null, null, true, MaskType.None))
                    {
                        await Task.Delay(300);
                        // Document types go to SvDriveDetalhes, while images use the photo page
                        // above. Any other extension only shows an alert.
                        var page = new SvDriveDetalhes(linha["anex_caminho"].ToString());

                        await Navigation.PushAsync(page, true);
                    }
                }
                else
                    await DisplayAlert("Formato do arquivo não pode ser visualizado!", "OK");
            }
        }

        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
            // Both the add flow and the row actions run only with internet; otherwise the alert at
            // the end is shown.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // A null row means a new attachment; a non-null row is an existing file the user
                // tapped.
                if (linha == null)
                {
                    // The returned button text is compared literally below, so these labels must
                    // match the checks exactly. "Cancelar" or a dismissed sheet matches no branch.
                    var sourceType = await base.DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Câmera", "Rolo da Câmera", "Arquivos");

                    if (sourceType == "Câmera")
                    {
                        try
                        {
                            // Initialize must run before the support and availability flags are
                            // read.
                            await CrossMedia.Current.Initialize();
                            if (!CrossMedia.Current.IsTakePhotoSupported || !CrossMedia.Current.IsCameraAvailable)
                            {
                                UserDialogs.Instance.Toast("Nenhuma câmera encontrada.", TimeSpan.FromSeconds(3));
                                return;
                            }

                            // SaveToAlbum false keeps the photo out of the device gallery.
                            // RotateImage and quality 90 shape the captured file.
                            using (var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                CompressionQuality = 90,
                                RotateImage = true,
                                SaveToAlbum = false
                            }))
                            {
                                // A null file means the user closed the camera without taking a
                                // photo.
                                if (file == null)
                                    return;

                                string caminhoImagem;
                                // On iOS the rotated image stream is copied into a file under
                                // Reg.DiretorioTemporario with the same name, and that copy is
                                // uploaded. Other platforms upload file.Path directly.
                                if (Device.RuntimePlatform == "iOS")
                                {
                                    using (var ms = new MemoryStream())
                                    {
                                        file.GetStreamWithImageRotatedForExternalStorage().CopyTo(ms);
                                        caminhoImagem = Reg.DiretorioTemporario + "/" + Path.GetFileName(file.Path);
                                        File.WriteAllBytes(caminhoImagem, ms.ToArray());
                                    }
                                }
                                else
                                    caminhoImagem = file.Path;

                                await Salvar(caminhoImagem);
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception in this block, including one raised inside Salvar,
                            // ends with this permission toast.
                            UserDialogs.Instance.Toast("O aplicativo não tem permissão para acessar a câmera.", TimeSpan.FromSeconds(3));
                            return;
                        }

                    }

                    // These are separate ifs, but sourceType holds a single label, so at most one
                    // branch runs.
                    if (sourceType == "Rolo da Câmera")
                    {
                        try
                        {
                            await CrossMedia.Current.Initialize();
                            if (!CrossMedia.Current.IsPickPhotoSupported)
                            {
                                await DisplayAlert(AppInfo.Name, "Galeria de fotos não encontrada.", "OK");
                                return;
                            }

                            using (var filePhoto = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                            {
                                CompressionQuality = 90
                            }))
                            {
                                // Null when the user leaves the gallery without choosing a photo.
                                if (filePhoto == null)
                                    return;

                                var caminhoImagem = filePhoto.Path;
                                await Salvar(caminhoImagem);
                            }
                        }
                        catch (Exception)
                        {
                            UserDialogs.Instance.Toast("O aplicativo não tem permissão para acessar o rolo câmera.", TimeSpan.FromSeconds(3));
                            return;
                        }
                    }

                    if (sourceType == "Arquivos")
                    {
                        try
                        {
                            // Only an explicit Denied for either permission stops the flow; any
                            // other status continues to the picker.
                            var storageWritePermission = await Permissions.RequestAsync<Permissions.StorageWrite>();
                            var storageReadPermission = await Permissions.RequestAsync<Permissions.StorageRead>();

                            if (storageWritePermission == PermissionStatus.Denied || storageReadPermission == PermissionStatus.Denied)
                            {
                                UserDialogs.Instance.Toast("O aplicativo não tem permissão para acessar os arquivos do dispositivo.", TimeSpan.FromSeconds(3));
                                return;
                            }

                            // A null result means the picker was cancelled. DataArray holds the
                            // picked file's bytes.
                            var picker = await CrossFilePicker.Current.PickFile();
                            if (picker == null)
                                return;

                            var fileName = picker.FileName;
                            var fileByteArray = picker.DataArray;

                            // On Android the bytes are written into the public Download folder
                            // under the picked name, replacing any file of that name there, and
                            // that copy is uploaded. Elsewhere the picker's own FilePath is used.
                            if (Device.RuntimePlatform == "Android")
                            {
                                var caminhoImagem = Path.Combine("/storage/emulated/0/Download/", fileName);
                                using (var ms = new MemoryStream())
                                {
                                    File.WriteAllBytes(caminhoImagem, fileByteArray);
                                }

                                await Salvar(caminhoImagem);
                            }
                            else
                            {
                                var caminhoImagem = picker.FilePath;
                                await Salvar(caminhoImagem);
                            }
                        }
                        catch (Exception aux)
                        {
                            // The full exception text is shown to the user.
                            await DisplayAlert(AppInfo.Name, aux.ToString(), "OK");
                            return;
                        }
                    }
                    else
                        return;
                }
                else
                {
                    // Delete starts allowed and is removed by the checks below.
                    var podeExcluir = true;
                    (bool c, bool p) = await User.CheckPermissionRestrict(this.ModuleId, 5);
                    // When c is false, Excluir is not offered at all.
                    if (!c)
                        podeExcluir = false;

                    // When both flags are true, delete is limited to the file's creator. For
                    // example, creator 12 and session user 15 gives podeExcluir false. With c true
                    // and p false, any user may delete.
                    if (c && p)
                    {
                        using (var dados = new Data())
                        {
                            dados.Sql = "SELECT ys_cola_id FROM anexo WHERE anex_id=@anex_id";
                            dados.AddParameter("@anex_id", linha["anex_id"]);

                            // Reads back the ys_cola_id that Salvar stored when the file was
                            // added.
                            var colaboradorCriou = await dados.GetInteger();
                            if (colaboradorCriou != UserSession.UserID)
                                podeExcluir = false;
                        }
                    }

                    string acao = string.Empty;
                    // The two sheets differ only by the Excluir option.
                    if (podeExcluir)
                        acao = await base.DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Visualizar", "Compartilhar", "Excluir");
                    else
                        acao = await base.DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Visualizar", "Compartilhar");

                    // A dismissed sheet returns null, and the Equals calls below would fail on
                    // null.
                    if (acao == null)
                        return;

                    if (acao.Equals("Visualizar"))
                        await this.Visualizar(linha);

                    if (acao.Equals("Compartilhar"))
                        await this.Compartilhar(linha["anex_caminho"].ToString(), linha["anex_nome"].ToString());

                    if (acao.Equals("Excluir"))
                    {
                        if (await DisplayAlert(AppInfo.Name, "Tem certeza que deseja excluir o arquivo?", "Sim", "Não"))
                        {
                            // Passes anex_id to the base class after the user confirms.
                            await base.ExcluirRegistro(Convert.ToInt32(linha["anex_id"]));
                        }
                    }
                }

            }
            else
            {
                await DisplayAlert("Você precisa estar conectado a internet.", "OK");
            }
        }

        /// <summary>
        /// Takes the stored blob path and the display name, which becomes the share sheet title.
        /// </summary>
        public async Task Compartilhar(string path,string name)
        {
            FilesHelper fp = new FilesHelper();
            // FilesHelper.BaixarArquivo returns the local file that ShareFile wraps.
            var file = fp.BaixarArquivo(path);

            await Share.RequestAsync(new ShareFileRequest
            {
                Title = name,
                File = new ShareFile(file)
            });
        }

        /// <summary>
        /// Uploads the local file first and then records it, so the row always carries a URL that
        /// already exists. The column names are fixed locals, so every optional column below is
        /// included.
        /// </summary>
        public async Task Salvar(string caminhoFoto)
        {
            string tabelaReferenciada = "anexo";
            string campoUrl = "anex_caminho";
            string campoNomeArquivo = "anex_nome";
            string campoTamanhoArquivo = "anex_tamanho";
            string anex_modu_id = "anex_modu_id";
            string anex_origem = "anex_origem";

            // The overlay covers the upload, the insert and the grid reload.
            using (UserDialogs.Instance.Loading("Salvando Imagem", null, null, true, MaskType.None))
            {
                CloudStorageAccount cloudStorageAccount = CloudStorageAccount.Parse(IxlaVo.Classes.StorageConfig.ConnectionString);

                CloudBlobClient cloudBlobClient = cloudStorageAccount.CreateCloudBlobClient();

                // Every attachment goes into the "arquivo" container.
                CloudBlobContainer cloudBlobContainer = cloudBlobClient.GetContainerReference("arquivo");

                // The local file name becomes both the last blob segment and the anex_nome value.
                var nomgen = Path.GetFileName(caminhoFoto);
                // The blob name is the session CustomerID, IdCliente, a unique folder, then the local
                // file name (CustomerID 7, IdCliente 3 and "IMG_1.jpg" give "7/3/<folder>/IMG_1.jpg"), so
                // a second file with the same name for the same client gets a blob of its own.
                CloudBlockBlob cloudBlockBlob = cloudBlobContainer.GetBlockBlobReference(UserSession.CustomerID.ToString() + "/" + IdCliente.ToString() + "/" + Guid.NewGuid().ToString("N") + "/" + nomgen);

                // If the upload throws, no row is inserted and the exception reaches the caller.
                await cloudBlockBlob.UploadFromFileAsync(caminhoFoto);

                // This blob URI is what anex_caminho stores, and Visualizar and Compartilhar later
                // read it.
                var pathFoto = cloudBlockBlob.Uri.ToString();

                using (var dados = new Data())
                {
                    if (tabelaReferenciada != null)
                    {
                        StringBuilder strInsert = new StringBuilder();
                        StringBuilder strInsertValues = new StringBuilder();
                        // The column list and the VALUES list are built side by side. The result
                        // is "INSERT INTO anexo (anex_caminho,
                        // anex_clie_id,anex_nome,anex_tamanho,anex_modu_id,anex_origem,ys_cola_id)
                        // VALUES (@anex_caminho,
                        // @clie_id,@anex_nome,@anex_tamanho,@anex_modu_id,@anex_origem,@ys_cola_id)".
                        strInsert.Append("INSERT INTO " + tabelaReferenciada + " (" + campoUrl + ", anex_clie_id");
                        // This half begins with ") VALUES (", so appending it closes the column
                        // list.
                        strInsertValues.Append(") VALUES (@" + campoUrl + ", @clie_id");

                        dados.AddParameter("@clie_id", IdCliente);

                        if (campoNomeArquivo != null)
                        {
                            strInsert.Append("," + campoNomeArquivo);
                            strInsertValues.Append(",@" + campoNomeArquivo);
                            dados.AddParameter("@" + campoNomeArquivo, nomgen);
                        }

                        if (campoTamanhoArquivo != null)
                        {
                            // The size stored is the local file's length in bytes.
                            var info = new FileInfo(caminhoFoto);

                            strInsert.Append("," + campoTamanhoArquivo);
                            strInsertValues.Append(",@" + campoTamanhoArquivo);
                            dados.AddParameter("@" + campoTamanhoArquivo, info.Length);
                        }

                        if (anex_modu_id != null)
                        {
                            strInsert.Append("," + anex_modu_id);
                            strInsertValues.Append(",@" + anex_modu_id);
                            // A fixed 26 is stored in anex_modu_id for every attachment added
                            // here.
                            dados.AddParameter("@" + anex_modu_id, 26);
                        }

                        if (anex_origem != null)
                        {
                            strInsert.Append("," + anex_origem);
                            strInsertValues.Append(",@" + anex_origem);
                            dados.AddParameter("@" + anex_origem, "Mobile");
                        }

                        strInsert.Append(",ys_cola_id");
                        strInsertValues.Append(",@ys_cola_id");
                        // Records the uploader; the creator check in MostrarFormPage reads this
                        // value back.
                        dados.AddParameter("@ys_cola_id", UserSession.UserID);

                        // Joins the two halves and closes the VALUES list.
                        strInsert.Append(strInsertValues.ToString());
                        strInsert.Append(")");

                        dados.Sql = strInsert.ToString();
                        // The blob URL is bound last; the parameter name matches the @anex_caminho
                        // placeholder at the start of VALUES.
                        dados.AddParameter("@" + campoUrl, pathFoto);
                        await dados.ExecuteQuery();
                    }
                }

                // Reloads the grid inside the overlay so the new file appears once saving
                // completes.
                await this.Popular(true);
            }
        }
    }
}

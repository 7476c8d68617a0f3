/*
 * Lists, views, shares, uploads and deletes file attachments stored in the anexo table, with the
 * file contents held in Azure blob storage. MostrarFormPage is the entry point and requires
 * internet access. With no row, it asks for a camera photo, a gallery photo or a device file, then
 * hands the resulting local path to Salvar. Salvar uploads the file, inserts an anexo row holding
 * the blob URI, and refreshes the grid with Popular(true). With an existing row, it offers
 * Visualizar, Compartilhar or deletion through ExcluirRegistro, and deletion depends on the
 * module's Delete permission and, under restricted control, on the row's owner.
 */
using Acr.UserDialogs;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using Lottie.Forms;
using System.Security.Cryptography;
using IxlaVo.YSPages;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Xamarin.Essentials;
using Syncfusion.DocIO.DLS;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SvDrive : SVGridPage
    {
        #region "Métodos Herdados"

        /// <summary>
        /// The footer is created in the constructor and wired back to this page through Pagina, and
        /// its PopularDados runs on each post-appearing pass.
        /// </summary>
        public SvDriveRodape Rodape { get; set; }

        /// <summary>Android's Download folder, where a picked file is copied before upload (a setting; the literal is the default).</summary>
        public static string PastaDownload { get; set; } = "/storage/emulated/0/Download/";

        public SvDrive() : base(18)
        {
            InitializeComponent();

            // The footer gets a reference back to this page before it is placed in LayoutInferior,
            // and row selection is turned off for this grid.
            Rodape = new SvDriveRodape();
            Rodape.Pagina = this;
            SelecionarItens = false;
            LayoutInferior.Children.Add(Rodape);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including returns from the detail pages pushed by
            // Visualizar, so the new button is made visible again each time.
            BtnNovo.IsVisible = true;
        }

        protected override async Task OnPostAppearing()
        {
            // Only the footer's data is reloaded here; the grid itself is refreshed by
            // Popular(true) at the end of Salvar.
            Rodape.PopularDados();
        }

        #region "conteudo"

        /// <summary>
        /// Abre tela detalhes
        /// </summary>
        /// <param name="linha">Registro a ser visualizado</param>
        /// <returns></returns>
        public async Task Visualizar(YsDataRow linha)
        {
            // A null row does nothing. The viewer is chosen from the extension of the lower-cased
            // anex_caminho2, so "IMG.JPG" gives ".jpg" and opens the photo viewer, while both
            // viewers receive anex_caminho2 as stored.
            if (linha != null)
            {                                
                string extencao = System.IO.Path.GetExtension(linha["anex_caminho2"].ToString().ToLowerInvariant());

                if (extencao == ".png" || extencao == ".jpg" || extencao == ".jpeg")
                {
                    using (var dialog = UserDialogs.Instance.Loading("Carregando", null, null, true, MaskType.Black))
                    {
                        // Waits 300 ms with the overlay shown before building the detail page; the
                        // overlay is disposed when the using block ends, after PushAsync
                        // completes.
                        await Task.Delay(300);
                        var det = new SvDriveDetalhesFotos(linha["anex_caminho2"].ToString());
                        await Navigation.PushAsync(det);
                    }
                }
                else if (extencao == ".doc" ||
                    extencao == ".docx" ||
                    extencao == ".pdf" ||
                    extencao == ".xls" ||
                    extencao == ".xlsx") 
                {
                    // Word, PDF and Excel extensions go to SvDriveDetalhes instead of the photo
                    // viewer.
                    using (var dialog = UserDialogs.Instance.Loading("Carregando", null, null, true, MaskType.Black))
                    {
                        await Task.Delay(300);
                        var det = new SvDriveDetalhes(linha["anex_caminho2"].ToString());
                        await Navigation.PushAsync(det);
                    }
                }
                else
                {
                    // Reached for any extension outside the two lists, including a path with no
                    // extension at all.
                    Acr.UserDialogs.UserDialogs.Instance.Toast("Formato do arquivo não pode ser visualizado!", TimeSpan.FromSeconds(3));
                }
                        
            }
        }

        /// <summary>
        /// A null row means a new upload and a non-null row opens the actions for an existing
        /// attachment; without NetworkAccess.Internet only the final toast is shown.
        /// </summary>
        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (linha == null) // novo
                {
                    // Adding needs the Add permission on this module, and without it the method
                    // stops before any picker opens.
                    if (!await User.CheckPermission(ModuleId, Permission.Add))
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Toast("Você não tem permissão para incluir.", TimeSpan.FromSeconds(3));
                        return;
                    }

                    // DisplayActionSheet returns the tapped label, the cancel label, or null when
                    // dismissed; only the three exact labels below lead anywhere, and anything
                    // else reaches the final return.
                    string acao = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Câmera", "Rolo da Câmera", "Arquivos");

                    if (acao == "Câmera")
                    {
                        try
                        {
                            //tira a foto
                            await CrossMedia.Current.Initialize();

                            // Initialize has to complete before the capability flags are read.
                            if (!CrossMedia.Current.IsTakePhotoSupported || !CrossMedia.Current.IsCameraAvailable)
                            {
                                Acr.UserDialogs.UserDialogs.Instance.Toast("Nenhuma câmera encontrada.", TimeSpan.FromSeconds(3));
                                return;
                            }

                            // The photo is limited to 800 px on its larger dimension, rotated to
                            // its orientation and not saved to the album; a null result means the
                            // user cancelled.
                            using (var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                            {
                                PhotoSize = PhotoSize.MaxWidthHeight,
                                CompressionQuality = 100,
                                MaxWidthHeight = 800,
                                RotateImage = true,
                                SaveToAlbum = false,
                            }))
                            {
                                if (file == null)
                                    return;              
                                
                                string caminhoFoto;

                                // On iOS the rotated stream is written under the same file name
                                // into DraroVio.Reg.DiretorioTemporario and that copy is uploaded;
                                // on other platforms the captured file is uploaded from its own
                                // path.
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    using (MemoryStream memStream = new MemoryStream())
                                    {
                                        file.GetStreamWithImageRotatedForExternalStorage().CopyTo(memStream);
                                        caminhoFoto = DraroVio.Reg.DiretorioTemporario + @"/" + System.IO.Path.GetFileName(file.Path);
                                        System.IO.File.WriteAllBytes(caminhoFoto, memStream.ToArray());
                                    }
                                }
                                else
                                {
                                    caminhoFoto = file.Path;
                                }

                                // Salvar runs inside the using block, so the MediaFile has not
                                // been disposed while its path is read for the upload.
                                await this.Salvar(caminhoFoto);
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception in this branch, including one thrown by Salvar during
                            // upload or insert, ends up as this camera-permission toast.
                            Acr.UserDialogs.UserDialogs.Instance.Toast("O aplicativo não tem permissão para acessar a câmera.", TimeSpan.FromSeconds(3));
                            return;
                        }
                    }
                    else if (acao == "Rolo da Câmera")
                    {
                        //escolhe foto da galeria    
                        try
                        {
                            await CrossMedia.Current.Initialize();
                            // Gallery picks are resized to 800 px and uploaded straight from the
                            // path the plugin returns, with no iOS copy step.
                            if (!CrossMedia.Current.IsPickPhotoSupported)
                            {
                                Acr.UserDialogs.UserDialogs.Instance.Toast("Galeria de fotos não encontrada.", TimeSpan.FromSeconds(3));
                                return;
                            }

                            using (var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                            {
                                PhotoSize = PhotoSize.MaxWidthHeight,
                                MaxWidthHeight = 800,
                                CompressionQuality = 100
                            }))
                            {
                                if (file == null)
                                    return;

                                string caminhoFoto = file.Path;
                                await this.Salvar(caminhoFoto);
                            }
                        }
                        catch (Exception)
                        {
                            // As in the camera branch, failures inside Salvar are also reported
                            // with this permission message.
                            Acr.UserDialogs.UserDialogs.Instance.Toast("O aplicativo não tem permissão para acessar o rolo câmera.", TimeSpan.FromSeconds(3));
                            return;
                        }
                    }
                    else if (acao == "Arquivos")
                    {                        
                        try
                        {
                            #region "Solicitar Permissão"

                            // Write permission is requested before read permission; only an
                            // explicit Denied on either one stops the flow, so other statuses that
                            // are not granted still reach the picker.
                            var statusW = await Permissions.RequestAsync<Permissions.StorageWrite>();
                            var statusR = await Permissions.RequestAsync<Permissions.StorageRead>();

                            if (statusW == PermissionStatus.Denied || statusR == PermissionStatus.Denied)
                            {
                                Acr.UserDialogs.UserDialogs.Instance.Toast("O aplicativo não tem permissão para acessar os arquivos do dispositivo.", TimeSpan.FromSeconds(3));
                                return;
                            }

                            #endregion

                            // PickFile returns null on cancel; otherwise the whole file content is
                            // available in DataArray.
                            FileData fileData = await CrossFilePicker.Current.PickFile();
                            if (fileData == null)
                                return; // operação cancelada

                            //Extrai o nome e o conteúdo do arquivo.
                            string nomeArquivo = fileData.FileName;
                            byte[] conteudoArquivo = fileData.DataArray;

                            string caminhoArquivoSelecionado;

                            // On Android the bytes are written to PastaDownload under the picked
                            // name, replacing any file already there with that name, and that copy
                            // is uploaded; on other platforms FilePath is uploaded directly.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                caminhoArquivoSelecionado = Path.Combine(PastaDownload, nomeArquivo);
                                using (var memoryStream = new MemoryStream())
                                {
                                    File.WriteAllBytes(caminhoArquivoSelecionado, conteudoArquivo);
                                }

                                await this.Salvar(caminhoArquivoSelecionado);

                            }
                            else
                            {
                                caminhoArquivoSelecionado = fileData.FilePath;

                                await this.Salvar(caminhoArquivoSelecionado);

                            }

                        }
                        catch (Exception aux)
                        {
                            // Unlike the photo branches, failures here show the full exception
                            // text in an alert.
                            await DisplayAlert(AppInfo.Name, aux.ToString(), "OK");                            
                            return;
                        }
                    }
                    else
                    {
                        // Cancel, dismissal or any other label ends the method without uploading.
                        return;
                    }
                }
                else
                {
                    //Permissão para excluir se possui controle restrito
                    bool podeExcluir = true;
                    // Item1 says whether Delete is allowed; when Item2 is true, deletion is
                    // further limited to rows whose ys_cola_id matches the current user.
                    var permissaoList = await User.CheckPermissionRestrict(this.ModuleId, Permission.Delete);
                    bool podExcluir = permissaoList.Item1;
                    bool controleRestrito = permissaoList.Item2;

                    if (!podExcluir)
                    {
                        podeExcluir = false;
                    }

                    // Under restricted control, the attachment's ys_cola_id is read back from the
                    // database and compared to UserSession.UserID; a row inserted by user 7 stays
                    // deletable by user 7 but not by user 9.
                    if (podExcluir && controleRestrito) 
                    {                        
                        using (Data dados = new Data())
                        {
                            dados.Sql = "SELECT ys_cola_id FROM anexo WHERE anex_id=@anex_id";
                            dados.AddParameter("@anex_id", linha["anex_id"]);

                            if (await dados.GetInteger() != DraroVio.AccessControl.UserSession.UserID)
                            {
                                podeExcluir = false;
                            }
                        }
                    }
                    

                    string acao = string.Empty;
                    // Excluir is offered only when both checks pass, while view and share are
                    // always offered.
                    if (podeExcluir)
                    {
                        acao = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Visualizar", "Compartilhar", "Excluir");
                    }
                    else 
                    {
                        acao = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Visualizar", "Compartilhar");
                    }


                    // Dismissing the sheet yields null, which would make the Equals calls below
                    // throw; Cancelar matches none of the branches and simply falls through.
                    if (acao == null)
                        return;


                    if (acao.Equals("Visualizar"))
                    {
                        // Visualizar works from anex_caminho2, while sharing below uses
                        // anex_caminho and anex_nome.
                        await Visualizar(linha);                        
                    }
                    else if (acao.Equals("Compartilhar"))
                    {
                        await Compartilhar(linha["anex_caminho"].ToString(), linha["anex_nome"].ToString());

                    }
                    else if (acao.Equals("Excluir"))
                    {                        
                        using (Data dados = new Data())
                        {
                            //Verifica se a foto não é do produto
                            if (Convert.ToInt32(linha["anex_modu_id"]) == 54)
                            {
                                // Rows with anex_modu_id 54 are refused here before the
                                // confirmation prompt, so nothing is deleted.
                                YsToast.Toast("Não é possível excluir uma foto de produto, edite o produto para remover a foto!", 3, ToastPosition.Top);
                                return;
                            }
                        }

                        // Deletion happens only on "Sim", with anex_id converted to int for
                        // ExcluirRegistro.
                        bool confirma = await DisplayAlert(AppInfo.Name, "Tem certeza que deseja excluir o arquivo?", "Sim", "Não");
                        if (confirma)
                        {
                            await this.ExcluirRegistro(Convert.ToInt32(linha["anex_id"]));
                        }
                    }
                }
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Você precisa estar conectado a internet.", TimeSpan.FromSeconds(3));
            }
        }

        /// <summary>
        /// BaixarArquivo turns the stored path into a local file path for ShareFile, and name
        /// becomes the share sheet title.
        /// </summary>
        public async Task Compartilhar(string path, string name) 
        {
            FilesHelper fileHelper = new FilesHelper();
            string caminho = fileHelper.BaixarArquivo(path);
            var d = new ShareFileRequest
            {
                Title = name,
                File = new ShareFile(caminho)
            };
            await Share.RequestAsync(d);
        } 
        /// <summary>
        /// The file at caminhoFoto must still exist locally, because both the blob upload and the
        /// FileInfo size read open it.
        /// </summary>
        public async Task Salvar(string caminhoFoto)
        {
            // Nome do campo que contém a URL do arquivo na tabela em que será gravada a nova URL.
            string tabelaReferenciada = "anexo";
            string campoUrl = "anex_caminho";
            string campoNomeArquivo = "anex_nome";
            string campoTamanhoArquivo = "anex_tamanho";
            string anex_modu_id = "anex_modu_id";
            string anex_origem = "anex_origem"; 
            

            // The overlay stays up across upload, insert and refresh; an exception in any step
            // disposes it and propagates to the caller, so no row is inserted if the upload fails.
            using (var dialog = UserDialogs.Instance.Loading("Salvando Imagem", null, null, true, MaskType.Black))
            {
                #region "Azure"

                // storageConnectionString é encontrada na chave de acesso (Access Key) em Settings no seu serviço de Storage
                string storageConnectionString = IxlaVo.Classes.StorageConfig.ConnectionString;

                // Recupera a storage account
                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(storageConnectionString);

                // Cria o blob client.
                CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();

                // Recupera a referencia do container "arquivo" usado no aplicativo.
                CloudBlobContainer container = blobClient.GetContainerReference("arquivo");

                // Extrai o nome e o caminho do arquivo.
                string fileName = System.IO.Path.GetFileName(caminhoFoto);

                // Recupera a referência do blob do arquivo no Azure; a unique folder per upload keeps
                // an earlier file of the same name from being overwritten.
                CloudBlockBlob blockBlob = container.GetBlockBlobReference(UserSession.CustomerID + @"/" + Guid.NewGuid().ToString("N") + "/" + fileName);

                // Insere o blob dentro do contêiner.
                await blockBlob.UploadFromFileAsync(caminhoFoto);

                // Recupera o caminho pra salvar PathBd (Caminho de referência dentro do Banco de dados).
                string PathBD = blockBlob.Uri.ToString();
                #endregion

                #region "Nova Versão de Salvar Arquivo"                

                // Column names accumulate in sbSql and placeholders in sbValues, and the two are
                // joined at the end, producing INSERT INTO anexo
                // (anex_caminho,anex_nome,anex_tamanho,anex_modu_id,anex_origem,ys_cola_id) VALUES
                // (@anex_caminho,@anex_nome,...,@ys_cola_id).
                using (Data dados = new Data())
                {

                    // Salva a referência do arquivo no banco de dados
                    if (tabelaReferenciada != null)
                    {
                        StringBuilder sbSql = new StringBuilder();
                        StringBuilder sbValues = new StringBuilder();

                        sbSql.Append("INSERT INTO " + tabelaReferenciada + " (" + campoUrl);
                        sbValues.Append(") VALUES (@" + campoUrl);
                        //Nome do arquivo
                        if (campoNomeArquivo != null)
                        {
                            sbSql.Append("," + campoNomeArquivo);
                            sbValues.Append(",@" + campoNomeArquivo);
                            // The stored name is the bare file name; the unique folder exists only
                            // in the blob URI.
                            dados.AddParameter("@" + campoNomeArquivo, fileName);
                        }


                        //Tamanho do arquivo
                        if (campoTamanhoArquivo != null)
                        {
                            FileInfo info = new FileInfo(caminhoFoto);

                            sbSql.Append("," + campoTamanhoArquivo);
                            sbValues.Append(",@" + campoTamanhoArquivo);
                            // Size is stored in whole kilobytes by integer division by 1000, so
                            // 2,499 bytes become 2 and anything under 1,000 bytes becomes 0.
                            dados.AddParameter("@" + campoTamanhoArquivo, info.Length / 1000);
                        }

                        //anex_modu_id que representa o Drive
                        if (anex_modu_id != null)
                        {
                            sbSql.Append("," + anex_modu_id);
                            sbValues.Append(",@" + anex_modu_id);
                            // Every upload from this page stores 124 here, which differs from the
                            // 54 that blocks deletion in MostrarFormPage.
                            dados.AddParameter("@" + anex_modu_id, 124);
                        }

                        //origem
                        if (anex_origem != null)
                        {
                            sbSql.Append("," + anex_origem);
                            sbValues.Append(",@" + anex_origem);
                            // Every row inserted here records the literal "Mobile" as its origin.
                            dados.AddParameter("@" + anex_origem, "Mobile");
                        }


                        //id do colaborador que fez a inserção
                        sbSql.Append(",ys_cola_id");
                        sbValues.Append(",@ys_cola_id");
                        // Storing the uploader's id is what lets the restricted-control check in
                        // MostrarFormPage allow users to delete their own files.
                        dados.AddParameter("@ys_cola_id", DraroVio.AccessControl.UserSession.UserID);

                        sbSql.Append(sbValues.ToString());
                        sbSql.Append(")");

                        dados.Sql = sbSql.ToString();

                        // @anex_caminho is bound to the blob URI, which fills the first column of
                        // the INSERT.
                        dados.AddParameter("@" + campoUrl, PathBD);

                        // The grid refresh with Popular(true) runs only after this insert
                        // finishes, so the refreshed list includes the new row.
                        await dados.ExecuteQuery();

                    }


                }

                //Atualiza a lista de arquivos
                await Popular(true);
                #endregion

            }
        }
        #endregion

        #endregion
    }
}

/*
 * A form field for photos. The user adds photos from the camera or the gallery, they appear in a
 * carousel, and on save every photo not yet stored is uploaded to Azure Blob Storage and its URL
 * is written into a local SQL table. A JSON string given to DataSource sets the field up: the
 * image limit, the size bounds, the storage account and container, and the table and column names
 * that every query is built from. Popular loads the stored images of the record in valor. The two
 * buttons send new photos through adicionarFoto, which can check a storage quota first and then
 * appends an unsaved item to imagens. The CollectionChanged handler of imagens moves the carousel
 * from its placeholder to the photos. Salvar, which Atualizar also calls, uploads the pending
 * items, writes their rows, can add anexo rows, and ties image caching to the transaction commit.
 * DataSource and Pagina need to be set before the buttons, Popular or a save are used.
 */
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.SfCarousel.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DraroVio.Dados.SQLite;
using Xamarin.Forms;
using OblaTra.BusinessRules;
using BrinoDor.RegrasNegocio;
using System.IO;
using Newtonsoft.Json.Linq;
using Microsoft.WindowsAzure.Storage;
using DraroVio.AccessControl;
using OblaTra.Client.Mobile;
using DraroVio.Logs;

namespace DraroVio.UI.Form
{
    public class CampoImagemAzure : FormCampo
    {
        /// <summary>The storage account photos go to in place of the form's azureConnectionString (a setting; null keeps the form's).</summary>
        public static string ConnectionString { get; set; }

        #region Campos DataSource

        /// <summary>
        /// Highest number of photos the buttons allow. The value -1 turns the limit off, because
        /// both handlers test qtdeMaxima != -1 before comparing.
        /// </summary>
        private int qtdeMaxima = 1;

        /// <summary>
        /// The picker only receives the larger of larguraMaxima and alturaMaxima, as
        /// MaxWidthHeight. With the defaults 800 and 600 the photo's longest side is bounded to
        /// 800.
        /// </summary>
        private int larguraMaxima = 800;

        private int alturaMaxima = 600;

        private bool criarThumbnail = false;

        /// <summary>
        /// Storage account read from DataSource. Salvar uses it only while the static
        /// ConnectionString is null.
        /// </summary>
        private string azureConnectionString;

        /// <summary>
        /// Blob container for uploads. Salvar names each blob as the customer id, a slash, then the
        /// photo's file name.
        /// </summary>
        private string azureContainer;

        /// <summary>
        /// Table holding the image URLs. When it equals Pagina.Tabela the image is a column of the
        /// record itself, so saving runs an UPDATE and removal clears the URL. Otherwise each image
        /// is its own row: saving runs an INSERT and removal sets excluido=1. Popular fills it with
        /// Pagina.Tabela when it is null.
        /// </summary>
        private string tabelaReferenciada;

        /// <summary>
        /// Key column of tabelaReferenciada. Popular stores its value in each loaded photo's
        /// BindingContext, and removal uses it to find the row.
        /// </summary>
        private string campoId;

        /// <summary>
        /// Column that links image rows to the record. Loading matches it against valor and saving
        /// writes idRegistro into it. Its name also becomes the SQL parameter name.
        /// </summary>
        private string campoReferenciado;

        /// <summary>
        /// Column that receives the blob URL. Popular needs it to be set before it loads anything.
        /// </summary>
        private string campoUrl;

        /// <summary>
        /// Optional column. When set, it receives the same blob URL as campoUrl.
        /// </summary>
        private string campoUrlThumbnail;

        /// <summary>
        /// Optional column. When set, it receives the photo's local file name, the same value that
        /// goes into campoNomeArquivo.
        /// </summary>
        private string campoNomeArquivoOriginal;

        private string campoNomeArquivo;

        /// <summary>
        /// Optional column. When set, it receives the file size in bytes, unlike anex_tamanho in
        /// the anexo table, which holds kilobytes.
        /// </summary>
        private string campoTamanhoArquivo;

        /// <summary>
        /// Raw SQL fragment placed after ORDER BY in Popular's query.
        /// </summary>
        private string orderBy;

        /// <summary>
        /// When true, adicionarFoto checks the free storage first, Salvar adds an anexo row for
        /// each upload, and removal marks the matching anexo rows as deleted.
        /// </summary>
        private bool anexar = false;

        /// <summary>
        /// Column of the anexo table that holds the id of the image row.
        /// </summary>
        private string campoAnexo;

        /// <summary>
        /// Written to anex_origem, and anexoModuloId to anex_modu_id, on every anexo row.
        /// anexoModuloId defaults to 0.
        /// </summary>
        private string anexoOrigem;

        private int anexoModuloId;

        #endregion

        #region Campos

        /// <summary>
        /// Set to true when a photo button is pressed. Set back to false once the CrossMedia picker
        /// returns, or when an exception is caught.
        /// </summary>
        public bool Aberto { get; set; }
        
        /// <summary>
        /// Page hosting the field. It supplies the alerts, the action sheet, and the Tabela and
        /// ChavePrimaria values used to pick the single-image mode.
        /// </summary>
        public FormPage Pagina { get; set; }

        /// <summary>
        /// Carousel that shows one placeholder icon until imagens gets its first item.
        /// </summary>
        private SfCarousel cvcMain;

        /// <summary>
        /// Key of the record whose images are loaded and linked. The Valor getter exposes null as
        /// DBNull.Value.
        /// </summary>
        private object valor;

        /// <summary>
        /// Every ItemContent in this collection is a CampoImagemAzureGaleriaFoto. Salvar casts each
        /// item to that type, so an item of another type would throw there. Saved is false for
        /// photos still waiting for upload.
        /// </summary>
        public ObservableCollection<SfCarouselItem> imagens = new ObservableCollection<SfCarouselItem>();

        private string dataSource;

        #endregion

        /// <summary>
        /// Raw JSON configuration. Setting it parses the whole text again each time.
        /// </summary>
        public string DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;

                // Invalid JSON throws here. At that point dataSource already holds the new text,
                // while the parsed fields keep their old values.
                JObject json = JObject.Parse(value);

                // A key missing from the JSON resets its field to the default, so a new DataSource
                // replaces the old settings instead of merging with them. Numbers go through their
                // text, so 3 and "3" both give 3.
                qtdeMaxima = json.ContainsKey("qtdeMaxima") ? Convert.ToInt32(json["qtdeMaxima"].ToString()) : 1;
                larguraMaxima = json.ContainsKey("larguraMaxima") ? Convert.ToInt32(json["larguraMaxima"].ToString()) : 800;
                alturaMaxima = json.ContainsKey("alturaMaxima") ? Convert.ToInt32(json["alturaMaxima"].ToString()) : 600;
                // Convert.ToBoolean on the token's text accepts "True" or "false" in any case. A
                // JSON true turns into "True" here.
                criarThumbnail = json.ContainsKey("criarThumbnail") ? Convert.ToBoolean(json["criarThumbnail"].ToString()) : false;
                azureConnectionString = json.ContainsKey("azureConnectionString") ? json["azureConnectionString"].ToString() : null;
                azureContainer = json.ContainsKey("azureContainer") ? json["azureContainer"].ToString() : null;
                tabelaReferenciada = json.ContainsKey("tabelaReferenciada") ? json["tabelaReferenciada"].ToString() : null;
                campoId = json.ContainsKey("campoId") ? json["campoId"].ToString() : null;
                campoReferenciado = json.ContainsKey("campoReferenciado") ? json["campoReferenciado"].ToString() : null;
                campoUrl = json.ContainsKey("campoUrl") ? json["campoUrl"].ToString() : null;
                campoUrlThumbnail = json.ContainsKey("campoUrlThumbnail") ? json["campoUrlThumbnail"].ToString() : null;
                campoNomeArquivoOriginal = json.ContainsKey("campoNomeArquivoOriginal") ? json["campoNomeArquivoOriginal"].ToString() : null;
                campoNomeArquivo = json.ContainsKey("campoNomeArquivo") ? json["campoNomeArquivo"].ToString() : null;
                campoTamanhoArquivo = json.ContainsKey("campoTamanhoArquivo") ? json["campoTamanhoArquivo"].ToString() : null;
                orderBy = json.ContainsKey("orderBy") ? json["orderBy"].ToString() : null;
                // The cast to object hands the token itself to Convert, which converts it through
                // the token's IConvertible rather than through its text.
                anexar = json.ContainsKey("anexar") ? Convert.ToBoolean((object)json["anexar"]) : false;
                campoAnexo = json.ContainsKey("campoAnexo") ? json["campoAnexo"].ToString() : null;
                anexoOrigem = json.ContainsKey("anexoOrigem") ? json["anexoOrigem"].ToString() : null;
                anexoModuloId = json.ContainsKey("anexoModuloId") ? Convert.ToInt32((object)json["anexoModuloId"]) : 0;
            }
        }

        /// <summary>
        /// Builds the row of camera and gallery buttons and the carousel under it. It also hooks
        /// imagens and shows the placeholder.
        /// </summary>
        public CampoImagemAzure()
        {
            // The label is hidden, and Dica carries the help text shown to the user.
            RotuloVisivel = false;
            Dica = "Clique nos botões acima para adicionar uma imagem :)";

            // Fixed item and control sizes, so the photos display at a uniform 150 by 180.
            cvcMain = new SfCarousel()
            {
                ItemHeight = 180,
                ItemWidth = 150,
                HeightRequest = 180,
                Margin = new Thickness(0, 20)
            };

            RalviLor btnTirarFoto = new RalviLor()
            {
                Tipo = RalviLorTipo.Primary,
                Text = "Câmera",
                WidthRequest = 130,
                HeightRequest = 40,
                FontSize = 10,
                ImageSource = FontAwesome.Get("\uF332", Color.White, 16)
            };

            // The camera button runs BtnTirarFoto_Clicked and the gallery button runs
            // BtnEscolherFoto_Clicked. Both end in adicionarFoto.
            btnTirarFoto.Clicked += new EventHandler(BtnTirarFoto_Clicked);

            RalviLor btnEscolherFoto = new RalviLor()
            {
                Tipo = RalviLorTipo.Primary,
                Text = "Galeria",
                WidthRequest = 130,
                HeightRequest = 40,
                FontSize = 10,
                ImageSource = FontAwesome.Get("\uF302", Color.White, 16),
                Margin = new Thickness(10, 0, 0, 0)
            };

            btnEscolherFoto.Clicked += new EventHandler(BtnEscolherFoto_Clicked);

            var stkOpcoesFoto = new StackLayout()
            {
                Children =
                {
                    btnTirarFoto,
                    btnEscolherFoto
                },
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Padding =  new Thickness( 0, 10, 0, 0 )
            };

            // The order of these calls puts the buttons above the carousel.
            AddControl(stkOpcoesFoto);
            AddControl(cvcMain);

            // This handler must be attached before any Add, or the carousel would stay on the
            // placeholder.
            imagens.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Imagens_CollectionChanged);

            // One icon item shown while no photo exists. The carousel moves to imagens only when
            // that collection becomes non-empty.
            cvcMain.ItemsSource = new SfCarouselItem[]
                    {
                        new SfCarouselItem()
                        {
                            ItemContent = new Image()
                            {
                                Source = FontAwesome.Get("\uF332", Color.Silver, 60),
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            }
                        }
                    };
        }

        /// <summary>
        /// Brings back the placeholder and starts a new empty imagens. Replacing the collection
        /// raises no CollectionChanged, so Dica is not changed here.
        /// </summary>
        public void LimparCampo()
        {
            cvcMain.ItemsSource = new SfCarouselItem[]
                    {
                        new SfCarouselItem()
                        {
                            ItemContent = new Image()
                            {
                                Source = FontAwesome.Get("\uF332", Color.Silver, 60),
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            }
                        }
                    };

            // The old collection still holds its subscription, but nothing adds to it any more.
            imagens = new ObservableCollection<SfCarouselItem>();

            // The handler has to be attached again to the new collection, or later adds would
            // leave the placeholder in place.
            imagens.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Imagens_CollectionChanged);
        }

        /// <summary>
        /// Runs on each Add or Remove. For example, after three adds Dica reads "... 3 imagens
        /// adicionadas.".
        /// </summary>
        public async void Imagens_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (imagens.Count > 0)
            {
                cvcMain.ItemsSource = imagens;
                Dica = string.Format("DICA: Toque na imagem para ver mais opções. {0} imagens adicionadas.", imagens.Count);
            }
            else
            {
                Dica = "Clique nos botões acima para adicionar uma imagem :)";
            }
        }

        /// <summary>
        /// Gallery path: checks the limit, asks for photo permission, picks a resized photo, then
        /// passes its path to adicionarFoto.
        /// </summary>
        public async void BtnEscolherFoto_Clicked(object sender, EventArgs e)
        {
            Aberto = true;

            try
            {
                // With qtdeMaxima 1 and one photo already added, 1 >= 1, so the alert shows and
                // nothing is picked.
                if (qtdeMaxima != -1 && imagens.Count >= qtdeMaxima)
                {
                    await Pagina.DisplayAlert(AppInfo.Name, "Você atingiu o limite de imagens.", "Entendi");

                    return;
                }

                var status = await Permissions.RequestAsync<Permissions.Photos>();

                // Only Denied stops here. Any other status that is not Granted still goes on to
                // the picker.
                if (status == PermissionStatus.Denied)
                {
                    UserDialogs.Instance.Toast("O aplicativo não tem permissão para acessar as fotos do dispositivo.", TimeSpan.FromSeconds(3));

                    return;
                }

                // Initialize runs before the IsPickPhotoSupported check and before the picker is
                // used.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await Pagina.DisplayAlert(AppInfo.Name, "Galeria de fotos não encontrada.", "OK");

                    return;
                }

                string caminhoImagem;

                // Compression quality 60 with the size bound from the larger dimension. Only the
                // path is kept, and the MediaFile is disposed before the photo is added.
                using (var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Medium,
                    MaxWidthHeight = alturaMaxima > larguraMaxima ? alturaMaxima : larguraMaxima,
                    CompressionQuality = 60
                }))
                {
                    Aberto = false;

                    // A cancelled pick gives null, and nothing is added.
                    if (file == null) return;

                    caminhoImagem = file.Path;
                }

                //Salva a imagem dentro do aplicativo, antes de enviar para o servidor
                await adicionarFoto(caminhoImagem);
            }
            catch (System.Exception ex)
            {
                Aberto = false;

                // Maps the two English permission messages to Portuguese. Any other message is
                // shown as it is, on the application's main page.
                string mensagemErro = ex.Message;

                if (mensagemErro.Equals("Camera permission(s) are required."))
                    mensagemErro = "Precisamos de acesso à câmera para prosseguir.";

                if (mensagemErro.Equals("StoragePermission permission(s) are required."))
                    mensagemErro = "Precisamos de acesso aos seus arquivos para prosseguir.";

                await Application.Current.MainPage.DisplayAlert(AppInfo.Name, mensagemErro, "OK");
            }
        }

        /// <summary>
        /// Camera path. No permission is requested up front, so a missing permission shows up as an
        /// exception, and the catch translates its message.
        /// </summary>
        public async void BtnTirarFoto_Clicked(object sender, EventArgs e)
        {
            Aberto = true;

            try
            {
                if (qtdeMaxima != -1 && imagens.Count >= qtdeMaxima)
                {
                    await Pagina.DisplayAlert(AppInfo.Name, "Você atingiu o limite de imagens.", "Entendi");

                    return;
                }

                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsTakePhotoSupported || !CrossMedia.Current.IsCameraAvailable)
                {
                    await Pagina.DisplayAlert(AppInfo.Name, "Nenhuma câmera encontrada.", "OK");

                    return;
                }

                string caminhoImagem;

                // On these manufacturers the photo comes from MediaPicker instead of CrossMedia.
                // The resize and compression options are not applied on that route.
                if (DeviceInfo.Manufacturer.ToUpper() == "MOTOROLA" || DeviceInfo.Manufacturer.ToUpper() == "LGE")
                {
                    FileResult favoritePhoto = await MediaPicker.CapturePhotoAsync();

                    // Cancelling the capture gives null, and nothing is added.
                    if (favoritePhoto == null) return;

                    caminhoImagem = favoritePhoto.FullPath;
                }
                else
                {
                    // Cropping and rotation are enabled, and the photo is not saved to the device
                    // album.
                    using (var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                    {
                        AllowCropping = true,
                        PhotoSize = PhotoSize.Medium,
                        MaxWidthHeight = alturaMaxima > larguraMaxima ? alturaMaxima : larguraMaxima,
                        CompressionQuality = 60,
                        RotateImage = true,
                        SaveToAlbum = false
                    }))
                    {
                        Aberto = false;

                        if (file == null) return;

                        // On iOS the rotated image stream is written to a new file in the
                        // temporary folder under the same file name. That copy is the one that
                        // gets uploaded.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                file.GetStreamWithImageRotatedForExternalStorage().CopyTo(stream);
                                caminhoImagem = Reg.DiretorioTemporario + "/" + Path.GetFileName(file.Path);
                                File.WriteAllBytes(caminhoImagem, stream.ToArray());
                            }
                        }
                        else
                        {
                            caminhoImagem = file.Path;
                        }
                    }
                }

                await adicionarFoto(caminhoImagem);
            }
            catch (System.Exception ex)
            {
                Aberto = false;

                string mensagemErro = ex.Message;

                if (mensagemErro.Equals("Camera permission(s) are required."))
                    mensagemErro = "Precisamos de acesso à câmera para prosseguir.";

                if (mensagemErro.Equals("StoragePermission permission(s) are required."))
                    mensagemErro = "Precisamos de acesso aos seus arquivos para prosseguir.";

                await Application.Current.MainPage.DisplayAlert(AppInfo.Name, mensagemErro, "OK");
            }
        }

		/// <summary>
		/// Adds a local photo as a pending item. Nothing is uploaded or written to the database
		/// here; Salvar does that later.
		/// </summary>
		public async Task adicionarFoto(string caminhoFoto)
		{
            // The quota check runs only when anexar is true. Otherwise the photo is accepted
            // without any size check.
            if (anexar)
            {
                // This start value is replaced on every path that reaches the size comparison.
                decimal? espacoLivre = (decimal?)0.0001;

                try
                {
                    R124000Retorno retorno = BusinessRule.Get<BrinoDor.RegrasNegocio.R124000Retorno>(new BrinoDor.RegrasNegocio.R124000());

                    // A null result, or a result with no EspacoLivreMb, stops the add after an
                    // alert.
                    if (retorno == null)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppInfo.Name, "Ocorreu um erro ao tentar obter o espaço livre de armazenamento.", "Ok");

                        return;
                    }

                    if (!retorno.EspacoLivreMb.HasValue)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppInfo.Name, "Ocorreu um erro ao tentar obter o espaço livre de armazenamento.", "Ok");

                        return;
                    }

                    // When EspacoTotalMb is 0, free space is EspacoGratuitoMb minus
                    // EspacoUtilizadoMb. For example, 100 and 97.5 give 2.5 MB. When the used
                    // amount is null, espacoLivre becomes null.
                    if (retorno.EspacoTotalMb == 0)
                    {
                        decimal espacoGratuito = (decimal)retorno.EspacoGratuitoMb;
                        decimal? espacoUtilizado = retorno.EspacoUtilizadoMb;

                        espacoLivre = espacoUtilizado == null ? null : (decimal?)(espacoGratuito - (espacoUtilizado ?? 0));
                    }
                    else
                    {
                        espacoLivre = retorno.EspacoLivreMb;
                    }                    
                }
                catch (BusinessRuleException rnEx)
                {
                    SystemLog.Write(rnEx);

                    await Application.Current.MainPage.DisplayAlert(AppInfo.Name, "Ocorreu um erro ao tentar obter o espaço livre de armazenamento.", "Ok");

                    return;
                }
                catch (Exception ex)
                {
                    SystemLog.Write(ex);

                    await Application.Current.MainPage.DisplayAlert(AppInfo.Name, "Ocorreu um erro geral ao tentar obter o espaço livre de armazenamento.", "Ok");

                    return;
                }

                var infoArquivo = new FileInfo(caminhoFoto);

                // Bytes are divided by 1,000,000 to give MB. For example, 2,500,000 bytes gives
                // 2.5.
                decimal espacoOcupadoImagem = Convert.ToDecimal((decimal)infoArquivo.Length / 1000000);

                // The photo is rejected only if it is strictly larger than the free space. A null
                // espacoLivre makes the lifted comparison false, so the photo is accepted.
                if (espacoOcupadoImagem > espacoLivre)
                {
                    await Application.Current.MainPage.DisplayAlert(AppInfo.Name, "Espaço de armazenamento excedido.", "Ok");
                    return;
                }
            }

			try
			{
				string fileName = System.IO.Path.GetFileName(caminhoFoto);

                // Saved false marks the photo for upload. NomeArquivo later names the blob and
                // fills the name columns. No BindingContext is set, so removing the photo before a
                // save touches no rows.
                CampoImagemAzureGaleriaFoto novaImagem = new CampoImagemAzureGaleriaFoto
				{
					Source = caminhoFoto,
					Saved = false,
					NomeArquivo = fileName,
					CaminhoArquivo = caminhoFoto
				};

                // Tapping the photo opens the removal action sheet.
                novaImagem.Clicked += new System.EventHandler(BtnRemoverImagem_Clicked);

                // The Add runs on the main thread because CollectionChanged changes the UI. Being
                // a BeginInvoke, it may happen only after adicionarFoto has returned.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    imagens.Add(new SfCarouselItem { ItemContent = novaImagem });
                }));

                return;
			}
			catch (System.Exception ex)
			{
				string mensagemErro = ex.Message;

				if (mensagemErro.Equals("Camera permission(s) are required."))
					mensagemErro = "Precisamos de acesso à câmera para prosseguir.";

                if (mensagemErro.Equals("StoragePermission permission(s) are required."))
                    mensagemErro = "Precisamos de acesso aos seus arquivos para prosseguir.";

                await Application.Current.MainPage.DisplayAlert(AppInfo.Name, mensagemErro, "OK");
			}
		}

        /// <summary>
        /// Returns DBNull.Value in place of null, so callers get a database null when no key is
        /// set.
        /// </summary>
        public override object Valor
        {
            get
            {
                return valor == null ? DBNull.Value : valor;
            }

            set
            {
                valor = value;
            }
        }

        /// <summary>
        /// Loads the stored images of record valor into imagens. It does nothing unless valor,
        /// campoReferenciado, campoUrl and campoId are all set.
        /// </summary>
        public override async Task Popular()
        {
            try
            {
                if (valor != null && valor != DBNull.Value && campoReferenciado != null && campoUrl != null && campoId != null)
                {
                    // This default also stays in place for later saves and removals, and it
                    // selects the single-image mode.
                    if (tabelaReferenciada == null)
                        tabelaReferenciada = Pagina.Tabela;

                    if (campoId == null)
                        campoId = Pagina.ChavePrimaria;

                    using (var dados = new Data())
                    {
                        string commandOrderBy = orderBy != null ? " ORDER BY " + orderBy : string.Empty;

                        // Column and table names are joined straight into the text, and only valor
                        // is a parameter. For example, campoReferenciado "prod_id" gives "WHERE
                        // prod_id=@prod_id". Rows with excluido other than 0 are left out.
                        dados.Sql = "SELECT " + campoId + "," + campoUrl + " FROM " + tabelaReferenciada + " WHERE " + campoReferenciado + "=@" + campoReferenciado + " AND excluido=0" + commandOrderBy;
                        dados.AddParameter("@" + campoReferenciado, valor);

                        // The carousel is emptied, and the first Add below points it at imagens
                        // again.
                        cvcMain.ItemsSource = null;

                        // In single-image mode only the first row is read. A null URL in it means
                        // the record has no image.
                        if (tabelaReferenciada == Pagina.Tabela)
                        {
                            Dictionary<string, object> row = await dados.GetFirstRow();

                            if (!(row[campoUrl] is DBNull))
                            {
                                CampoImagemAzureGaleriaFoto galeriaFoto = new CampoImagemAzureGaleriaFoto()
                                {
                                    Source = ImageCache.GetCachedImagePath(row[campoUrl].ToString(), Reg.DiretorioCacheImagens).ConfigureAwait(false).GetAwaiter().GetResult(),
                                    BindingContext = row[campoId],
                                    Saved = true,
                                    NomeArquivo = "",
                                    CaminhoArquivo = ""
                                };

                                galeriaFoto.Clicked += new System.EventHandler(BtnRemoverImagem_Clicked);

                                imagens.Add(new SfCarouselItem() { ItemContent = galeriaFoto });
                            }
                        }
                        else
                        {
                            // One photo for each row, in the order given by orderBy. ToArray
                            // builds all the photos before any of them is added.
                            foreach (CampoImagemAzureGaleriaFoto galeriaFoto in (await dados.GetDataTable()).AsEnumerable().Select(l => new CampoImagemAzureGaleriaFoto()
                            {
                                Source = ImageCache.GetCachedImagePath(l[campoUrl].ToString(), Reg.DiretorioCacheImagens).ConfigureAwait(false).GetAwaiter().GetResult(),
                                BindingContext = l[campoId],
                                Saved = true,
                                NomeArquivo = "",
                                CaminhoArquivo = ""
                            }).ToArray())
                            {
                                galeriaFoto.Clicked += new System.EventHandler(BtnRemoverImagem_Clicked);

                                imagens.Add(new SfCarouselItem() { ItemContent = galeriaFoto });

                            }
                        }

                        return;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs when a photo is tapped. Only the "Apagar Imagem" choice goes on. Database changes
        /// happen only for photos that carry a row id, while pending photos are just taken off the
        /// carousel.
        /// </summary>
        public async void BtnRemoverImagem_Clicked(object sender, EventArgs e)
        {
            if (await Pagina.DisplayActionSheet("O que deseja fazer?", "Nada", "Apagar Imagem") == "Apagar Imagem")
            {
                CampoImagemAzureGaleriaFoto imagem = (CampoImagemAzureGaleriaFoto)sender;

                if (valor != DBNull.Value && imagem.BindingContext != null)
                {
                    using (var dados = new Data())
                    {
                        if (tabelaReferenciada == Pagina.Tabela)
                        {
                            // Single-image mode: clears the URL on the record. The key comes from
                            // valor, not from the photo.
                            dados.Sql = "UPDATE " + tabelaReferenciada + " SET " + campoUrl + "=NULL WHERE " + campoId + "=@" + campoId;
                            dados.AddParameter("@" + campoId, valor);
                            await dados.ExecuteQuery();
                        }
                        else
                        {
                            // Separate table: the row is only marked excluido=1, so Popular's
                            // excluido=0 filter hides it.
                            dados.Sql = "UPDATE " + tabelaReferenciada + " SET excluido=1 WHERE " + campoId + "=@" + campoId;
                            dados.AddParameter("@" + campoId, imagem.BindingContext.ToString());
                            await dados.ExecuteQuery();

                            #region Ordenar galeria de produto
                            // After a produto_foto row is deleted, the remaining photos of that
                            // product are renumbered 1..n in their current order. For example,
                            // orders 1, 2, 4 become 1, 2, 3.
                            if (tabelaReferenciada == "produto_foto")
                            {
                                dados.Sql = "select prfo_prod_id from produto_foto where prfo_id=@prfo_id";
                                dados.AddParameter("@prfo_id", imagem.BindingContext.ToString());

                                int? prod_id = await dados.GetIntegerAsync();

                                if (prod_id != null)
                                {
                                    dados.Sql = "select prfo_id from produto_foto where prfo_prod_id=@prfo_prod_id and excluido=0 order by prfo_ordem asc";
                                    dados.AddParameter("@prfo_prod_id", prod_id);

                                    // This local DataTable hides the imagens field inside this
                                    // block.
                                    DataTable imagens = await dados.GetDataTable();

                                    if (imagens.Rows.Count > 0)
                                    {
                                        int ordens = 1;
                                        foreach (DataRow row in imagens.AsEnumerable())
                                        {
                                            dados.Sql = "UPDATE produto_foto SET prfo_ordem=@prfo_ordem WHERE prfo_id=@prfo_id";
                                            dados.AddParameter("@prfo_ordem", ordens);
                                            dados.AddParameter("@prfo_id", row["prfo_id"]);
                                            await dados.ExecuteQuery();
                                            ordens += 1;
                                        }
                                    }
                                }
                            }
                            #endregion
                        }

                        // Marks the anexo rows linked to this image row as deleted.
                        if (anexar)
                        {
                            dados.Sql = "UPDATE anexo SET excluido=1 WHERE " + campoAnexo + "=@" + campoAnexo;
                            dados.AddParameter("@" + campoAnexo, imagem.BindingContext.ToString());
                            await dados.ExecuteQuery();
                        }
                    }
                }

                // Finds the carousel item whose content is the tapped photo, so it can be removed.
                // Removing it updates Dica through CollectionChanged.
                SfCarouselItem imagemExiste = imagens.Where(x => x.ItemContent == imagem).First();

                if (imagemExiste != null)
                {
                    imagens.Remove(imagemExiste);
                }
            }
        }

        /// <summary>
        /// An update saves in exactly the same way as an insert.
        /// </summary>
        public override async Task Atualizar(Data dados, int idRegistro)
        {
            await Salvar(dados, idRegistro);
        }

        /// <summary>
        /// Uploads each pending photo and writes its row through the caller's dados, then arranges
        /// image caching for when that transaction commits.
        /// </summary>
        public override async Task Salvar(Data dados, int idRegistro)
        {
            // With no pending photos the method returns before the connectivity check, and no
            // commit handler is added.
            if (imagens.Where(x => ((CampoImagemAzureGaleriaFoto)x.ItemContent).Saved == false).Count() == 0) return;

            // Without internet a toast is shown and the photos stay pending in imagens.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                YsToast.Toast("Não é possível salvar suas imagens sem conexão com a internet.", 3, ToastPosition.Bottom);

                return;
            }

            // The loading dialog closes when this block exits, including when an exception is
            // thrown.
            using (UserDialogs.Instance.Loading("Salvando suas imagens"))
            {

                // The static ConnectionString takes priority over the account from DataSource.
                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(ConnectionString ?? azureConnectionString);

                Microsoft.WindowsAzure.Storage.Blob.CloudBlobClient cloudBlobClient = storageAccount.CreateCloudBlobClient();

                Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer containerAzure = cloudBlobClient.GetContainerReference(azureContainer);

                //ordem das fotos do produto
                int? ordemfotos = 1;

                // For produto_foto, new photos continue after the highest order that is not
                // deleted. For example, a max of 3 gives 4, 5 and so on, and a null or 0 max
                // starts at 1.
                if (tabelaReferenciada == "produto_foto")
                {
                    dados.Sql = "select MAX(prfo_ordem) from produto_foto where prfo_prod_id=@prfo_prod_id and excluido = 0";
                    dados.AddParameter("@prfo_prod_id", idRegistro);

                    ordemfotos = await dados.GetIntegerAsync();

                    ordemfotos = ordemfotos == null || ordemfotos == 0 ? 1 : ordemfotos + 1;
                }

                // Only items with Saved false are uploaded, in their carousel order.
                foreach (var imagem in imagens.Where(x => ((CampoImagemAzureGaleriaFoto)x.ItemContent).Saved == false))
                {
                    // Two photos with the same file name for the same customer map to the same
                    // blob name.
                    Microsoft.WindowsAzure.Storage.Blob.CloudBlockBlob arquivoAzure = containerAzure.GetBlockBlobReference($"{UserSession.CustomerID}/{((CampoImagemAzureGaleriaFoto)imagem.ItemContent).NomeArquivo}");

                    await arquivoAzure.UploadFromFileAsync(((CampoImagemAzureGaleriaFoto)imagem.ItemContent).CaminhoArquivo);

                    // This URL is what goes into campoUrl and into the anexo row.
                    string urlImagem = arquivoAzure.Uri.ToString();

                    // Separate table: builds a column list and a parameter list side by side, so
                    // the values line up with their columns.
                    if (tabelaReferenciada != Pagina.Tabela)
                    {
                        System.Text.StringBuilder sbCampos = new System.Text.StringBuilder();
                        System.Text.StringBuilder sbParametros = new System.Text.StringBuilder();
                        // For example, with only campoNomeArquivo also set this builds "INSERT
                        // INTO t (ref,url,nome) VALUES (@ref,@url,@nome)". Null column names are
                        // skipped.
                        sbCampos.Append("INSERT INTO " + tabelaReferenciada + " (" + campoReferenciado + "," + campoUrl);
                        sbParametros.Append(") VALUES (@" + campoReferenciado + ",@" + campoUrl);

                        if (campoUrlThumbnail != null)
                        {
                            sbCampos.Append("," + campoUrlThumbnail);
                            sbParametros.Append(",@" + campoUrlThumbnail);
                            // The thumbnail column gets the full image URL.
                            dados.AddParameter("@" + campoUrlThumbnail, urlImagem);
                        }

                        if (campoNomeArquivoOriginal != null)
                        {
                            sbCampos.Append("," + campoNomeArquivoOriginal);
                            sbParametros.Append(",@" + campoNomeArquivoOriginal);
                            dados.AddParameter("@" + campoNomeArquivoOriginal, ((CampoImagemAzureGaleriaFoto)imagem.ItemContent).NomeArquivo);
                        }

                        if (campoNomeArquivo != null)
                        {
                            sbCampos.Append("," + campoNomeArquivo);
                            sbParametros.Append(",@" + campoNomeArquivo);
                            dados.AddParameter("@" + campoNomeArquivo, ((CampoImagemAzureGaleriaFoto)imagem.ItemContent).NomeArquivo);
                        }

                        var info = new FileInfo(((CampoImagemAzureGaleriaFoto)(imagem.ItemContent)).CaminhoArquivo);

                        if (campoTamanhoArquivo != null)
                        {
                            sbCampos.Append("," + campoTamanhoArquivo);
                            sbParametros.Append(",@" + campoTamanhoArquivo);
                            dados.AddParameter("@" + campoTamanhoArquivo, info.Length);
                        }

                        if (tabelaReferenciada == "produto_foto")
                        {
                            sbCampos.Append(",prfo_ordem");
                            sbParametros.Append(",@prfo_ordem");
                            dados.AddParameter("@prfo_ordem", ordemfotos);
                            // Each inserted photo takes the next order number.
                            ordemfotos = ordemfotos == null || ordemfotos == 0 ? 1 : ordemfotos + 1;
                        }

                        sbCampos.Append(sbParametros.ToString());
                        sbCampos.Append(")");

                        dados.Sql = sbCampos.ToString();
                        dados.AddParameter("@" + campoReferenciado, idRegistro);
                        dados.AddParameter("@" + campoUrl, urlImagem);
                        await dados.ExecuteQuery();

                        if (anexar)
                        {
                            // SQLite's last_insert_rowid gives the id of the row inserted just
                            // before. It has to run before any other insert on this connection.
                            dados.Sql = "SELECT last_insert_rowid()";
                            int idUltimoRegistro = await dados.GetInteger();

                            dados.Sql = @"INSERT INTO anexo (anex_nome, anex_modu_id, anex_caminho, anex_tamanho, anex_origem, " + campoAnexo + @", ys_cola_id)
                          VALUES (@anex_nome, @anex_modu_id, @anex_caminho, @anex_tamanho, @anex_origem, @" + campoAnexo + ", @ys_cola_id)";

                            dados.AddParameter("@anex_nome", ((CampoImagemAzureGaleriaFoto)imagem.ItemContent).NomeArquivo);
                            dados.AddParameter("@anex_modu_id", anexoModuloId);
                            dados.AddParameter("@anex_caminho", urlImagem);
                            // The size is in kilobytes, using integer division. For example,
                            // 2,500,000 bytes gives "2500".
                            dados.AddParameter("@anex_tamanho", (info.Length / 1000).ToString());
                            dados.AddParameter("@anex_origem", anexoOrigem);
                            dados.AddParameter("@" + campoAnexo, idUltimoRegistro);
                            dados.AddParameter("@ys_cola_id", UserSession.UserID);
                            await dados.ExecuteQuery();
                        }
                    }
                    else
                    {
                        // Single-image mode: updates the URL columns on the record whose
                        // campoReferenciado equals idRegistro. Here null or empty column names are
                        // skipped.
                        System.Text.StringBuilder sbUpdate = new System.Text.StringBuilder();

                        sbUpdate.Append("UPDATE " + tabelaReferenciada + " SET " + campoUrl + "=@" + campoUrl);

                        if (!String.IsNullOrEmpty(campoUrlThumbnail))
                        {
                            sbUpdate.Append("," + campoUrlThumbnail + "=@" + campoUrlThumbnail);
                            dados.AddParameter("@" + campoUrlThumbnail, urlImagem);
                        }

                        if (!String.IsNullOrEmpty(campoNomeArquivoOriginal))
                        {
                            sbUpdate.Append("," + campoNomeArquivoOriginal + "=@" + campoNomeArquivoOriginal);
                            dados.AddParameter("@" + campoNomeArquivoOriginal, ((CampoImagemAzureGaleriaFoto)imagem.ItemContent).NomeArquivo);
                        }

                        if (!String.IsNullOrEmpty(campoNomeArquivo))
                        {
                            sbUpdate.Append("," + campoNomeArquivo + "=@" + campoNomeArquivo);
                            dados.AddParameter("@" + campoNomeArquivo, ((CampoImagemAzureGaleriaFoto)imagem.ItemContent).NomeArquivo);
                        }

                        var info = new FileInfo(((CampoImagemAzureGaleriaFoto)imagem.ItemContent).CaminhoArquivo);

                        if (!String.IsNullOrEmpty(campoTamanhoArquivo))
                        {
                            sbUpdate.Append("," + campoTamanhoArquivo + "=@" + campoTamanhoArquivo);
                            dados.AddParameter("@" + campoTamanhoArquivo, info.Length);
                        }

                        sbUpdate.Append(" WHERE " + campoReferenciado + "=@" + campoReferenciado);

                        dados.Sql = sbUpdate.ToString();
                        dados.AddParameter("@" + campoReferenciado, idRegistro);
                        dados.AddParameter("@" + campoUrl, urlImagem);
                        await dados.ExecuteQuery();

                        if (anexar)
                        {
                            // Here the statement before this is an UPDATE, not an INSERT, so the
                            // id of the updated row is read back from the record itself.
                            dados.Sql = "SELECT " + campoId + " FROM " + tabelaReferenciada + " WHERE " + campoReferenciado + "=@" + campoReferenciado;
                            dados.AddParameter("@" + campoReferenciado, idRegistro);
                            int idUltimoRegistro = await dados.GetInteger();

                            dados.Sql = @"INSERT INTO anexo (anex_nome, anex_modu_id, anex_caminho, anex_tamanho, anex_origem, " + campoAnexo + @", ys_cola_id)
                          VALUES (@anex_nome, @anex_modu_id, @anex_caminho, @anex_tamanho, @anex_origem, @" + campoAnexo + ", @ys_cola_id)";

                            dados.AddParameter("@anex_nome", ((CampoImagemAzureGaleriaFoto)imagem.ItemContent).NomeArquivo);
                            dados.AddParameter("@anex_modu_id", anexoModuloId);
                            dados.AddParameter("@anex_caminho", urlImagem);
                            dados.AddParameter("@anex_tamanho", (info.Length / 1000).ToString());
                            dados.AddParameter("@anex_origem", anexoOrigem);
                            dados.AddParameter("@" + campoAnexo, idUltimoRegistro);
                            dados.AddParameter("@ys_cola_id", UserSession.UserID);
                            await dados.ExecuteQuery();
                        }
                    }
                }
            }

            // Runs after the caller commits. When Reg.CachearImagens is true it caches the images
            // on a background task. Nobody awaits that task, so its errors do not reach the
            // caller.
            dados.AoCommitTransaction += (object sender, EventArgs e) =>
            {
                Task.Run(async () =>
                {
                    if (Reg.CachearImagens)
                        await ImageCache.CacheImages(Reg.DiretorioCacheImagens);
                });
            };
        }
    }
}

/*
 * Product entry form that saves a product record, optionally publishes it to a chosen storefront
 * ("vitrine") and then syncs it. The constructor wires up the fields and the publish button.
 * OnAppearing loads the storefront list and resolves a default supplier account. Saving goes
 * through Salvar or Atualizar, which normalise colours and fill in a code. The base save then
 * calls ManipularSqlSalvar to add the origin and supplier columns, and SalvarDados to link the new
 * product to the selected storefront. The supplier id is shared through idIndustriaPadrao, so
 * OnAppearing must have run before a save for that column to get a real account id.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;
using OblaTra.Client.Mobile;
using IxlaVo.YSPages;
using DraroVio;
using Acr.UserDialogs;
using Xamarin.Forms;
using DraroVio.Logs;
using Syncfusion.SfCarousel.XForms;
using Xamarin.Essentials;

namespace IxlaVo.Modulo
{
    public partial class ProdutoForm : SVFormPage
    {
        /// <summary>
        /// Id of the default supplier account; it stays 0 until OnAppearing finds or creates that
        /// account, and ManipularSqlSalvar writes it as prod_cont_id.
        /// </summary>
        private int idIndustriaPadrao = 0;
        private bool FirstOpen { get; set; } = true;                            // Informa se é a primeria ves que a janela esta sendo aberta
        public bool NovaPostagem = false; 
        private CampoImagemAzureGaleriaFoto Foto;           
        public bool codMudou;
        public ObservableCollection<SfCarouselItem> imagens = new ObservableCollection<SfCarouselItem>();
        /// <summary>
        /// Storefront picker placed inside the Vitrines field; SalvarDados and BtnAlt_Clicked read
        /// its SelectedItem.
        /// </summary>
        public YsSFAutoComplete cbb;


        public CampoMoeda CampoPreco { get; set; }
        public CampoTextoSimples CampoCor { get; set; }
        public CampoTextoSimples Peso { get; set; }
        public CampoTextoSimples ProdCodigo { get; set; }
        public CampoTextoSimples ProdDesc { get; set; }
        public CampoTextoSimples PesoLiq { get; set; }
        public CampoImagemAzure CampoImagemAzure2 { get; set; }
        public CampoVazio Vitrines { get; set; }
        public int IndustriaID { get; set; }
        public int idpedido { get; set; }
        public CampoTextoSimples CampoCodigo { get; set; }


        /// <summary>
        /// The ID is passed to the base form and copied to idpedido; foto is only used when
        /// novapostagem is true, as the first carousel image.
        /// </summary>
        public ProdutoForm(int ID=0, bool novapostagem=false, CampoImagemAzureGaleriaFoto foto=null) : base(TabelaRegistroId.PRODUTO, ID)
        {
            InitializeComponent();

            idpedido = ID;

           

            idIndustriaPadrao = 0;

            AutoSyncMode = AutoSyncMode.Incremental;
            Foto = foto;

            // Fields are looked up by column name, and two by numeric id; a lookup that returns
            // another field type fails at the cast.
            CampoComboBox campoEscolhaStatus = (CampoComboBox)BuscaCampo("prod_status");
            Peso = (CampoTextoSimples)BuscaCampo("prod_peso");
            PesoLiq = (CampoTextoSimples)BuscaCampo("prod_peso_liquido");
            ProdCodigo = (CampoTextoSimples)BuscaCampo("prod_codigo");
            ProdDesc = (CampoTextoSimples)BuscaCampo("prod_descricao");
            CampoCor = (CampoTextoSimples)BuscaCampo("prod_cor");
            CampoImagemAzure2 = (CampoImagemAzure)BuscaCampoPorId(70019);
            Vitrines = (CampoVazio)BuscaCampoPorId(70053);


            Peso.txt.Keyboard = Keyboard.Numeric; 
            PesoLiq.txt.Keyboard = Keyboard.Numeric;

            NovaPostagem = novapostagem;

            #region WIDGETS
            // Only new postings get the extra "Publicar" button, which saves and then runs an
            // incremental sync.
            if (NovaPostagem)
            {

                BtnAlt.IsVisible = true;
                BtnAlt.Clicked += BtnAlt_Clicked;
                BtnAlt.Text = "Publicar";
                BtnAlt.WidthRequest = 120;
                BtnAlt.ImageSource = FontAwesome.Get("\uF093", Color.White);
            }
            #endregion

            cbb = new YsSFAutoComplete();
            cbb.Rotulo = "Selecione uma vitrine";
            Vitrines.Conteudo = cbb;

            CampoPreco = (CampoMoeda)BuscaCampo("prod_preco");

            Peso.Valor = 0;

            campoEscolhaStatus.Valor = "AT";
            if (campoEscolhaStatus != null)
            {
                campoEscolhaStatus.cmb.comboBox.SuggestionBoxPlacement = Syncfusion.XForms.ComboBox.SuggestionBoxPlacement.Bottom;
            }
            // The permission check is async, so it runs off the UI thread and marshals back with
            // BeginInvokeOnMainThread before disabling the status combo. The combo is locked only
            // when the user lacks the status-change permission and an existing record is being
            // edited.
            Task.Run(async () =>
            {
                if (await DraroVio.AccessControl.User.CheckPermission(
                    (int)FormEnum.Produto,
                    (int)FormPermissionEnum.PedidoCadastroAlterarStatus
                ) == false && this.Operacao == FormOperacao.AlterarRegistro && campoEscolhaStatus.Valor != null)
                {
                    Device.BeginInvokeOnMainThread(() => campoEscolhaStatus.cmb.IsEnabled = false);
                }
            });
        }

        /// <summary>
        /// Stops early without internet. It sets btnSalvarClicked before calling the base save and
        /// requires a storefront on new postings. After a successful save it runs IncrementalSync
        /// behind a loading dialog, so the record is published right away.
        /// </summary>
        private async void BtnAlt_Clicked(object sender, EventArgs e)
        {
            var current = Xamarin.Essentials.Connectivity.NetworkAccess;
            if (current != Xamarin.Essentials.NetworkAccess.Internet)
            {

                DraroVio.UI.YsToast.Toast("Sem conexão com a internet, verifique sua conexão", DraroVio.UI.YsToast.ToastDuration.Long);
                return;
            }

            base.btnSalvarClicked = true;

            if (NovaPostagem && (CampoComboBoxItem)cbb.SelectedItem == null)
            {
                await DisplayAlert(AppInfo.Name, "Selecione uma vitrine!", "OK");
                return;
            }

            // SalvarOuAtualizar goes through Salvar or Atualizar below, so colour normalisation,
            // the generated code and the storefront link all happen before the sync.
            if (await base.SalvarOuAtualizar())
            {
                if (current == NetworkAccess.Internet)
                {
                    using (UserDialogs.Instance.Loading("Publicando Alterações..."))
                    {
                        await Task.Delay(100);

                        //Exporta os registros atualizados e sincroniza
                        try
                        {
                            await Sync.IncrementalSync(Reg.AuthInfo, Reg.CaminhoXSD, Reg.DiretorioSincronia, Reg.DiretorioCacheImagens, Reg.Sistema);
                            YsToast.Toast("Alterações realizadas com sucesso.", YsToast.ToastDuration.VeryLong);
                            await Task.Delay(10);
                        }
                        catch (Exception ex)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppInfo.Name, "Houve um erro ao realizar a publicação", "OK");
                            SystemLog.Write(ex);
                        }
                    }
                }
                else
                {
                    YsToast.Toast("Sem conexão com a internet, verifique sua conexão", DraroVio.UI.YsToast.ToastDuration.Long);
                    return;
                }
            }
        }

        private async void CampoIndustria_OnEscolhaChanged(object sender, string e)
        {
        }

        /// <summary>
        /// The storefront list, the photo and the colour display conversion are only set up on the
        /// first appearance. The default supplier lookup runs every time the page appears.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (NovaPostagem && FirstOpen)
            {

                // The photo passed to the constructor becomes the first carousel item of the image
                // field.
                CampoImagemAzure2.imagens.Add(new SfCarouselItem { ItemContent = Foto });
            }

            if (FirstOpen)
            {
                // Only storefronts with status 'Publicada' and excluido=0 are listed. Each item's
                // text is 'vitrine.sv/' followed by its URL name, with a "[NENHUM]" entry added.
                cbb.DataSource = await DataSourceUtil.ObterDataSource("SQL=SELECT vitr_id,'vitrine.sv/' || vitr_nome_url FROM vitrine where vitr_status='Publicada' AND excluido=0", true, "[NENHUM]");
                cbb.ItemDisplayBinding = "Descricao";

                // Colours are stored one per line; for editing they are shown comma-separated, and
                // CorrigeCores turns them back before saving.
                if (CampoCor.Valor != null && !(CampoCor.Valor).ToString().Equals(string.Empty))
                {
                    CampoCor.Valor = CampoCor.Valor.ToString().Replace("\n", ", "); ;
                }
            }


            

            if(!NovaPostagem)
            {
                Vitrines.IsVisible = false;
            }



            // Looks up the supplier account with both names set to 'Indústria Padrão (Vitrine)'. A
            // result of 0 is treated as missing, and the account is created inside a transaction.
            using (Data dados = new Data())
            {
                dados.Sql = @"SELECT cont_id FROM conta 
                                WHERE cont_tipo='FORNECEDOR' 
                                AND cont_nome_fantasia='Indústria Padrão (Vitrine)' 
                                AND cont_razao_social='Indústria Padrão (Vitrine)'";

                int id_forn = await dados.GetInteger();

                if(id_forn == 0)
                {
                    await dados.BeginTransaction();

                    dados.Sql = @"INSERT INTO conta(cont_nome_fantasia,cont_razao_social,cont_tipo,cont_comissao,ys_cola_id) 
                                                VALUES(@cont_nome_fantasia,@cont_nome_fantasia,'FORNECEDOR',100,@ys_cola_id)";

                    dados.AddParameter("@cont_nome_fantasia", "Indústria Padrão (Vitrine)");
                    dados.AddParameter("@ys_cola_id", UserSession.UserID);
                    await dados.ExecuteQuery();

                    // last_insert_rowid() runs on the same Data instance as the INSERT, so it
                    // returns the id of the account just created.
                    dados.Sql = "SELECT last_insert_rowid()";
                    int last_forn_id = await dados.GetInteger();

                    idIndustriaPadrao = last_forn_id;

                    dados.CommitTransaction();
                }
                else
                {
                    idIndustriaPadrao = id_forn;
                }
            }

            FirstOpen = false;
        }

        /// <summary>
        /// Fills an empty product code with day, month, year, hour, minute and second joined
        /// without zero padding. For example, hour 9 and minute 5 add "95", so codes can differ in
        /// length.
        /// </summary>
        protected override async Task<bool> Salvar()
        {
            CorrigeCores();

            if (String.IsNullOrEmpty(ProdCodigo.Valor?.ToString()))
            {
                ProdCodigo.Valor = DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
            }


            return await base.Salvar();
        }

        /// <summary>
        /// Same preparation as Salvar, applied when an existing record is updated.
        /// </summary>
        protected override async Task<bool> Atualizar()
        {
            CorrigeCores();

            if (String.IsNullOrEmpty(ProdCodigo.Valor?.ToString()))
            {
                ProdCodigo.Valor = DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
            }


            return await base.Atualizar();
        }

        /// <summary>
        /// Turns the comma- or semicolon-separated colour list back into one colour per line. For
        /// example, "Azul, Verde;Preto\n" becomes "Azul\nVerde\nPreto".
        /// </summary>
        private void CorrigeCores()
        {
            if (CampoCor.Valor != null && !(CampoCor.Valor is DBNull) && !String.Empty.Equals(CampoCor.Valor))
            {
                // ", " and "; " are replaced before the bare separators so the following space is
                // removed with them. CRLF pairs are collapsed before single CRLFs.
                CampoCor.Valor = CampoCor.Valor.ToString().Replace(", ", "\n");
                CampoCor.Valor = CampoCor.Valor.ToString().Replace("; ", "\n");
                CampoCor.Valor = CampoCor.Valor.ToString().Replace(",", "\n");
                CampoCor.Valor = CampoCor.Valor.ToString().Replace(";", "\n");
                CampoCor.Valor = CampoCor.Valor.ToString().Replace("\r\n\r\n", "\n");
                CampoCor.Valor = CampoCor.Valor.ToString().Replace("\r\n", "\n");
                // This is a single pass, so three or more blank lines in a row can still leave a
                // doubled newline.
                CampoCor.Valor = CampoCor.Valor.ToString().Replace("\n\n", "\n");

                //Verifica se tem um \n no fim da string e remove.
                if (CampoCor.Valor.ToString().Substring(CampoCor.Valor.ToString().Length - 1, 1) == "\n")
                {
                    // The string is never empty here, since each replacement leaves at least one
                    // character, so Length - 1 is safe.
                    CampoCor.Valor = CampoCor.Valor.ToString().Substring(0, CampoCor.Valor.ToString().Length - 1);
                }

            }
        }

        /// <summary>
        /// Rewrites the INSERT built by the base form by appending two columns after ys_cola_id. If
        /// that exact text is not in the SQL, the replace does nothing, but the parameters are
        /// still added.
        /// </summary>
        protected override async Task ManipularSqlSalvar(Data dados)
        {
            dados.Sql = dados.Sql.Replace(",ys_cola_id)", ",ys_cola_id,prod_origem,prod_cont_id)")
                                 .Replace(",@ys_cola_id)", ",@ys_cola_id,@prod_origem,@prod_cont_id)") ;

            dados.AddParameter("@prod_origem", "Vitrine APP");
            dados.AddParameter("@prod_cont_id", idIndustriaPadrao);
        }

        /// <summary>
        /// Called with the id of the saved product. On a new posting with a selected storefront, it
        /// inserts the storefront link.
        /// </summary>
        protected override async Task SalvarDados(Data dados, int idRegistro)
        {
            if (NovaPostagem)
            {
                var vitrine_selected = (CampoComboBoxItem)cbb.SelectedItem;

                if (vitrine_selected != null)
                {

                        // The price, the promotional price and the details are copied from the
                        // saved produto row rather than from the form. A promotional price of 0 is
                        // stored as NULL.
                        dados.Sql = @"INSERT INTO vitrine_produto(vipr_vitr_id, vipr_prod_id, vipr_preco, vipr_preco_promocao, vipr_descricao,ys_cola_id)
                                                        SELECT @vipr_vitr_id,@vipr_prod_id,prod_preco,(CASE WHEN prod_promocao=0 THEN NULL ELSE prod_promocao END), prod_detalhes,@vipr_ys_cola_id FROM produto WHERE prod_id=@vipr_prod_id";
                        dados.AddParameter("@vipr_vitr_id", vitrine_selected.Id);
                        dados.AddParameter("@vipr_prod_id", idRegistro);
                        dados.AddParameter("@vipr_ys_cola_id", UserSession.UserID);
                        await dados.ExecuteQuery();

                }
            }
        }
    }
}

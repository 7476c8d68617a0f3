/*
 * Settings page that loads the signed-in collaborator's name and the customer's preferences from
 * the local database through Data, shows them in switches, text fields and a radio group, and
 * writes edits back. The constructor builds the logout toolbar item and shows the app version. It
 * builds the name-type radio group on a background task, and hides editing for "PREPOSTO" users.
 * OnAppearing runs popular, which fills the controls and sets configCarregada only when every read
 * succeeds. BtnSalvar_Clicked saves only after validar passes and that flag is set, copying
 * choices into MovelReg statics before three UPDATEs. Logout can first offer an incremental sync
 * of unsynced data.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.ComboBox;
using IxlaVo.Classes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;
using DraroVio.UI;
using DraroVio.UI.SyncFusion;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Configuracao : YsPage
    {
        public int escolhaNomeTipo { get; set; }

        /// <summary>
        /// Created empty here and configured later by the background task in the constructor;
        /// BtnSalvar_Clicked reads its selected id to decide which customer name type is saved.
        /// </summary>
        YsSFRadioButton radio = new YsSFRadioButton(null);

        /// <summary>
        /// Stays false until popular finishes every read without an exception; BtnSalvar_Clicked
        /// refuses to save while it is false, so a failed load cannot write empty or default values
        /// over the stored settings.
        /// </summary>
        bool configCarregada;

        public Configuracao()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            Title = "Configurações";
            
            ToolbarItem Item = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                Text = "Sair"
            };
            #region Tap
            Item.Clicked += BtnSair_Clicked;
            #endregion

            /*** botão sair ***/
            ToolbarItem sair = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                IconImageSource = FontAwesome.Get("\uF08B", Color.White)
            };

            sair.Clicked += BtnSair_Clicked;
            // Only the text item "Sair" is placed in the toolbar.
            ToolbarItems.Add(Item);

            // Not awaited, so the constructor returns before the radio group exists; the query
            // runs off the UI thread and the control is added back on the main thread.
            Task.Run(async () =>
            {

                #region botão escolher qual nome usarar no cabeçalho do Fechamento
                using (Data dados = new Data())
                {
                    dados.Sql = @"SELECT clie_ident_clie_nome
                                FROM public.cliente
                                WHERE clie_id=@clie_id";
                    dados.AddParameter("@clie_id", UserSession.CustomerID);
                    // Maps the stored clie_ident_clie_nome value: 0 selects "Nome Fantasia", any
                    // other value selects "Razão Social", matching the 0/1 that BtnSalvar_Clicked
                    // writes.
                    string dadosDatabase = await dados.GetInteger() == 0 ? "Nome Fantasia" : "Razão Social";
                    radio.IdSelecionado = dadosDatabase;

                    radio.Rotulo = "Nome do Cliente Como";
                    // Each entry has the same text on both sides of the '|', and IdSelecionado and
                    // the comparison in BtnSalvar_Clicked use that text too, so all these strings
                    // must stay identical.
                    radio.DataSource = "Razão Social|Razão Social;Nome Fantasia|Nome Fantasia";
                    Device.BeginInvokeOnMainThread(() => layNomeTipo.Children.Add(radio));
                }
                #endregion
                return;
            });

            #region obtem versão app
            string versaoApp = VersionTracking.CurrentVersion;
            string versaoBuild = VersionTracking.CurrentBuild;
            string versao;

            // On iOS the build number is appended, e.g. version "2.1" and build "45" give "2.1
            // (45)"; other platforms show just "2.1".
            if (Device.RuntimePlatform == "iOS")
                versao = versaoApp + " (" + versaoBuild + ")";
            else
                versao = versaoApp;

            NumeroVersao.Text = "Versão: " + versao;
            #endregion

            // PREPOSTO users get a read-only information view: name and phone are locked and the
            // config sections, name-type choice and buttons are hidden.
            if(Classes.MovelReg.tipoUsuario == "PREPOSTO")
            {
                Title = "Informações";
                txtNome.IsReadOnly = true;
                txtTelefone.IsReadOnly = true;
                lblConfig.IsVisible = false;
                slConfig1.IsVisible = false;
                layNomeTipo.IsVisible = false;
                slBtns.IsVisible = false;
            }
        }

        /// <summary>
        /// Runs on every appearance, so the controls are reloaded from the database each time and
        /// unsaved edits are replaced; exceptions are logged here because nothing awaits this async
        /// void.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                await popular();
            }
            catch(Exception ex)
            {
                SystemLog.Write(ex);
            }
        }

        async Task popular()
        {
            // Reset first so a reload that throws leaves saving blocked even after an earlier
            // successful load.
            configCarregada = false;
            try
            {
                #region obtem config de biometria
                // obter autenticacao local/biometria
                swAutenticacaoBiometria.Selecionado = Reg.UsarAutenticacaoLocal;
                #endregion

                using (Data dados = new Data())
                {
                    dados.Sql = "SELECT cola_nome,cola_email FROM colaborador WHERE cola_id=@cola_id";
                    dados.AddParameter("@cola_id", UserSession.UserID);
                    // A missing key or a failed query throws into the catch below, leaving
                    // configCarregada false.
                    Dictionary<string, object> dicionario = await dados.GetFirstRow();
                    txtNome.Text = dicionario["cola_nome"].ToString();
                    txtEmail.Text = dicionario["cola_email"].ToString();

                    dados.Sql = @"SELECT clie_ident_clie_nome, clie_prod_inativo, clie_indu_inat, clie_exigir_senha, clie_sinc_abrir, clie_incrementar_embalagem, clie_movel_notificacao, clie_nome_fantasia, clie_fax
                            FROM public.cliente
                            WHERE clie_id=@clie_id";
                    dados.AddParameter("@clie_id", UserSession.CustomerID);
                    Dictionary<string, object> dictionary = await dados.GetFirstRow();

                    #region vendo o nome que foi escolhido para aparecer no cabeçalho do Fechamento
                    // Convert.ToInt32 throws on a DBNull column, so a NULL name choice also counts
                    // as a failed load.
                    int dadosBD = Convert.ToInt32(dictionary["clie_ident_clie_nome"]);

                    txtEmpresa.Text = dictionary["clie_nome_fantasia"].ToString();
                    txtTelefone.Text = dictionary["clie_fax"].ToString(); //antigo contato

                    Classes.MovelReg.escolhaNomeTipo = dadosBD;
                    #endregion

                    // Overwrites the value just taken from Reg.UsarAutenticacaoLocal, so the
                    // database value wins whenever the customer row loads.
                    swAutenticacaoBiometria.Selecionado = Convert.ToBoolean(dictionary["clie_exigir_senha"]);
                    swIncrementarQuantidade.Selecionado = Convert.ToBoolean(dictionary["clie_incrementar_embalagem"]);
                    swSincroniaAbrir.Selecionado = Convert.ToBoolean(dictionary["clie_sinc_abrir"]);
                    swIndustriasInativas.Selecionado = Convert.ToBoolean(dictionary["clie_indu_inat"]);
                    swProdInativo.Selecionado = Convert.ToBoolean(dictionary["clie_prod_inativo"]);
                    // The column holds the notification email: any non-NULL value turns the switch
                    // on and fills the text box, NULL turns it off and clears the text.
                    swNotificarSincronia.Selecionado = (Convert.ToBoolean(dictionary["clie_movel_notificacao"] is DBNull ? 0 : 1));
                    txtEmailNotificacao.Text = Convert.ToString(dictionary["clie_movel_notificacao"] is DBNull ? string.Empty : dictionary["clie_movel_notificacao"]);

                    // MovelReg.mostrarProdutoInativo is refreshed on load as well as on save.
                    Classes.MovelReg.mostrarProdutoInativo = swProdInativo.Selecionado == true;
                }
                configCarregada = true;
            }
            catch(Exception ex)
            {
                SystemLog.Write(ex);
            }
            
        }

        /// <summary>
        /// Network state is read before the confirmation dialog. With one or more unsynced items
        /// and internet, a sync is offered; with none, or offline (e.g. 3 unsynced items and no
        /// connection), the user is logged out with no further prompt.
        /// </summary>
        async void BtnSair_Clicked(object sender, EventArgs e)
        {
            var current = Connectivity.NetworkAccess;
            var res = await DisplayAlert("Logout", "Deseja deslogar do RallaDex?", "Sim", "Não");
            if (res)
            {
                #region Verificar se há dados não sincronizados para exibir alerta

                int res2 = await IxlaVo.Classes.Sincronia.CheckUnsyncedData();
                if (res2 >= 1 && current == NetworkAccess.Internet)
                {

                    var res3 = await DisplayAlert("Sincronia", "Você tem " + res2 + " dados não sincronizados, deseja fazer uma sincronia antes de sair?", "Sim", "Não");
                    if (res3)
                    {
                        using (UserDialogs.Instance.Loading("Sincronizando", null, null, true, MaskType.Black))
                        {
                            try
                            {
                                // On success the seller is cleared and the user logged out; if the
                                // sync throws, an alert is shown, the error logged, and the user
                                // stays logged in.
                                await OblaTra.Client.Mobile.Sync.IncrementalSync(Reg.AuthInfo, Reg.CaminhoXSD, Reg.DiretorioSincronia, Reg.DiretorioCacheImagens, Reg.Sistema, null, false, null);
                                DraroVio.UI.YsToast.Toast("Sincronia realizada com sucesso.", 5, ToastPosition.Top);
                                await Task.Delay(10);

                                Vendedor.EuSouVendedor = null;

                                User.Logout(true);
                            }
                            catch (Exception ex)
                            {
                                await Application.Current.MainPage.DisplayAlert("Sincronia parcial", "Houve um erro ao realizar a sincronia", "OK");
                                SystemLog.Write(ex);
                            }
                        }
                    }
                    else
                    {
                        Vendedor.EuSouVendedor = null;
                        User.Logout(true);
                    }

                    res2 = 0;
                }
                else
                {
                    Vendedor.EuSouVendedor = null;
                    User.Logout(true);
                }

                #endregion

            }
        }

        /// <summary>
        /// Order matters: field validation first, then the load check, then the loading dialog
        /// wraps all writes.
        /// </summary>
        async void BtnSalvar_Clicked(object sender, EventArgs e)
        {
            if (!await validar())
                return;

            if (!configCarregada)
            {
                await DisplayAlert("Houve um erro ao carregar os dados.", "OK");
                return;
            }

            try
            {
                using (UserDialogs.Instance.Loading("Salvando...", null, null, true))
                {
                    await Task.Delay(300);

                    // salvar campo de acordo com alteração no switch de biometria/autenticacao local
                    Reg.UsarAutenticacaoLocal = swAutenticacaoBiometria.Selecionado == true;

                    //cadastro de produtos inativos
                    Classes.MovelReg.mostrarProdutoInativo = (swProdInativo.Selecionado == true);

                    // These statics change before the UPDATEs run, so they keep the new values
                    // even if saving fails.
                    Classes.MovelReg.escolhaIndustriaInativa = (swIndustriasInativas.Selecionado == true);
                    Classes.MovelReg.escolhaBiometria = (swAutenticacaoBiometria.Selecionado == true);
                    Classes.MovelReg.escolhaSincronia = (swSincroniaAbrir.Selecionado == true);
                    Classes.MovelReg.escolhaIncrementarEmabalagem = (swIncrementarQuantidade.Selecionado == true);
                    Classes.MovelReg.notificacaoSincronia = (swNotificarSincronia.Selecionado == true);
                    Classes.MovelReg.emailSincronia = txtEmailNotificacao.Text;

                    #region slavandos configurações e fazendo update na base
                    // The same Data object runs three UPDATEs; only the result of the last one
                    // decides between the success toast and the error alert.
                    using (Data dados = new Data())
                    {
                        dados.Sql = @"UPDATE colaborador SET cola_nome=@cola_nome WHERE cola_id=@cola_id";
                        dados.AddParameter("@cola_nome", txtNome.Text);
                        dados.AddParameter("@cola_id", UserSession.UserID);
                        await dados.ExecuteQuery();

                        dados.Sql = @"UPDATE public.cliente SET clie_fax=@clie_fax WHERE clie_id=@clie_id";
                        dados.AddParameter("@clie_fax", txtTelefone.Text); //antigo contato
                        dados.AddParameter("@clie_id", UserSession.CustomerID);
                        await dados.ExecuteQuery();

                        // Converts the radio text back to the stored code: "Nome Fantasia" is 0,
                        // anything else is 1, the inverse of the mapping in the constructor.
                        if (radio.ObtemSelecionado().Ide.ToString() == "Nome Fantasia")
                        {
                            Classes.MovelReg.escolhaNomeTipo = 0;
                        }
                        else
                        {
                            Classes.MovelReg.escolhaNomeTipo = 1;
                        }

                        // Besides the preference columns, clie_atualizar_mvs_tabelas is always set
                        // to the literal '{}'.
                        dados.Sql = @"UPDATE public.cliente SET clie_ident_clie_nome=@clie_ident_clie_nome, clie_prod_inativo=@clie_prod_inativo, clie_indu_inat=@clie_industria_inativa, clie_exigir_senha=@clie_exigir_senha, clie_sinc_abrir=@clie_sinc_abrir, clie_incrementar_embalagem=@clie_incrementar_embalagem, clie_movel_notificacao=@clie_movel_notificacao, clie_atualizar_mvs_tabelas='{}' WHERE clie_id=@clie_id";
                        dados.AddParameter("@clie_prod_inativo", swProdInativo.Selecionado == true);
                        dados.AddParameter("@clie_industria_inativa", swIndustriasInativas.Selecionado == true);
                        dados.AddParameter("@clie_exigir_senha", swAutenticacaoBiometria.Selecionado == true); //antigo autenticacaobiometria
                        dados.AddParameter("@clie_sinc_abrir", swSincroniaAbrir.Selecionado == true);
                        dados.AddParameter("@clie_incrementar_embalagem", swIncrementarQuantidade.Selecionado == true);

                        // The email is stored only when the switch is on and the text is not
                        // blank; otherwise NULL is written, e.g. switch on with an empty box saves
                        // NULL and the next load shows the switch off.
                        if (!string.IsNullOrWhiteSpace(txtEmailNotificacao.Text) && swNotificarSincronia.Selecionado != false)
                            dados.AddParameter("@clie_movel_notificacao", txtEmailNotificacao.Text);
                        else
                            dados.AddParameter("@clie_movel_notificacao", DBNull.Value);

                        dados.AddParameter("@clie_ident_clie_nome", Classes.MovelReg.escolhaNomeTipo);
                        dados.AddParameter("@clie_id", UserSession.CustomerID);

                        // On success the page closes; on a false result it stays open with its
                        // edits intact.
                        if (await dados.ExecuteQuery())
                        {
                            YsToast.Toast("Dados salvos com sucesso.", 3, ToastPosition.Top);
                            await Navigation.PopAsync();
                        }
                        else await DisplayAlert("Houve um erro ao salvar os dados.", "Ok");
                    }
                }
            }
            #endregion
            catch (Exception)
            {
                // Any exception during saving shows the same message as a failed UPDATE, and it is
                // not logged here.
                await DisplayAlert("Houve um erro ao salvar os dados.", "Ok");
            }
        }

        /// <summary>
        /// Name and phone must be non-null and contain non-space characters; checks stop at the
        /// first failure, which gets an alert and focus.
        /// </summary>
        async Task<bool> validar()
        {
            if (txtNome.Text == null || txtNome.Text.Trim().Length == 0)
            {
                await DisplayAlert("Preencha seu Nome.", "OK");
                txtNome.Focus();
                return false;
            }
            if (txtTelefone.Text == null || txtTelefone.Text.Trim().Length == 0)
            {
                await DisplayAlert("Preencha seu Telefone.", "OK");
                txtTelefone.Focus();
                return false;
            }
            return true;
        }

        async void BtnCancelar_Clicked(object sender, EventArgs e)
        {
            // Leaves without writing anything; MovelReg values set during the last load remain.
            await Navigation.PopAsync();
        }

        private void swNotificarSincronia_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens EnvioBasePopUp on the Rg.Plugins popup stack with animation.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var popup = new EnvioBasePopUp();
            await PopupNavigation.Instance.PushAsync(popup, true);
        }
    }
            
}

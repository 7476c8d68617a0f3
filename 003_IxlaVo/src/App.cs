/*
 * Sets up a Xamarin.Forms app at construction: it registers a component license, fills global
 * settings in DraroVio.Reg, shows a splash screen and starts OneSignal push if a push key resource
 * exists for the app's name. OnSleep records the sleep time and clears sincroniaRealizada.
 * OnResume goes on only on Android, when no local authentication is available and a user is logged
 * in. Within 120 seconds of sleeping it offers a sync at once; later it first asks for the
 * password in a popup. SugerirSincronia asks before running an incremental sync and records the
 * outcome in sincroniaRealizada.
 */
using System;
using IxlaVo.Classes;
using System.Globalization;
using DraroVio.Dados.SQLite;
using Acr.UserDialogs;
using DraroVio.AccessControl;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using IxlaVo.Modulo;
using RallaDexMovel.Modulo;
using DraroVio;
using Xamarin.Forms;
using OblaTra.Client;
using OblaTra.Client.Mobile;
using OblaTra.Common;
using DraroVio.Logs;

namespace IxlaVo
{
    public partial class App : YsApplication
    {
        public App()
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            InitializeComponent();

            DraroVio.Reg.Sistema = "IxlaVo";
            DraroVio.Reg.AcessoPorUser = true;

            CultureInfo.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");

            // Static flag that OnResume sets to true, so other code can tell that the app has come
            // back from the background.
            Resume = false;

            DraroVio.Reg.AppAssembly = this.GetType().Assembly;

            DraroVio.Reg.PaginaDefault = typeof(IxlaVo.Modulo.Dashboard).FullName;

            DraroVio.Reg.CaminhoLogoMenu = "IxlaVo.Img.iconeSvVitrine.png";

            DraroVio.Reg.CaminhoThumbCamera = "IxlaVo.Img.thumbCamera.png";

            SplashScreen page = new SplashScreen();

            MainPage = page;

            MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Resources["CorFundoToolbar"]);
            MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);

            this.sincroniaRealizada = false;
            // With MinValue the elapsed time since sleeping is very large, so before any sleep the
            // time windows in OnResume and SugerirSincronia are never met.
            this.sleepTime = DateTime.MinValue;

            Application.Current.Resources["RallaDex Vitrine Push"] = "YOUR-ONESIGNAL-APP-ID";
            // Push starts only if there is a resource keyed by the app's name plus " Push". The
            // resource set just above matches only when the app name is "RallaDex Vitrine".
            if (Application.Current.Resources.ContainsKey(Xamarin.Essentials.AppInfo.Name + " Push")) {
                var OneSignalKey = Convert.ToString(Application.Current.Resources[Xamarin.Essentials.AppInfo.Name + " Push"]);

                Com.OneSignal.OneSignal.Current
                .StartInit(OneSignalKey)
                .EndInit();

                Com.OneSignal.OneSignal.Current.IdsAvailable(IdsAvailable);
                this.pushDisponivel = true;
            }
        }

        public bool sincroniaRealizada { get; set; }

        public DateTime sleepTime { get; set; }

        private bool pushDisponivel;

        /// <summary>
        /// Only the OneSignal user id is kept; the push token is ignored.
        /// </summary>
        public void IdsAvailable(string userID, string pushToken)
        {
            DraroVio.Reg.NotificationId = userID;
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            this.sincroniaRealizada = false;
            this.sleepTime = DateTime.Now;
        }

        public static bool Resume { get; set; }

        protected override async void OnResume()
        {
            Resume = true;

            base.OnResume();

            var verificarAutenticacao = true;

            if (await DraroVio.Utilities.LocalAuthenticationDisponivel())
                verificarAutenticacao = false;

            if (verificarAutenticacao && Device.RuntimePlatform == "Android"
                && DraroVio.Reg.UsarAutenticacaoLocal
                && DraroVio.Reg.AuthInfo != null
                && DraroVio.Reg.Logado
                && DraroVio.Reg.UsuarioJaLogou)
            {
                // Example: a resume 90 seconds after sleeping offers the sync directly; 300
                // seconds after, it asks for the password first.
                if ((DateTime.Now - this.sleepTime).TotalSeconds <= 120)
                {
                    SugerirSincronia();
                }
                else
                {
                    var telaSenha = new AutenticacaoPopup(UserSession.UserEmail, MovelReg.senhaUsuario);
                    // Validating the password leads on to the sync offer; cancelling logs the user
                    // out.
                    telaSenha.OnValidateClicked += Tela_OnValidateClicked;
                    telaSenha.OnCancelClicked += Tela_OnCancelClicked;
                    await PopupNavigation.Instance.PushAsync(telaSenha, true);
                }
            }
        }

        private void Tela_OnValidateClicked(object sender, bool e)
        {
            SugerirSincronia();
        }

        private void Tela_OnCancelClicked(object sender, bool e)
        {
            // Faz o Logout do usuário
            User.Logout(true);
        }

        private async void SugerirSincronia()
        {
            // A resume within 15 seconds of sleeping returns without asking, and
            // sincroniaRealizada stays false as OnSleep left it.
            if ((DateTime.Now - this.sleepTime).TotalSeconds <= 15 && MovelReg.escolhaSincronia == true)
                return;

            // If the user has not opted for sync or is not logged in, nothing runs and the else
            // branch marks the sync as done anyway.
            if (MovelReg.escolhaSincronia == true && DraroVio.Reg.AuthInfo != null && DraroVio.Reg.UsuarioJaLogou && prosseguir && DraroVio.Reg.Logado)
            {
                if (await MainPage.DisplayAlert("Sincronia", "Deseja fazer uma sincronia agora?", "Sim", "Não"))
                {
                    // The using block closes the loading dialog after both success and failure.
                    using (UserDialogs.Instance.Loading("Sincronizando", maskType: MaskType.Black))
                    {
                        try {
                            await Sync.IncrementalSync(
                                DraroVio.Reg.AuthInfo,
                                DraroVio.Reg.CaminhoXSD,
                                DraroVio.Reg.DiretorioSincronia,
                                DraroVio.Reg.DiretorioCacheImagens,
                                DraroVio.Reg.Sistema
                            );

                            UserDialogs.Instance.Toast("Sincronia realizada com sucesso.", TimeSpan.FromSeconds(5));

                            // Set only on success; the catch shows a partial-sync alert, logs the
                            // exception and leaves the flag false.
                            this.sincroniaRealizada = true;
                        } catch (Exception ex) {
                            await Application.Current.MainPage.DisplayAlert("Sincronia parcial", "Houve um erro ao realizar a sincronia", "OK");
                            SystemLog.Write(ex);
                        }
                    }
                }
            }
            else
                this.sincroniaRealizada = true;
        }
    }
}

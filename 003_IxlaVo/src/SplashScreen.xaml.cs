/*
 * After a brief delay, the page tries biometric authentication through the running YsApplication.
 * When local authentication is unavailable, AutenticaAndroid may show a credential popup;
 * otherwise routing starts at once. continuar plays the exit animations and then replaces
 * MainPage. A user who never logged in goes to Acesso; otherwise expiration checks pick the
 * suspended page, a server status query, or MasterPage. Choosing validate in the popup resumes
 * routing, and choosing cancel logs the user out.
 */
using RallaDexMovel.Modulo;
using IxlaVo.Classes;
using IxlaVo.Modulo;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.UI;

namespace IxlaVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreen : YsPage
    {
        string email;
        public SplashScreen()
        {
            InitializeComponent();
            Reg.DiretorioAcessoPage = "IxlaVo.Acesso";
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Task.Delay(100);
            await (Application.Current as YsApplication).AutenticarPorBiometriaSeAplicavel();

            // AutenticaAndroid decides again whether a popup is needed and calls continuar itself
            // when it is not.
            if (!await Utilities.LocalAuthenticationDisponivel())
            {
                await AutenticaAndroid();
            }
            else
            {
                continuar();
            }
        }

        private async void continuar()
        {
            // The animations run at the same time, so navigation waits for the longest one, the
            // 800 ms fade of imgMain.
            await Task.WhenAll(
                this.imgMain.ScaleTo(0.8, 300, Easing.CubicIn),
                this.imgMain.ScaleTo(6, 500, Easing.CubicIn),
                this.logoSv.FadeTo(0, 400, Easing.CubicIn), this.imgMain.FadeTo(0, 800, Easing.Linear));

            // A user with no earlier login gets the access page, which is handed the email field.
            if (Reg.UsuarioJaLogou)
            {
                // Test accounts are blocked as soon as the expiration moment passes. Other
                // accounts reach the status query only after a 14-day grace period, and before
                // that they go straight to MasterPage.
                if (CheckExpiredDate(true) && Reg.AuthInfo.Test)
                {
                    Application.Current.MainPage = new NavigationPage(new AcessoSuspenso(false));
                }
                else if (CheckExpiredDate(false) && !Reg.AuthInfo.Test)
                {
                    // An "erro" key in the result still admits the user; "status" is read only
                    // when that key is absent.
                    Dictionary<string, string> Retorno = Utilities.ConsultarStatusDoCliente();
                    if (Retorno.ContainsKey("erro"))
                    {
                        YsToast.Toast("Bem-vindo " + UserSession.UserName);
                        Application.Current.MainPage = new MasterPage();
                    }
                    else if (Retorno["status"] == "NP")
                    {
                        // Either answer leaves this splash page as MainPage: declining returns,
                        // and paying opens the payment page without navigating.
                        var pagamento = await DisplayAlert("RallaDex", "Verificamos que sua mensalidade está atrasada. Para continuar, realize o pagamento.", "Quero pagar", "Volto depois");
                        if (pagamento)
                            await Classes.Payment.OpenPaymentPage();
                        else return;
                    }
                    else if (Retorno["status"] == "AT")
                    {
                        // The next due date from the server is written back into Reg.AuthInfo.
                        // Because of this, later grace checks count 14 days from the new date.
                        var authInfo = Reg.AuthInfo;
                        authInfo.ExpirationDate = Convert.ToDateTime(Retorno["proximoVencimento"]);
                        Reg.AuthInfo = authInfo;
                        YsToast.Toast("Bem-vindo " + UserSession.UserName);
                        Application.Current.MainPage = new MasterPage();
                    }
                }
                else
                {
                    YsToast.Toast("Bem-vindo " + UserSession.UserName);
                    Application.Current.MainPage = new MasterPage();
                }
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new Acesso(email));
            }
        }

        /// <summary>
        /// Example: with expiration on day 1, a test account is expired from day 1 onward, and a
        /// non-test account only after day 15.
        /// </summary>
        bool CheckExpiredDate(bool testing)
        {
            if (testing)
            {
                DateTime testStartDate = DateTime.Now;
                return testStartDate > Reg.AuthInfo.ExpirationDate;
            }
            else
            {
                DateTime furtureDate = DateTime.Now;
                DateTime expirationDatePlus14Days = Reg.AuthInfo.ExpirationDate.Value.AddDays(14);
                return furtureDate > expirationDatePlus14Days;
            }
        }
        async Task AutenticaAndroid()
        {
            // The popup appears only on Android, with local authentication enabled and a stored,
            // logged-in session; every other case routes directly.
            if (Device.RuntimePlatform == Device.Android && Reg.UsarAutenticacaoLocal && (Reg.AuthInfo != null && Reg.Logado && Reg.UsuarioJaLogou))
            {
                // The popup receives the stored user email and password.
                AutenticacaoPopup popup = new AutenticacaoPopup(UserSession.UserEmail, MovelReg.senhaUsuario);
                popup.OnValidateClicked += Tela_OnValidateClicked;
                popup.OnCancelClicked += Tela_OnCancelClicked;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            }
            else
            {
                continuar();
            }
        }

        private void Tela_OnValidateClicked(object sender, bool e)
        {
            continuar();
        }

        private void Tela_OnCancelClicked(object sender, bool e)
        {
            User.Logout(true);
        }
    }
}

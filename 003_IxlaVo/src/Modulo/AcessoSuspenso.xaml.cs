/*
 * Shows the remaining trial days from Payment.DaysLeft and switches to an expired layout when none
 * remain. Tapping either of two sync labels runs an incremental sync, then opens MasterPage unless
 * the session is still an expired test. On first appearance the page starts a repeating pulse of
 * the purchase button and animates the ring to the share of the trial already used. The purchase
 * button opens the payment page only when internet access is available.
 */
using Acr.UserDialogs;
using IxlaVo.Classes;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using YsUI = DraroVio.UI;


namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcessoSuspenso : ContentPage
    {
        /// <summary>
        /// Set true in the constructor and cleared at the end of OnAppearing, so the timer and ring
        /// animation start only on the first appearance of this page instance.
        /// </summary>
        public bool FirstOpen;
        public int TempoRestante { get; set; }
        public AcessoSuspenso(bool MostrarNavigationBar = false)
        {
            FirstOpen = true;

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, MostrarNavigationBar);
            // The sync labels are shown only when the navigation bar is hidden.
            slSincronizar.IsVisible = !MostrarNavigationBar;

            TextoPromocional.Text = "Reduza em até <b>97%</b> o tempo gasto na venda via WhatsApp e gerencia histórico de clientes em um único lugar.";
            IconeProduto.ImageSource = "IconeProduto.png";
            IconeCompra.ImageSource = "IconeCompra.png";
            IconeEstoque.ImageSource = "IconeEstoque.png";
            IconeHistorico.ImageSource = "IconeHistorico.png";

            TempoRestante = IxlaVo.Classes.Payment.DaysLeft();

            // The plural "s" is added only for counts above one: 5 gives "5 dias restantes", while
            // 1, 0 or negatives give the singular form.
            Title = string.Format("{0} dia{1} restante{2}", TempoRestante, TempoRestante > 1 ? "s" : "", TempoRestante > 1 ? "s" : "");
            LblDiasRestantes.Text = "" + TempoRestante;

            // Zero or a negative count is treated as the end of the trial.
            if (TempoRestante <= 0)
            {
                TxtDiasRestantes.Text = "Seu período de testes acabou";
                TxtDiasRestantes.FontSize = 26;
                LblDiasRestantes.TextColor = Color.FromHex("#D10000");
                TxtDiasRestantes.TextColor = Color.FromHex("#D10000");
                TextoPromocional.Text = "Faça o pagamento para continuar usando o RallaDex.";
            }

            // On iOS the purchase button is hidden and a label is shown in its place.
            if (Device.RuntimePlatform == Device.iOS)
            {
                btnContratar.IsVisible = false;
                lblContratar.IsVisible = true;
            }

            // Both labels share this one recognizer, so a tap on either runs the same sync
            // handler.
            var TabControlSincronizar = new TapGestureRecognizer();
            TabControlSincronizar.Tapped += async delegate (object e, EventArgs x)
            {
                using (UserDialogs.Instance.Loading("Aguarde"))
                {
                    // The short delay gives the loading dialog time to appear before the sync
                    // starts.
                    await Task.Delay(200);
                    try
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            await OblaTra.Client.Mobile.Sync.IncrementalSync(Reg.AuthInfo, Reg.CaminhoXSD, Reg.DiretorioSincronia, Reg.DiretorioCacheImagens, Reg.Sistema);
                           
                            // The check runs after the sync, against the expiration date and test
                            // flag the sync just refreshed. An expired test keeps the user on this
                            // page.
                            if (DateTime.Now > Reg.AuthInfo.ExpirationDate && Reg.AuthInfo.Test)
                            {
                                YsUI.YsToast.Toast("Parece que a contratação ainda não foi efetivada.", 4);
                                return;
                            }

                            YsUI.YsToast.Toast("Bem-vindo " + DraroVio.AccessControl.UserSession.UserName);
                            Application.Current.MainPage = new MasterPage();
                            return;
                        }
                        YsUI.YsToast.Toast("Sem conexão com a internet, verifique sua conexão", 4);
                    }
                    catch (Exception ex)
                    {
                        // Any sync failure is logged and reported with a toast. The using block
                        // still closes the loading dialog.
                        DraroVio.Logs.SystemLog.Write(ex);
                        YsUI.YsToast.Toast("Houve um erro ao sincronizar.");
                    }
                }
            };
            lblSincronizarMsg.GestureRecognizers.Add(TabControlSincronizar);
            lblSincronizar.GestureRecognizers.Add(TabControlSincronizar);
        }

        protected async override void OnAppearing()
        {
            if (FirstOpen)
            {
                // The callback returns true, so the pulse repeats every 15 seconds. No code here
                // stops it.
                Device.StartTimer(TimeSpan.FromMilliseconds(15000), () =>
                {
                    Task.Run(async () =>
                    {
                        await btnContratar.ScaleTo(1.1, 50, Easing.CubicOut);
                        await Task.Delay(100);
                        await btnContratar.ScaleTo(1.0, 30, Easing.Linear);
                    });

                    return true;
                });
              
                if (this.TempoRestante > 0)
                {
                    await this.ring.ProgressTo(1, 1000, Easing.CubicInOut);
                    var got = await Classes.Payment.TestingDays();
                    // The result is the share of the trial already used. For example, 3 days left
                    // out of 7 gives 1 - 3/7 ≈ 0.57, so the ring fills completely and then falls
                    // back to 0.57.
                    var perc = 1 - (Convert.ToDouble(this.TempoRestante) / got);
                    await this.ring.ProgressTo(perc, 500, Easing.CubicInOut);
                }
                else
                {
                    await this.ring.ProgressTo(1, 1000, Easing.CubicInOut);
                }

                await btnContratar.ScaleTo(1.1, 50, Easing.CubicOut);
                await Task.Delay(100);
                await btnContratar.ScaleTo(1.0, 30, Easing.Linear);
            }

            FirstOpen = false;
        }
      
        async void btnContratar_Clicked(object sender, System.EventArgs e)
        {
            // Without internet access the payment page is not opened, and the user gets a toast
            // instead.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)            
                await Classes.Payment.OpenPaymentPage();            
            else
                YsUI.YsToast.Toast("É necessário estar conectado à internet para prosseguir.", 3);
        }
    }
}

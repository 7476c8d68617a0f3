// The app's start on the phone stand-in against the server stand-in: first open and sign-in, the menu,
// sync now, reopen behind the trial and payment checks, log out, the password on resume and push registration.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using DraroVio;
using DraroVio.UI;
using IxlaVo.Modulo;
using RallaDexMovel.Modulo;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace IxlaVo.Tests
{
    public class StartTests : AppTest
    {
        /// <summary>
        /// Runs until an alert is open whose title and message, joined by one space, contain the
        /// given text, so the text may sit in either part.
        /// </summary>
        void RunUntilAlert(string text)
        {
            S.RunUntil(() => S.OpenAlert != null && $"{S.OpenAlert.Title} {S.OpenAlert.Message}".Contains(text));
        }

        /// Taps Acessar once it takes taps again (it ignores them for a second after each tap).
        void TapAcessar()
        {
            // Without this wait the tap could fall in the button's one-second pause and be lost,
            // and the next RunUntilAlert would wait for an alert that never comes.
            S.RunUntil(() => S.Find<Button>("btnAcessar").IsEnabled);
            S.Tap("Acessar");
        }

        /// The menu's Sincronizar: runs until the sync page has come and gone and the home Dashboard is back.
        void SyncNow()
        {
            // Marks how far the log went before the tap so the check below only sees entries
            // written after it; the sync done at sign-in already logged a Sincronia page and would
            // end the wait at once.
            int from = S.Device.Log.Count;
            S.OpenMenu();
            S.Tap("btnSincronizar");
            // Both conditions are needed: the new Sincronia entry shows the sync ran, and
            // Dashboard as the current page shows it ended, while Dashboard alone is already true
            // before the tap.
            S.RunUntil(() => S.Device.Log.Skip(from).Any(l => l.StartsWith("page: IxlaVo.Sincronia")) && S.CurrentPage is Dashboard, TimeSpan.FromSeconds(60));
        }

        /// The signed-in menu's entries, as the side menu lists them.
        string[] MenuEntries() => ((IEnumerable)S.Find<ListView>("lstMenu").ItemsSource).Cast<YsMenuItem>().Select(i => i.Nome).ToArray();

        /// Changes the user's name on Configurações (a row the phone will upload) and saves.
        void RenameUser(string name, bool askPassword = false)
        {
            OpenMenu<Configuracao>("Configurações");
            S.RunUntil(() => !string.IsNullOrEmpty(S.Find<DraroVio.UI.SyncFusion.YsSFTextBox>("txtEmpresa").Text));   // the page has read its data
            S.Type("txtNome", name);
            S.Type("txtTelefone", "(41) 3000-0000");
            // The option is tapped before Salvar so it is saved together with the name and phone.
            if (askPassword) S.Tap("Exigir senha ao abrir o aplicativo");
            S.Tap("Salvar");
            // Saving counts as done once Configuracao is no longer the current page; nothing here
            // waits for an upload.
            S.RunUntil(() => !(S.CurrentPage is Configuracao));
        }

        [Fact]
        public void First_open_checks_the_fields_shows_the_servers_refusal_then_signs_in_syncs_and_shows_menu_and_dashboard()
        {
            // The app is expected to show SplashScreen first and then Acesso, which the log check
            // below confirms.
            S.RunUntilPage<Acesso>();
            Assert.Contains(S.Device.Log, l => l.StartsWith("page: IxlaVo.SplashScreen"));

            // Each field check gives its own alert, empty e-mail first, then empty password. Each
            // alert is answered before the next tap so the following RunUntilAlert can see a new
            // one.
            TapAcessar();
            RunUntilAlert("Preencha seu e-mail.");
            S.AnswerAlert(true);
            S.Type("txtEmail", "vera@demo.example");
            TapAcessar();
            RunUntilAlert("Preencha sua senha.");
            S.AnswerAlert(true);
            // The field checks keep the user on Acesso without a server call.
            Assert.IsType<Acesso>(S.CurrentPage);

            // A filled but wrong password reaches the server, whose refusal leaves Reg.Logado
            // false.
            S.Type("txtSenha", "errada");
            TapAcessar();
            RunUntilAlert("E-mail ou senha inválidos.");
            S.AnswerAlert(true);
            S.RunUntilPage<Acesso>();
            Assert.False(Reg.Logado);

            // Waits out the button's pause after the refused attempt before SignIn runs.
            S.RunUntil(() => S.Find<Button>("btnAcessar").IsEnabled);
            SignIn();
            Assert.Contains(S.Device.Log, l => l.StartsWith("page: IxlaVo.Sincronia"));
            Assert.True(Reg.Logado);
            Assert.IsType<Dashboard>(((NavigationPage)Reg.MasterPage.Detail).RootPage);
            // The first sync's downloads are checked by their files in the image cache and in
            // MyDocuments.
            Assert.True(File.Exists(Path.Combine(Reg.DiretorioCacheImagens, "logo_1.jpg")));
            Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "logo1.txt")));

            S.OpenMenu();
            int hour = DateTime.Now.Hour;
            // The greeting follows the hour: 6 to 11 gives "Bom dia,", 12 to 17 "Boa tarde,", and
            // any other hour, 0 to 5 included, "Boa noite,"; at 14h it is "Boa tarde,".
            Assert.Equal(hour >= 6 && hour < 12 ? "Bom dia," : hour >= 12 && hour < 18 ? "Boa tarde," : "Boa noite,", S.Find<Label>("Welcome").Text);
            Assert.Equal("Vera.", S.Find<Label>("NomeUser").Text);
            // The menu shows as many entries as the server has rows with status 'AT' for system
            // 'IxlaVo'.
            Assert.Equal(Convert.ToInt32(Server.Tenant().Scalar("SELECT COUNT(*) FROM mobile__menu_item WHERE menu_status='AT' AND menu_sistema='IxlaVo'")), MenuEntries().Length);
            Assert.Contains("Pedidos", MenuEntries());
            Assert.Contains("Configurações", MenuEntries());
            Assert.Empty(S.Device.Errors);
        }

        [Fact]
        public void A_menu_entry_opens_its_page_on_the_detail_stack_with_the_rows_argument()
        {
            SignIn();
            var clientes = OpenMenu<Clientes>("Clientes");
            Assert.Same(clientes, Reg.MasterPage.Detail.Navigation.NavigationStack.Last());
            S.Back();
            S.RunUntilPage<Dashboard>();

            var grid = OpenMenu<GridPage>("Equipe");          // the row's url is DraroVio.UI.GridPage(89)
            // The number in the row's url reaches the page as its GridId.
            Assert.Equal(89, grid.GridId);
            Assert.Same(grid, Reg.MasterPage.Detail.Navigation.NavigationStack.Last());
        }

        [Fact]
        public void Sync_now_sends_the_phones_change_brings_the_servers_and_needs_the_network()
        {
            SignIn();
            RenameUser("Vera Lúcia Demo");
            // The server's change is made after the phone's, so one sync must carry data both
            // ways.
            Server.Tenant().Execute("UPDATE conta SET cont_nome_fantasia='Mercado Novo Nome' WHERE cont_id=(SELECT MIN(cont_id) FROM conta)");

            SyncNow();
            Assert.Equal("Vera Lúcia Demo", Server.Tenant().Scalar("SELECT cola_nome FROM colaborador WHERE cola_id=2"));
            Assert.Equal("Mercado Novo Nome", Scalar("SELECT cont_nome_fantasia FROM conta WHERE cont_id=(SELECT MIN(cont_id) FROM conta)"));
            // Zero unsynced rows means the rename was sent and nothing is left waiting.
            Assert.Equal(0, IxlaVo.Classes.Sincronia.CheckUnsyncedData().Result);

            // With no network, Sincronizar gives an alert instead of starting the sync page.
            Connectivity.NetworkAccess = NetworkAccess.None;
            S.OpenMenu();
            S.Tap("btnSincronizar");
            RunUntilAlert("Você precisa estar conectado à internet para realizar a sincronia.");
        }

        [Fact]
        public void Reopen_goes_to_the_menu_in_the_trial_shows_the_suspension_after_it_and_offers_payment_when_paid_time_is_long_over()
        {
            // An unpaid charge (cobr_pago 0) is on the server from the start.
            Server.Tenant().Execute("INSERT INTO public__fin_cobranca (cobr_id, cobr_pago, cobr_datahora_emissao) VALUES (7001, 0, '2026-01-05 10:00:00')");
            SignIn();
            // Reopening during the trial goes straight to Dashboard; the log check below shows
            // Acesso was never shown.
            Start();
            S.RunUntilPage<Dashboard>();
            Assert.DoesNotContain(S.Device.Log, l => l.StartsWith("page: IxlaVo.Acesso"));

            // The server ends the trial; the next sync tells the phone, and the next open is suspended.
            Server.Tenant().Execute("UPDATE public__cliente SET clie_dias_teste_liberado=-1");
            // The trial's end only reaches the phone through a sync, seen below as an
            // ExpirationDate already past.
            SyncNow();
            Assert.True(Reg.AuthInfo.ExpirationDate < DateTime.Now);
            Start();
            S.RunUntilPage<AcessoSuspenso>();
            Assert.Equal("Seu período de testes acabou", S.Find<Label>("TxtDiasRestantes").Text);

            // The customer pays: the billing service reports the account active and Sincronizar lets the user in.
            Server.BillingStatus = "AT";
            // With the billing service answering "AT", Sincronizar on the suspension page leads to
            // Dashboard and Test becomes false.
            S.Tap("lblSincronizar");
            S.RunUntilPage<Dashboard>();
            Assert.False(Reg.AuthInfo.Test);

            // Some 45 days on (the phone's stored payment date moved back), the paid month is more than 14 days
            // gone and the billing service answers unpaid: the app offers the payment page.
            var auth = Reg.AuthInfo;
            // The date is moved back and assigned to Reg.AuthInfo again so the stored value holds
            // it before the next Start.
            auth.ExpirationDate = auth.ExpirationDate.Value.AddDays(-45);
            Reg.AuthInfo = auth;
            Server.BillingStatus = "NP";
            Start();
            RunUntilAlert("Verificamos que sua mensalidade está atrasada.");
            S.AnswerAlert(true);
            // Answering yes opens an address that contains EmitirCobranca.aspx.
            S.RunUntil(() => S.Device.OpenedAddresses.Any(a => a.Contains("EmitirCobranca.aspx")));
        }

        [Fact]
        public void Log_out_offers_a_sync_for_unsent_rows_sends_them_and_returns_to_Acesso_with_the_session_cleared()
        {
            SignIn();
            // The rename leaves exactly one unsent row, which the alert below counts as 1.
            RenameUser("Vera Antes de Sair");
            OpenMenu<Configuracao>("Configurações");
            S.Tap("Sair");
            RunUntilAlert("Deseja deslogar do RallaDex?");
            // The two alerts come in order: first the log-out question, then the sync offer; yes
            // to both sends the row before returning to Acesso.
            S.AnswerAlert(true);
            RunUntilAlert("Você tem 1 dados não sincronizados, deseja fazer uma sincronia antes de sair?");
            S.AnswerAlert(true);
            S.RunUntilPage<Acesso>();
            Assert.Contains("Sincronia realizada com sucesso.", S.Device.Toasts);
            Assert.Equal("Vera Antes de Sair", Server.Tenant().Scalar("SELECT cola_nome FROM colaborador WHERE cola_id=2"));
            Assert.Null(Reg.AuthInfo);
            Assert.False(Reg.Logado);
        }

        [Fact]
        public void Resume_after_two_minutes_asks_the_password_refuses_a_wrong_one_takes_the_right_one_and_cancel_logs_out()
        {
            SignIn();
            RenameUser("Vera Demo", askPassword: true);
            Assert.True(Reg.UsarAutenticacaoLocal);
            Assert.NotEqual("demo1234", IxlaVo.Classes.MovelReg.senhaUsuario);    // the phone keeps no plain password
            var app = (App)S.App;

            // Sleep, the moved sleepTime and resume run in one platform call, so resume sees a
            // sleep of 121 seconds, just over two minutes.
            void SleepTwoMinutes() => S.Platform.Run(() =>
            {
                app.SendSleep();
                app.sleepTime = app.sleepTime.AddSeconds(-121);     // the phone slept for two minutes
                app.SendResume();
            });
            SleepTwoMinutes();
            var popup = S.RunUntilPage<AutenticacaoPopup>();
            S.Type("txtSenha", "errada");
            S.Tap("Validar");
            // After a wrong password the popup stays open and shows SubTitulo at full opacity.
            S.RunFor(TimeSpan.FromMilliseconds(300));
            Assert.Same(popup, S.CurrentPage);
            Assert.Equal(1, popup.FindByName<Label>("SubTitulo").Opacity);   // "Senha incorreta!"
            S.RunUntil(() => popup.FindByName<Button>("btnSalvar").IsEnabled);     // the button waits a second between taps
            S.Type("txtSenha", "demo1234");
            S.Tap("Validar");
            // Success both sets Autenticado and closes the popup.
            S.RunUntil(() => popup.Autenticado && S.CurrentPage != popup);

            SleepTwoMinutes();
            // A second long sleep opens a new popup, not the one used before.
            S.RunUntil(() => S.CurrentPage is AutenticacaoPopup p && p != popup);

            // Cancel on the popup logs the user out and returns to Acesso.
            S.Tap("Cancelar");
            S.RunUntilPage<Acesso>();
            Assert.False(Reg.Logado);
        }

        [Fact]
        public void Reopen_with_the_password_asked_and_a_refused_fingerprint_ends_at_Acesso_logged_out()
        {
            SignIn();
            RenameUser("Vera Demo", askPassword: true);
            Start();
            Plugin.Fingerprint.CrossFingerprint.Available = true;
            Plugin.Fingerprint.CrossFingerprint.Accepts = false;
            S.RunUntilPage<Acesso>();
            // Running two more seconds shows the app stays on Acesso, with the session cleared.
            S.RunFor(TimeSpan.FromSeconds(2));
            Assert.IsType<Acesso>(S.CurrentPage);
            Assert.False(Reg.Logado);
            Assert.Null(Reg.AuthInfo);
        }

        [Fact]
        public void Push_registration_starts_the_service_and_keeps_the_devices_id()
        {
            // NotificationId is cleared first so the value checked below can only come from
            // registration during Start.
            Reg.NotificationId = null;
            Start();
            Assert.Equal("YOUR-ONESIGNAL-APP-ID", Com.OneSignal.OneSignal.AppId);
            Assert.Equal("phone-standin-player", Reg.NotificationId);
        }
    }
}

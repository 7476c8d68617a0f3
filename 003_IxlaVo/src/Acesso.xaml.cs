/*
 * Login page that collects a site schema, an email and a password, checks them, and opens a
 * Sincronia page for the first sync. Both constructors run InitializeComponent and then
 * InicializaPagina, which wires the keyboard Return keys so the form can be submitted without
 * tapping. OnAppearing pre-fills the email, moves focus and animates the signup label.
 * BtnAcessar_Clicked needs internet access and a passing Validar before it navigates.
 */
using Acr.UserDialogs;
using Plugin.Geolocator;
using IxlaVo.Classes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.UI;
using DraroVio.UI.SyncFusion;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace IxlaVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Acesso : YsPage
    {
        List<AuthUser> Lista;
        bool VenhoDeLogin;

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor below, so the email is
        /// only pre-filled when one is passed here.
        /// </summary>
        public Acesso(string email = null)
        {
            InitializeComponent();
            InicializaPagina(email);
        }

        public Acesso()
        {
            InitializeComponent();
            InicializaPagina();
        }


        private void InicializaPagina(string email = null)
        {
            // Opcional, ocultar a barra de navegação do xamarin porque já foi criada uma para o app
            NavigationPage.SetHasNavigationBar(this, false);

            txtEmail.ReturnCommand = new Command(() =>
            {
                txtSenha.Focus();
            });

            txtSenha.ReturnCommand = new Command(() =>
            {
                // Return on the password field runs the access button's handler; both arguments
                // are null, which the handler never reads.
                BtnAcessar_Clicked(null, null);
            });

            txtSchema.Placeholder = "[seusite].portal.example";

            if (!String.IsNullOrEmpty(email))
            {
                txtEmail.Text = email;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            var abc = this.On<iOS>().SafeAreaInsets();
            slAcesso.Padding = abc;

            //se o usuário já logou no app, preenche o campo email

            if (UserSession.UserEmail != null)
            {
                // OnAppearing runs after the constructor, so a stored session email replaces any
                // email passed to the constructor.
                txtEmail.Text = UserSession.UserEmail;
            }

            // Focus is deferred by 300 ms; returning false makes the timer fire only once.
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                if (txtEmail.Text is string text && text.Length > 0)
                    txtSenha.Focus();
                else
                    txtEmail.Focus();

                return false;
            });

            LblCadastro.IsVisible = true;
            await LblCadastro.FadeTo(1, 1000);
            // With a single task, WhenAny simply waits for that scale-up to finish before scaling
            // back down.
            await Task.WhenAny(LblCadastro.ScaleTo(2, 1000));
            await LblCadastro.ScaleTo(1, 1000);
        }

        private async void BtnAcessar_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await Validar())
                {
                    Sincronia sincronia = new Sincronia();
                    // Validar has already turned a null schema into "", so this string is never
                    // null.
                    string str = txtSchema.Text.ToString();
                    if (txtSchema.IsVisible)
                    {
                        // Keeps the text before the first dot: "meusite.portal.example" becomes
                        // "meusite". A schema with no dot, or one starting with a dot (IndexOf
                        // returns 0), is used whole.
                        string schema = str.Substring(0, (str.IndexOf(".")) > 0 ? str.IndexOf(".") : str.Length);
                        sincronia.Schema = schema;
                    }

                    sincronia.Email = txtEmail.Text;
                    sincronia.Senha = txtSenha.Text;

                    sincronia.TipoSincronia = TipoSincronia.PrimeiraSincronia;

                    await Navigation.PushAsync(sincronia);
                }
                else
                {
                    return;
                }
            }
            else
            {
                await DisplayAlert("Você precisa estar conectado à internet para realizar o login.", "OK, vou conectar");
            }

            // Reached after navigating or after the offline alert, but not after a failed
            // validation, which returns earlier.
            VenhoDeLogin = true;
        }

        async Task<bool> Validar()
        {
            txtEmail.Text = (txtEmail.Text is string s) ? s.Trim().ToLower() : "";
            txtSchema.Text = (txtSchema.Text is string s1) ? s1.Trim().ToLower() : "";

            // Checks run in the order schema, email, password. The first missing field shows an
            // alert, takes focus and stops validation.
            if (txtSchema.IsVisible && String.IsNullOrEmpty(txtSchema.Text))
            {
                await DisplayAlert(AppInfo.Name, "Preencha seu site no RallaDex", "OK");
                txtSchema.Focus();
                return false;
            }
            if (String.IsNullOrEmpty(txtEmail.Text))
            {
                await DisplayAlert(AppInfo.Name, "Preencha seu e-mail.", "OK");
                txtEmail.Focus();
                return false;
            }
            if (String.IsNullOrEmpty(txtSenha.Text))
            {
                await DisplayAlert(AppInfo.Name, "Preencha sua senha.", "OK");
                txtSenha.Focus();
                return false;
            }

            return true;
        }

        private async void Validar_OnValidateClicked(object sender, AuthUser e)
        {
            // The auth info is stored before MasterPage is pushed. The loading dialog stays open
            // until PushAsync completes and the using block disposes it.
            Reg.AuthInfo = e.ToAuthInfo();

            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                // Necessário para ele funcionar
                await Task.Delay(10);

                await Navigation.PushAsync(new MasterPage());
            }
        }
    }
}

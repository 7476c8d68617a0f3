/*
 * Shows a popup with the schema and email from the given AuthUser and asks for the password,
 * comparing the trimmed entry with User.Password. On a match it sets Autenticado, raises
 * OnValidateClicked with the same AuthUser and pops the top popup. Otherwise it alerts, tints and
 * clears the field, then refocuses it. The Return key runs the same check as the save button.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using IxlaVo.Classes;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SenhaLoginPopUp : PopupPage
    {
        AuthUser User { get; set; }
        public bool Autenticado { get; set; }
        public event EventHandler<AuthUser> OnValidateClicked;
        public SenhaLoginPopUp(AuthUser User)
        {
            InitializeComponent();
            this.User = User;
            // While the password entry has focus, the schema and email fields fade out and leave
            // the layout. Unfocused sets IsVisible first so the fade-in can be seen.
            txtSenha.entry.Focused += (e, x) => {
                txtSchema.FadeTo(0);
                txtEmail.FadeTo(0);
                txtSchema.IsVisible = false; 
                txtEmail.IsVisible = false;
            };
            txtSenha.entry.Unfocused += (e, x) => {
                txtSchema.IsVisible = true;
                txtEmail.IsVisible = true;
                txtSchema.FadeTo(1);
                txtEmail.FadeTo(1);
            };

            this.txtSchema.Text = User.Schema;
            this.txtEmail.Text = User.UserEmail;
            // Passing nulls works because the handler never reads sender or e.
            txtSenha.ReturnCommand = new Xamarin.Forms.Command(() => { btnSalvar_Clicked(null, null); });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void btnSalvar_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtSenha.Text))
            {
                await DisplayAlert(AppInfo.Name, "Senha inválida!", "OK");
                return;
            }
            // Only the trimmed text is compared, so " abc " matches a stored "abc".
            string s = txtSenha.Text.Trim();
            if (User.Password.Equals(s))
            {
                this.Autenticado = true;
                // Subscribers are told before the popup closes.
                OnValidateClicked?.Invoke(this, User);
                await PopupNavigation.Instance.PopAsync();
            }
            else
            {
                await DisplayAlert(AppInfo.Name, "Senha incorreta!", "OK");
                txtSenha.BackgroundColor = Xamarin.Forms.Color.FromHex("#f6d5d5");
                txtSenha.Text = string.Empty;
                txtSenha.entry.Focus();
            }
        }

        private async void btnCancelar_Clicked(object sender, EventArgs e)
        {
            // Cancelling raises no event and leaves Autenticado false.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}

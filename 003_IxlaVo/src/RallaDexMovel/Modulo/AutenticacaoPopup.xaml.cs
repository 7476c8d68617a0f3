/*
 * A modal popup asks for a password again and checks it against the stored hash the caller passes
 * in. The constructor fills the email field and wires the password field's focus and return key.
 * The save handler compares the hashed input with that stored value; on success it sets
 * Autenticado, raises OnValidateClicked and closes. Cancelling sets Cancelou and raises
 * OnCancelClicked, which OnDisappearing also raises when the popup closes with neither flag set.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RallaDexMovel.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutenticacaoPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public event EventHandler<bool> OnValidateClicked;
        public event EventHandler<bool> OnCancelClicked;

        string senha;
        public bool Autenticado { get; set; }
        public bool Cancelou { get; set; }

        /// <summary>
        /// senha must already be hashed, since btnSalvar_Clicked compares it with the hash of the
        /// typed text; a null senha would throw there.
        /// </summary>
        public AutenticacaoPopup(string email, string senha)
        {
            InitializeComponent();
            // Tapping outside does not close the popup; OnBackButtonPressed blocks the back button
            // the same way.
            CloseWhenBackgroundIsClicked = false;


            this.senha = senha;
            txtEmail.Text = email;

            // The title and email fade and hide while the password is being typed, and Unfocused
            // below shows them again.
            txtSenha.entry.Focused += (e, x) => {
                Titulo.FadeTo(0, 250);
                Titulo.IsVisible = false;

                txtEmail.FadeTo(0, 250);
                txtEmail.IsVisible = false;
            };

            txtSenha.entry.Unfocused += (e, x) => {
                Titulo.IsVisible = true;
                Titulo.FadeTo(1, 250);

                txtEmail.IsVisible = true;
                txtEmail.FadeTo(1, 250);
            };

            // Return in the password field runs the same check as the save button; the handler
            // ignores its arguments.
            txtSenha.ReturnCommand = new Command(() => { btnSalvar_Clicked(null, null); });
        }

        private async void btnSalvar_Clicked(object sender, EventArgs e)
        {
            // Empty input gets the same error display as a wrong password.
            if (string.IsNullOrEmpty(txtSenha.Text))
            {
                await SubTitulo.FadeTo(1, 250);
                txtSenha.ContainerBackgroundColor = Color.FromHex("#f6d5d5");

                txtSenha.Text = string.Empty;
                txtSenha.entry.Focus();
            }
            else
            {
                // Surrounding spaces typed by the user are ignored; the stored password is kept as
                // its SHA-512 hash, so the typed one is hashed before the case-sensitive compare.
                var senhaBd = txtSenha.Text.Trim();
                if (this.senha.Equals(OblaTra.Client.Mobile.Utilities.ToSHA512Hash(senhaBd)))
                {
                    Autenticado = true;
                    OnValidateClicked?.Invoke(this, true);
                    await PopupNavigation.Instance.PopAsync(true);
                }
                else
                {
                    await SubTitulo.FadeTo(1, 250);
                    txtSenha.ContainerBackgroundColor = Color.FromHex("#f6d5d5");

                    txtSenha.Text = string.Empty;
                    txtSenha.entry.Focus();
                }
            }
        }

        private async void btnCancelar_Clicked(object sender, EventArgs e)
        {
            Cancelou = true;
            OnCancelClicked?.Invoke(this, true);
            await PopupNavigation.Instance.PopAsync(true);
        }

        protected override void OnDisappearing()
        {
            // After Cancelar, Cancelou stops a second cancel event here.
            if (!Autenticado && !Cancelou)
            {
                OnCancelClicked?.Invoke(this, true);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the popup stays open.
            return true;
        }
    }
}

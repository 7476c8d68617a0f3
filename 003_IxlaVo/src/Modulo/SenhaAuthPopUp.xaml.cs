/*
 * Popup page that shows the user's schema and email and asks for a password. An empty password
 * gets an alert; otherwise the trimmed password goes to OnValidateClicked subscribers, who decide
 * what happens next.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OblaTra.Common;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SenhaAuthPopUp : PopupPage
    {
        public bool Autenticado { get; set; }

        /// <summary>
        /// Carries the trimmed password. The page does not check it, so subscribers must.
        /// </summary>
        public event EventHandler<string> OnValidateClicked;

        public SenhaAuthPopUp(AuthInfo User)
        {
            InitializeComponent();

            // While the password entry has focus, the schema and email fields are hidden; unfocus
            // shows them again.
            txtSenha.entry.Focused += (e, x) =>
            {
                txtSchema.FadeTo(0, 250);
                txtEmail.FadeTo(0, 250);

                txtSchema.IsVisible = false;
                txtEmail.IsVisible = false;
            };

            txtSenha.entry.Unfocused += (e, x) =>
            {
                txtSchema.IsVisible = true;
                txtEmail.IsVisible = true;

                txtSchema.FadeTo(1, 250);
                txtEmail.FadeTo(1, 250);
            };

            txtSchema.Text = User.Schema;
            txtEmail.Text = User.UserEmail;

            // Pressing return runs the same path as the save button, passing null sender and args.
            txtSenha.ReturnCommand = new Command(() => btnSalvar_Clicked(null, null));
        }

        async private void btnSalvar_Clicked(object sender, EventArgs e)
        {
            // Whitespace-only text passes this check and reaches subscribers as an empty string
            // after Trim.
            if (string.IsNullOrEmpty(txtSenha.Text))
            {
                await DisplayAlert(AppInfo.Name, "Senha inválida!", "OK");
                return;
            }
            else
            {
                var Senha = txtSenha.Text.Trim();

                OnValidateClicked?.Invoke(this, Senha);
            }
        }
    }
}

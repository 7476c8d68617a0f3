/*
 * Shows a popup form filled in advance with the recipients and subject. On send, it passes the
 * fields and the attachment path to SendEmail, closes itself and confirms. The constructor builds
 * the whole layout in code. pagina, the page given by the caller, shows the alerts, including the
 * one shown after the popup has closed.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using IxlaVo.Classes;

namespace IxlaVo.Visualizacao
{
    /// <summary>
    /// Asks for the recipients (comma separated), subject and message of an order's e-mail and sends
    /// it with the order's PDF attached.
    /// </summary>
    public class EmailPopup : PopupPage
    {
        private readonly Page pagina;
        private readonly string anexo;
        private readonly Entry txtDestinatarios;
        private readonly Entry txtAssunto;
        private readonly Editor txtMensagem;

        public EmailPopup(Page pagina, string assunto, string destinatarios, string anexo)
        {
            this.pagina = pagina;
            this.anexo = anexo;
            // Keyboard.Email only changes the on-screen keyboard. The text itself is not checked
            // as addresses.
            txtDestinatarios = new Entry { Placeholder = "Destinatários", Text = destinatarios, Keyboard = Keyboard.Email };
            txtAssunto = new Entry { Placeholder = "Assunto", Text = assunto };
            txtMensagem = new Editor { Placeholder = "Mensagem", HeightRequest = 120 };
            var btnEnviar = new Button { Text = "Enviar" };
            btnEnviar.Clicked += BtnEnviar_Clicked;
            var btnCancelar = new Button { Text = "Cancelar" };
            btnCancelar.Clicked += async (s, e) => await Navigation.PopPopupAsync();

            Content = new Frame
            {
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label { Text = "Enviar por e-mail", FontAttributes = FontAttributes.Bold },
                        txtDestinatarios, txtAssunto, txtMensagem,
                        new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { btnCancelar, btnEnviar } }
                    }
                }
            };
        }

        private async void BtnEnviar_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtDestinatarios.Text))
            {
                await pagina.DisplayAlert("E-mail", "Informe ao menos um destinatário.", "OK");
                return;
            }
            // Semicolons are accepted as separators by turning them into commas. Example: ' a;b; '
            // becomes ' a,b, ' and then, after Trim, 'a,b'.
            string destinatarios = txtDestinatarios.Text.Replace(";", ",").Trim(' ', ',');
            // The send runs on a worker thread, so the form stays responsive. If the send throws,
            // the lines below do not run: the popup stays open and no confirmation appears.
            await Task.Run(() => new SendEmail().SendingEmail(txtAssunto.Text, txtMensagem.Text ?? string.Empty, destinatarios, anexo));
            // Closing before the alert means the confirmation appears over pagina rather than over
            // the popup.
            await Navigation.PopPopupAsync();
            await pagina.DisplayAlert("E-mail", "E-mail enviado.", "OK");
        }
    }
}

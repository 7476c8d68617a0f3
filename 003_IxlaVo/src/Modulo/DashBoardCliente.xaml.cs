/*
 * Shows a customer dashboard with an edit button, a WhatsApp button, a floating map-pin button and
 * a credit-limit gauge in the header. The constructor styles the map-pin button, builds the hidden
 * credit widgets and starts ValidaPermissoes. OnAppearing runs ValidaPermissoes again and then
 * fills the gauge. ValidaPermissoes sets the podeEditar and WhatsApp fields, which the two button
 * handlers read later. ValidaPermissoes is async void and is not awaited, so until it finishes,
 * podeEditar is still true and WhatsApp is still null.
 */
using IxlaVo.Classes;
using IxlaVo.Util;
using System;
using System.Linq;
using System.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;
using DraroVio.Dados.SQLite;
using DraroVio.Dados;
using System.Net;
using DraroVio.UI.GridViewColumns;
using DraroVio.AccessControl;
using Syncfusion.Licensing;
using Syncfusion.XlsIO;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using IxlaVo.Modulo.Visualizacoes;
using IxlaVo.YSPages;
using DraroVio;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashBoardCliente : DashBoardPainel
    {

        public int DashId { get; set; } = 0;
        public string titulo { get; set; }
        public int gradId { get; set; }
        public int ModuleId { get; set; }
        public string Tipo { get; set; }

        /// <summary>
        /// Customer id passed to the constructor. It keys the account query, the phone lookup, the
        /// check-in page and the edit forms.
        /// </summary>
        public int Registro_ID { get; set; }

        /// <summary>
        /// Floating round map-pin button. The constructor adds it to the page through AddBotao and
        /// wires it to Check.
        /// </summary>
        public RalviLor button { get; set; } = new RalviLor();
        StackLayout StackLimiteCredito;
        Label LimiteDeCredito, LimiteCreditoAberto;
        ProgressBar progressBar;
        string WhatsApp;
        Classes.Cliente cliente;

        /// <summary>
        /// Starts true. ValidaPermissoes can only set it to false, and BtnPrimary_Clicked reads it
        /// to allow or block editing.
        /// </summary>
        bool podeEditar = true;
        public DashBoardCliente(string painel, int formId, DataTable Dados, int RegistroId, string tipo) : base(painel, formId, Dados, RegistroId)
        {
            Tipo = tipo;
            InitializeComponent();
            Registro_ID = RegistroId;

            button.HeightRequest = 60;
            button.Margin = 0;
            button.Icone = "MapPin";
            button.IconeTamanho = 25;
            button.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CorPrimaria"];
            button.CornerRadius = 30;
            button.WidthRequest = 60;
            button.Clicked += Check;

            // The button is added before ObtemBotao(2) is changed. Button 2 gets the WhatsApp
            // icon, and BtnSecondary_Clicked opens WhatsApp.
            AddBotao(button);
            ObtemBotao(2).ImageSource = "WhatsappIcon.png";

            // Must run before OnAppearing, because OnAppearing writes to the labels and progress
            // bar created here.
            MontaLayoutLimite();
            ValidaPermissoes();
        }

        /// <summary>
        /// Decides whether the user may edit this customer and loads the WhatsApp number. Both
        /// results also change the opacity of buttons 1 and 2.
        /// </summary>
        private async void ValidaPermissoes()
        {
            int ysColaId = 0;

            using (var dados = new Data())
            {
                dados.Sql = "select ys_cola_id from conta where cont_id=@cont_id";
                dados.AddParameter("@cont_id", Registro_ID);

                ysColaId = await dados.GetInteger();

            }

            // The tuple's podeEditar is a local that hides the field, so later lines write the
            // field through this.podeEditar.
            var (podeEditar, restrito) = await User.CheckPermissionRestrict(26, 4);

            if (!podeEditar)
            {
                this.podeEditar = false;
            }

            // A restricted permission allows editing only when the logged-in user is the
            // collaborator stored in the account's ys_cola_id.
            if (podeEditar && restrito)
            {
                if (UserSession.UserID != ysColaId)
                {
                    this.podeEditar = false;
                }
            }
            cliente = new Classes.Cliente();
            // When the number is empty, button 2 is drawn at 0.6 opacity, and BtnSecondary_Clicked
            // shows a message instead of opening a chat.
            WhatsApp = await cliente.CarregarTelefone(Registro_ID);
            if (!this.podeEditar)
            {
                ObtemBotao(1).Opacity = 0.6;
            }
            if (string.IsNullOrEmpty(WhatsApp))
            {
                ObtemBotao(2).Opacity = 0.6;
            }
            else
            {
                ObtemBotao(2).Opacity = 1;
            }
        }

        /// <summary>
        /// Builds the credit-limit header: a title/value row, a progress bar and a "used" label.
        /// All three start hidden until OnAppearing finds a positive limit.
        /// </summary>
        private void MontaLayoutLimite()
        {
            StackLimiteCredito = new StackLayout { HorizontalOptions = 
                LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 10, 0, 5), IsVisible = false };


            var labelLimiteTitulo = new Label { Text = "Limite de Crédito", FontSize = 13, HorizontalOptions = LayoutOptions.Start };
            LimiteDeCredito = new Label { FontSize = 13, HorizontalOptions = LayoutOptions.End };

            StackLimiteCredito.Children.Add(labelLimiteTitulo);
            StackLimiteCredito.Children.Add(LimiteDeCredito);

            LayHeader.Children.Add(StackLimiteCredito);
            progressBar = new ProgressBar { ProgressColor = Color.FromHex("#28A745"), IsVisible = false };
            LayHeader.Children.Add(progressBar);

            LimiteCreditoAberto = new Label { FontSize = 13, HorizontalOptions = LayoutOptions.Center, IsVisible = false };
            LayHeader.Children.Add(LimiteCreditoAberto);

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ValidaPermissoes();

            var Limite = await FinanceiroUtil.VerificarLimiteDoClienteAsync(RegistroId);
            // A limit of zero or less hides the gauge, and this check also keeps the division
            // below from dividing by zero.
            if (Limite > 0)
            {
                
                StackLimiteCredito.IsVisible = true;
                LimiteCreditoAberto.IsVisible = true;
               
                progressBar.IsVisible = true;
                LimiteDeCredito.Text = Limite.ToString("C2");
                var valorEmAberto = await FinanceiroUtil.ObterValorEmAbertoDoClienteAsync(RegistroId, 0);
                // Example: a limit of 1000 with 750 open gives 75; an open amount of 1200 gives
                // 120, which is capped at 100 on the next line.
                double porcentagem = Convert.ToDouble(valorEmAberto * 100 / Limite);
                porcentagem = porcentagem > 100 ? 100 : porcentagem;

                LimiteCreditoAberto.Text = "Utilizado: " + valorEmAberto.ToString("C2")+" ("+ porcentagem.ToString("F")+"%)";
                if (porcentagem < 70)
                {                    
                    progressBar.ProgressColor = Color.FromHex("#28A745");
                }

                // At 75% the bar turns yellow. At 95% both checks pass, and the later red check
                // wins.
                if (porcentagem >= 70)
                {                    
                    progressBar.ProgressColor = Color.FromHex("#FFC107");
                }
                if (porcentagem >= 90)
                {
                    progressBar.ProgressColor = Color.FromHex("#DC3545");
                }
                // ProgressTo takes a value from 0 to 1, so the percentage is divided by 100 and
                // animated over 1000 ms.
                await progressBar.ProgressTo(porcentagem/100, 1000, Easing.Linear);
            }
            else
            {                
                StackLimiteCredito.IsVisible = false;                
                LimiteCreditoAberto.IsVisible = false;                
                progressBar.IsVisible = false;
            }            
        }

        private async void Check(object sender, EventArgs e)
        {
            // The check-in page is opened only when Xamarin.Essentials reports internet access;
            // without it, the user gets a three-second toast.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await Navigation.PushAsync(new ClienteCheck(Registro_ID));
            }
            else
            {
                UserDialogs.Instance.Toast("Você precisa estar conectado a internet.", TimeSpan.FromSeconds(3));
            }

        }

        public override async void BtnPrimary_Clicked(object sender, EventArgs e)
        {
            if (!podeEditar)
            {
                await DisplayAlert("Você não possui permissão para editar.", "OK");
                return;
            }
            if (Tipo == "PJ")
                await Navigation.PushAsync(new ClientePjForm() { RegistroId = Registro_ID, Operacao = DraroVio.UI.Form.FormOperacao.Editar });
            else
                await Navigation.PushAsync(new ClientePfForm() { RegistroId = Registro_ID, Operacao = DraroVio.UI.Form.FormOperacao.Editar });
        }

        /// <summary>
        /// Normalizes the stored number to international form and opens a WhatsApp chat with a
        /// greeting.
        /// </summary>
        public override async void BtnSecondary_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(WhatsApp))
            {
                // The field itself is changed, so a second tap works on an already normalized
                // number. Because the +55 is already there, it is not added again.
                WhatsApp=WhatsApp.Replace("(", "");
                WhatsApp=WhatsApp.Replace(")", "");
                WhatsApp=WhatsApp.Replace("-", "");
                WhatsApp=WhatsApp.Replace(" ", "");
                // Example: "(11) 9999-0000" becomes "1199990000" and then "+551199990000".
                if (!WhatsApp.Contains("+55"))
                {
                    WhatsApp = "+55" + WhatsApp;
                }
                // On iOS the chat opens through a wa.me URL with Launcher. Other platforms use
                // OpenWhatsApp.Chat.Open. Either way, an exception is shown as an app-not-found
                // alert.
                if (Device.RuntimePlatform == "iOS")
                {
                    try
                    {
                        await Launcher.OpenAsync($"https://wa.me/{WhatsApp}?text=Olá! Tudo bem?");
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(AppInfo.Name, "Não foi encontrado o aplicativo de WhatsApp", "Ok");
                    }
                }
                else
                {
                    try
                    {
                        Xamarin.Forms.OpenWhatsApp.Chat.Open(WhatsApp, "Olá! Tudo bem?");
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(AppInfo.Name, "Não foi encontrado o aplicativo de WhatsApp", "Ok");
                    }
                }
            }
            else
            {
                await DisplayAlert(AppInfo.Name, "Nesse cliente ainda não foi cadastrado o número do WhatsApp", "Ok");
            }
        }
    }
}

/*
 * Shows a popup that reads a product's current stock from an HTTP API and lets the user send a new
 * stock entry for it. The constructor stores the product id and price and prefills the form.
 * OnAppearing then GETs the current quantity into a label. The send button builds a JSON body from
 * the fields and PUTs it, toasts the outcome and closes the popup. Both requests use UrlApi,
 * Reg.Token and ProdId, and both stop early with a toast when there is no internet.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.Logs;
using DraroVio.UI;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;
using OblaTra.Common;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstoquePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>The stock API's address (a setting; the literal is the default).</summary>
        public static string UrlApi { get; set; } = "https://api.vitrine.example";

        public YsSFAutoComplete cbb; 

        int ProdId;
        decimal prodPreco;

        /// <summary>
        /// Built in code rather than in the XAML, so the constructor has to place it in the layout.
        /// </summary>
        CampoData campoData = new CampoData("Dt. Compra", false);

        public EstoquePopup(int prodId = 0, decimal preco = 0)
        {
            InitializeComponent();
            // Must come after InitializeComponent, which is what creates layMain.
            layMain.Children.Add(campoData);

            ProdId = prodId;
            campoData.Valor = DateTime.Now;
            prodPreco = preco;
            // With the default arguments the price field starts at 0.
            Preco.Valor = prodPreco;
        }

        protected override async void OnAppearing()
        {                     
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                YsToast.Toast("Não é possível atualizar o estoque sem internet, verifique sua conexão!", 4, ToastPosition.Top);
                return;
            }

            try
            {
                using (YsHttpClient client = new YsHttpClient(UrlApi, Reg.Token))
                {
                    // RunSync blocks until the GET finishes. For ProdId 42 the path is
                    // "api/Estoque/42". When the response has no "estoque" key the label shows
                    // "0".
                    JObject res = AsyncHelper.RunSync(() => client.GetAsync("api/Estoque/" + ProdId));
                    quantidadeAtual.Text = res["estoque"] == null ? "0" : res["estoque"].ToString();
                }
            }
            catch (WebException ex)
            {
                SystemLog.Write(ex);
                // Clears the label so no old quantity stays visible after a failed fetch.
                quantidadeAtual.Text = "";
                // Reported to the user here, since an async void override has no caller to catch it.
                YsToast.Toast("Ocorreu um erro ao buscar o estoque atual.", 5, ToastPosition.Top);
            }

            base.OnAppearing();
        }


        private async void RalviLor_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                YsToast.Toast("Não é possível atualizar o estoque sem internet, verifique sua conexão!", 4, ToastPosition.Top);
                return;
            }

            // Only an empty field is caught here. Text that is not a number is caught by the
            // FormatException handler below.
            if (string.IsNullOrEmpty(quantidade.Text))
            {
                UserDialogs.Instance.Toast("Digite uma quantidade válida.", TimeSpan.FromSeconds(8));
                return;
            }

            object dadosEnvio;
            try
            {
                // The anonymous property names become the JSON keys. A FormatException from either
                // the quantity or the price shows the quantity message. A null obs is sent as "".
                dadosEnvio = new
                {
                    prod_id = ProdId,
                    quantidade = Convert.ToDecimal(quantidade.Text), 
                    data_compra = Convert.ToDateTime(campoData.Valor),
                    preco = Convert.ToDecimal(Preco.Text),
                    obs = obs.Text ?? ""
                };
            }
            catch (FormatException)
            {
                UserDialogs.Instance.Toast("Digite uma quantidade válida.", TimeSpan.FromSeconds(8));
                return;
            }

            try
            {
                using (YsHttpClient client = new YsHttpClient(UrlApi, Reg.Token))
                {
                    string json = JsonConvert.SerializeObject(dadosEnvio);
                    StringContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                    var response = AsyncHelper.RunSync(() => client.PutAsync("api/estoque", content));

                    // Only 200 counts as success, so any other status, even another 2xx, shows the
                    // error toast.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        YsToast.Toast("Ocorreu um erro ao atualizar o estoque.", 5, ToastPosition.Top);
                    }
                    else
                    {
                        YsToast.Toast("Estoque atualizado com sucesso!", 5, ToastPosition.Top);
                    }
                }
            }
            catch (WebException ex)
            {
                SystemLog.Write(ex);
                YsToast.Toast("Ocorreu um erro ao enviar o novo estoque.", 5, ToastPosition.Top);
            }

            // The delay keeps the toast visible before the popup closes. It runs after a success,
            // a non-OK status or a caught WebException.
            await Task.Delay(1000);
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Closes the popup without sending anything.
        /// </summary>
        private async void RalviLor_Clicked_1(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}

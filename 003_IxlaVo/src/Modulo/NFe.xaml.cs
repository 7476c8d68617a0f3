/*
 * Opens the sales portal's NFe page in a browser: builds a login URL from the encrypted session
 * schema and token, closes this page, then launches the URL.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NFe : ContentPage
    {
        public NFe()
        {
            InitializeComponent();          

        }

        protected override async void OnAppearing()
        {

            // Each value is encrypted, then URL-encoded so it survives as a query parameter;
            // ReturnUrl is already percent-encoded.
            string UrlLogin = "https://app.sales-portal.example/Login.aspx?S=" + System.Web.HttpUtility.UrlEncode(VALNOTRA.Security.RijndaelSimple.EncryptString(DraroVio.AccessControl.UserSession.Schema)) +
               "&T=" + System.Web.HttpUtility.UrlEncode(VALNOTRA.Security.RijndaelSimple.EncryptString(DraroVio.Reg.Token)) +

               "&ReturnUrl=%2fModulo%2fYourSales%2fNFe.aspx";

            // The page is popped before the browser opens, so coming back to the app shows the
            // previous page.
            await Navigation.PopAsync();
            await OpenBrowser(new Uri(UrlLogin));              

        }

        public async Task OpenBrowser(Uri uri)
        {
                await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
    }
}

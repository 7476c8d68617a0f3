/*
 * When the page appears, it builds a login URL that carries the session schema and the token, each
 * encrypted and then URL-encoded, plus a return path to the catalog page. It then removes itself
 * from the navigation stack and opens that URL in the system-preferred browser.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Catalogo : ContentPage
    {
        public Catalogo()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            var UrlLogin = "https://app4.portal.example/Login.aspx?S=" +
                System.Web.HttpUtility.UrlEncode(
                VALNOTRA.Security.RijndaelSimple.EncryptString(UserSession.Schema)) +
                "&T=" + System.Web.HttpUtility.UrlEncode(
                VALNOTRA.Security.RijndaelSimple.EncryptString(DraroVio.Reg.Token)) +
                "&ReturnUrl=%2fModulo%2fNordeLio%2fCatalogoV2.aspx";

            // The page is popped before the browser opens, so it is already off the stack when the
            // user comes back to the app.
            await Navigation.PopAsync();
            await OpenBrowser(new Uri(UrlLogin));
        }

        public async Task OpenBrowser(Uri uri)
        {
            await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
    }
}

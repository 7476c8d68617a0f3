/*
 * Builds a login link from the encrypted session schema and token plus a return path, removes this
 * page from the navigation stack, then opens the link in the system browser.
 */
using System;
using System.Web;
using Xamarin.Essentials;
using DraroVio;
using DraroVio.AccessControl;
using VALNOTRA.Security;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Financeiro : ContentPage
    {
        public Financeiro()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            // Each value is encrypted, then URL-encoded, so it passes intact as a query parameter.
            String UrlLogin = "https://app.vendor.example/Login.aspx?S=" + HttpUtility.UrlEncode(VALNOTRA.Security.RijndaelSimple.EncryptString(UserSession.Schema)) +
                                                             "&T=" + HttpUtility.UrlEncode(VALNOTRA.Security.RijndaelSimple.EncryptString(Reg.Token)) +
                                                             "&ReturnUrl=" + HttpUtility.UrlEncode("/Modulo/NordeLio/Financeiro/Default.aspx");

            // The page is popped before the browser opens, so the app shows the previous page
            // afterwards.
            await Navigation.PopAsync();
            await OpenBrowser(new Uri(UrlLogin));
        }

        public async System.Threading.Tasks.Task OpenBrowser(Uri uri)
        {
            await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
    }
}

/*
 * Content page with an empty back-button title and a two-argument DisplayAlert that always uses
 * the app name from Xamarin.Essentials AppInfo as the alert title.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace DraroVio.UI
{
    public class YsPage : ContentPage
    {
        #region Metodos...

        public YsPage():base()
        {
            NavigationPage.SetBackButtonTitle(this, String.Empty);
        }

        public async Task DisplayAlert(String message, String cancel)
        {
            await DisplayAlert(AppInfo.Name, message, cancel);
        }

        #endregion
    }
}

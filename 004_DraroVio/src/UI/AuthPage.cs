/*
 * Base page that checks, each time it appears, whether the user may perform ActionId in ModuleId.
 * If the check fails, it shows an alert and replaces the master page's detail with the default
 * page.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI
{
    public class AuthPage : YsPage
    {
        public int ModuleId { get; set; }

        /// <summary>
        /// Defaults to 1, so setting ModuleId alone turns the check on.
        /// </summary>
        public int ActionId { get; set; } = 1;

        protected override async void OnAppearing()
        {
            // Zero or negative ids skip the check entirely.
            if (ModuleId > 0 && ActionId > 0)
            {
                if (!await AccessControl.User.CheckPermission(ModuleId, ActionId))
                {
                    await SemPermissao();
                }
            }
            base.OnAppearing();
        }

        protected virtual async Task SemPermissao()
        {
            await DisplayAlert(AppInfo.Name, "Você não tem permissão para acessar este recurso.", "Entendi");
            var initPage = (ContentPage)Activator.CreateInstance(Reg.AppAssembly.GetType(Reg.PaginaDefault));
            Reg.MasterPage.Detail = new NavigationPage(initPage);
        }
    }
}

/*
 * Builds the app's master-detail shell. The constructor stores this page and a new Acesso page in
 * Reg so other code can reach them, and turns off the swipe gesture on iOS. The sync menu handler
 * closes the menu and pushes a partial sync page onto the detail stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;
using Acr.UserDialogs;
using DraroVio;

namespace IxlaVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : MasterDetailPage
    {
        public MasterPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            Reg.MasterPage = this;
            Reg.AcessoPage = new Acesso();

            if (Xamarin.Forms.Device.RuntimePlatform == "iOS") IsGestureEnabled = false;
        }

        private async void Menu_BotaoSincronizarClique(object sender, EventArgs e)
        {
            IsPresented = false;
            // The short pause lets the menu close before the new page is pushed.
            await Task.Delay(200);
            await Detail.Navigation.PushAsync(new Sincronia { TipoSincronia = TipoSincronia.SincroniaParcial });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}

/*
 * Footer with two buttons that each check the permission to add clients. If it is granted, the
 * person form or the company form is opened with its GridPage set to Pagina; otherwise an alert is
 * shown.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.UI;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClienteRodape : ContentView
    {
        /// <summary>
        /// List page given to each opened form as its GridPage; the owner must set it, or the form
        /// receives null.
        /// </summary>
        public Clientes Pagina { get; set; }

        public ClienteRodape()
        {
            InitializeComponent();
        }
        
        private async void btnPF_Clicked(object sender, EventArgs e)
        {
            if (await User.CheckPermission((int)ClienteVendasPermissionMenus.FormCliente,
                   (int)ClienteVendasPermissionInputs.IncluirCliente) == true)
            {
                var paginaform = new ClientePfForm();
                paginaform.GridPage = Pagina;
                await this.Navigation.PushAsync(paginaform, true);
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppInfo.Name, "Você não possui permissão para incluir cliente :(", "OK");
            }
        }

        /// <summary>
        /// Mirrors btnPF_Clicked and differs only in opening ClientePjForm.
        /// </summary>
        private async void btnPJ_Clicked(object sender, EventArgs e)
        {
            if (await User.CheckPermission((int)ClienteVendasPermissionMenus.FormCliente,
                   (int)ClienteVendasPermissionInputs.IncluirCliente) == true)
            {
                var paginaform = new ClientePjForm();
                paginaform.GridPage = Pagina;
                await this.Navigation.PushAsync(paginaform, true);
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppInfo.Name, "Você não possui permissão para incluir cliente :(", "OK");
            }
        }
    }
}

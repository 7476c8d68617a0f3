/*
 * Popup page that lets the user switch one product's status between active and inactive. The
 * constructor builds a selection box with the two options and adds it to the layout. When the page
 * appears, it loads the current status into the shared prod object and preselects the matching
 * option. The confirm handler turns the choice into a status code, saves it through the same prod
 * object and closes the popup on success. Whenever the popup disappears, the owning dashboard is
 * reloaded.
 */
namespace IxlaVo.Modulo.DashBoradProduto
{
    using Acr.UserDialogs;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin.Forms.Xaml;
    using DraroVio.UI.SyncFusion;
    
    /// <summary>
    /// Tela para alterar o status de um produto
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProdutoStatus : PopupPage
    {
        public int Produto_id { get; set; }
        public DashBoardProduto Page { get; set; }
        public YsSFAutoComplete cbb;
        public List<string> ListOp { set; get; } = new List<string>();
        /// <summary>
        /// Shared by OnAppearing, which reads the current status, and the confirm handler, which
        /// writes the new one.
        /// </summary>
        public Classes.Produto prod = new Classes.Produto();

        /// <summary>
        /// Inicializa a página passando o produto cujo status será alterado
        /// </summary>
        /// <param name="produto_id"></param>
        /// <param name="dashboardProduto"></param>
        public ProdutoStatus(int produto_id, DashBoardProduto dashboardProduto)
        {
            Page = dashboardProduto;
            Produto_id = produto_id;
            ListOp.Add("Ativo");
            ListOp.Add("Inativo");
            cbb = new YsSFAutoComplete(YsSFAutoComplete.Tipo.Selecao)
            {
                Rotulo = "Status",
                DataSource = ListOp,                
            };
            InitializeComponent();            
            // Must come after InitializeComponent, because layMain only exists once the XAML has
            // loaded.
            layMain.Children.Add(cbb);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await prod.BuscarStatus(Produto_id);
            // Any value other than "AT", null included, preselects "Inativo".
            if (prod.prod_status == "AT")
            {
                cbb.SelectedItem = "Ativo";
            }
            else
            {
                cbb.SelectedItem = "Inativo";
            }
            
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs on every close, whether after a save or a cancel, so the dashboard is refreshed
            // either way.
            await Page.Recarrega();
        }

        private async void RalviLor_Clicked(object sender, System.EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                await Task.Delay(30);
                string Status;
                // No selection means no update and a warning. "Ativo" maps to "AT", and any other
                // selected item maps to "IN".
                if (cbb.SelectedItem == null)
                {
                    Status = null;
                }
                else if (cbb.SelectedItem.Equals("Ativo")) 
                { 
                    Status = "AT";
                }
                else
                {
                    Status = "IN";
                }
                if (Status!=null)
                {
                    // If this returns false, the popup stays open so the user can try again. The
                    // loading dialog is disposed when the using block ends.
                    if (await prod.AtualizarProduto(Produto_id, Status)) 
                    { 
                        UserDialogs.Instance.Toast("Status alterado com sucesso!", System.TimeSpan.FromSeconds(5));
                        await
                        PopupNavigation.Instance.PopAsync(true);                        
                    }
                    else
                    {
                        await DisplayAlert(Xamarin.Essentials.AppInfo.Name, "Houve um erro ao alterar o status do pedido.", "OK");
                    }                    
                }
                else
                {
                    await DisplayAlert(Xamarin.Essentials.AppInfo.Name, "Selecione um status!", "OK");
                }
            }
        }

        /// <summary>
        /// Closes without saving, but OnDisappearing still reloads the dashboard.
        /// </summary>
        private async void RalviLor_Clicked_1(object sender, System.EventArgs e)
        {
            await
            PopupNavigation.Instance.PopAsync(true);            
        }
    }
}

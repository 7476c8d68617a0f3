/*
 * Shows a sale summary page that binds the summary's item list to a flow list and fills the total,
 * paid, remaining and discount labels plus an item count. The labels are refreshed when the items
 * collection changes, when the page appears, and when the summary reports a quantity change. The
 * quantity handler is attached on appearing and detached on disappearing. If a quantity change
 * leaves no items and cancel wasn't pressed, the page pops itself.
 */
using IxlaVo.Classes;
using IxlaVo.Modulo.Controles;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VendaDetalhes : YsPage
    {
        public VendaResumo Resumo { get; private set; }

        public VendaDetalhes ( VendaResumo vendaResumo )
        {
            this.Resumo= vendaResumo;
            InitializeComponent();

            this.lstResumo.FlowItemsSource = this.Resumo.Items;
            // Adding or removing items refreshes the labels; this handler is attached once here
            // rather than on each appearance.
            this.Resumo.Items.CollectionChanged += Items_CollectionChanged;


        }

        private async void Items_CollectionChanged ( object sender, NotifyCollectionChangedEventArgs e )
        {
            await this.popularValores();

        }

        protected override async void OnAppearing ()
        {
            base.OnAppearing();

            Resumo.QuantidadeMudou += Resumo_QuantidadeMudou;

            await this.popularValores();
        }

        protected override void OnDisappearing ()
        {
            base.OnDisappearing();

            Resumo.QuantidadeMudou -= Resumo_QuantidadeMudou;
        }

        private async void Resumo_QuantidadeMudou ( object sender, EventArgs e )
        {
            await Task.WhenAll(
                 this.animarTotais(),
                 this.popularValores()
                 );

            // btnClicked keeps the page from being popped again after the user has already
            // cancelled.
            if ( this.Resumo.Items.Count == 0 && !btnClicked )
                this.BtnCancelar_Clicked(null, null);
        }

        private async Task animarTotais ()
        {
            await Task.WhenAll(this.lblQtdeItens.ScaleTo(1.2, 100));
            await Task.WhenAll(this.lblQtdeItens.ScaleTo(1, 50));

        }

        private async Task popularValores ()
        {

            this.lblValorTotal.Text = this.Resumo.ValorTotal.ToString("C");
            this.lblValorPago.Text = this.Resumo.ValorPago.ToString("C");
            this.lblValorRestante.Text = this.Resumo.ValorAPagar.ToString("C");

            this.lblValorDesconto.Text = this.Resumo.ValorDoDesconto.ToString("C");

            // Quantities 2 and 1 sum to 3 and give "3 itens"; a sum of 1 or 0 gives the singular
            // "item".
            this.lblQtdeItens.Text = $"{ this.Resumo.Items.Sum(x => x.Quantidade) } ite{ (this.Resumo.Items.Sum(x => x.Quantidade) > 1 ? "ns" : "m")}";

            // A positive discount replays the fade-in from transparent on every refresh.
            if ( this.Resumo.ValorDoDesconto > 0 )
            {
                this.flexDesconto.Opacity = 0;
                this.flexDesconto.IsVisible = true;
                await this.flexDesconto.FadeTo(1);
            }
            else
                this.flexDesconto.IsVisible = false;

            // The paid and remaining rows appear once the amount due differs from the discounted
            // total, and nothing here hides them again.
            if ( this.Resumo.ValorAPagar != this.Resumo.ValorTotalComDesconto )
            {
                this.layValorPago.IsVisible = true;
                this.layValorRestante.IsVisible = true;
            }
        }
        bool btnClicked = false;
        private async void BtnCancelar_Clicked ( object sender, EventArgs e )
        {
            btnClicked = true;

            await this.Navigation.PopAsync();
        }

        private void BtnAplicarDesconto_Clicked ( object sender, EventArgs e )
        {

        }
    }
}

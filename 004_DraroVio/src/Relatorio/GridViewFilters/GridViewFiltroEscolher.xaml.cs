/*
 * Shows a popup listing a caller-supplied collection whose items' Selecionado flags are toggled by
 * tapping, or set all on or all off by buttons. Applying calls Popular on the Filtro property,
 * which must be assigned first, then closes the popup with animation.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;

namespace DraroVio.Relatorio.GridViewFilters
{
#pragma warning disable XA0001 // Find issues with XAML platform
    [XamlCompilation(XamlCompilationOptions.Compile)]
#pragma warning restore XA0001 // Find issues with XAML platform
    public partial class GridViewFiltroEscolher : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Holds the caller's collection instance, so flag changes made here are seen by any other
        /// holder of it.
        /// </summary>
        private ObservableCollection<GridViewFilterEscolherItem> dataSource;

        public GridViewFiltroTexto Filtro { get; set; }

        public GridViewFiltroEscolher(ObservableCollection<GridViewFilterEscolherItem> dataSource)
        {
            this.dataSource = dataSource;
            InitializeComponent();
            // Set after InitializeComponent, since lstMain exists only once the XAML is loaded.
            lstMain.ItemsSource = this.dataSource;
        }

        async void BtnAplicar_Clicked(System.Object sender, System.EventArgs e)
        {
            Filtro.Popular();
            await PopupNavigation.Instance.PopAsync(true);
        }

        void LstMain_ItemTapped(System.Object sender, System.EventArgs e)
        {
            // Taps that carry no item are ignored.
            if (((ItemTappedEventArgs)e).Item == null) return;
            ((GridViewFilterEscolherItem)((ItemTappedEventArgs)e).Item).Selecionado = !((GridViewFilterEscolherItem)((ItemTappedEventArgs)e).Item).Selecionado;
        }

        void BtnSelecionar_Clicked(System.Object sender, System.EventArgs e)
        {
            // One handler serves both buttons: the select-all button sets every flag, any other
            // sender clears them all.
            if (sender == btnSelecionarTodos)
            {
                foreach (var item in dataSource)
                {
                    item.Selecionado = true;
                }
            }
            else
            {
                foreach (var item in dataSource)
                {
                    item.Selecionado = false;
                }
            }
        }
    }
}

/*
 * Shows a popup that lists filter items, lets the user tick or untick them, and applies the choice
 * to a text filter. The constructor gives empty labels a placeholder, shortens long labels on
 * Android, and binds the caller's collection to the list. Tapping a row toggles that item's
 * Selecionado flag, and two buttons set or clear all flags. Pressing apply calls Popular on Filtro
 * and then closes the popup.
 */
using Rg.Plugins.Popup.Animations;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI.GridViewFilters
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridViewFiltroEscolher : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Propriedades

        /// <summary>
        /// The caller must assign this before apply is tapped, because the apply handler calls
        /// Popular on it.
        /// </summary>
        public GridViewFiltroTexto Filtro { get; set; }

        /// <summary>
        /// This is the same collection the caller passed in and the list displays, so label
        /// rewrites and selection changes alter the caller's items in place.
        /// </summary>
        private ObservableCollection<GridViewFilterEscolherItem> dataSource;

        #endregion Propriedades

        #region Construtor

        public GridViewFiltroEscolher(ObservableCollection<GridViewFilterEscolherItem> dataSource, string rotulo = "")
        {
            this.dataSource = dataSource;

            InitializeComponent();

            // Only the exact label "TABELA DE PRECO" uses the "[NENHUMA]" placeholder; every other
            // label, including the default empty one, uses "[VAZIO]".
            if (rotulo == "TABELA DE PRECO")
            {
                foreach (GridViewFilterEscolherItem item in dataSource)
                {
                    if (item.Rotulo == string.Empty)
                        item.Rotulo = "[NENHUMA]";

                    // On Android, labels longer than 55 characters are cut to 52 plus an ellipsis,
                    // so a 60-character label becomes 55 characters.
                    if (Device.RuntimePlatform == "Android" && item.Rotulo.Count() > 55)
                        item.Rotulo = item.Rotulo.Substring(0, 52) + "...";
                }
            }
            else
            {
                foreach (GridViewFilterEscolherItem item in dataSource)
                {
                    if (item.Rotulo == string.Empty)
                        item.Rotulo = "[VAZIO]";

                    if (Device.RuntimePlatform == "Android" && item.Rotulo.Count() > 55)
                        item.Rotulo = item.Rotulo.Substring(0, 52) + "...";
                }
            }

            this.lstMain.ItemsSource = dataSource;
        }

        #endregion Construtor

        #region Eventos

        private async void BtnAplicar_Clicked(object sender, EventArgs e)
        {
            // Popular runs before the popup is removed from the navigation stack.
            Filtro.Popular();

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

            return;
        }

        private void LstMain_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            ((GridViewFilterEscolherItem)e.Item).Selecionado = !((GridViewFilterEscolherItem)e.Item).Selecionado;
        }

        private void BtnSelecionar_Clicked(object sender, EventArgs e)
        {
            // Only the select-all button sets every flag; any other sender clears them all.
            if (sender == btnSelecionarTodos)
                foreach (GridViewFilterEscolherItem item in dataSource)
                    item.Selecionado = true;
            else
                foreach (GridViewFilterEscolherItem item in dataSource)
                    item.Selecionado = false;
        }

        #endregion Eventos
    }
}

/*
 * Shows a popup where the user picks a dashboard period filter and returns it through
 * OnFiltroChanged inside a new Dashboard. The constructor adds a combo whose items and default
 * selection are set later on the main thread, then adds an apply button built in code. Clicking
 * the button copies the selected Id into filtro, raises the event and closes the popup.
 */
using DLToolkit.Forms.Controls;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.SfCarousel.XForms;
using System;
using System.Threading.Tasks;
using DraroVio.UI;
using DraroVio.UI.Form;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.Dados;
using DraroVio.UI.SyncFusion;
using OblaTra.Common;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace IxlaVo.Modulo
{
    public partial class FiltrosDosGraficos : PopupPage
    {
        public YsSFAutoComplete cbb;
        /// <summary>
        /// Last applied filter id; it stays null until an item is selected and applied.
        /// </summary>
        public String filtro;
        public event EventHandler<Dashboard> OnFiltroChanged;
        public FiltrosDosGraficos(string filtroSelecionado)
        {
            InitializeComponent();
            cbb = new YsSFAutoComplete(YsSFAutoComplete.Tipo.Auto);
            cbb.Rotulo = "Filtros";
            // This is queued to run on the main thread, so the combo is added to the layout before
            // its items and default selection exist.
            Device.BeginInvokeOnMainThread(async () =>
            {
                cbb.DataSource = await DataSourceUtil.ObterDataSource("Hoje|Hoje;Ontem|Ontem;Últimos 7 dias|Últimos 7 dias;Mês atual|Mês atual;Mês passado|Mês passado;Últimos 30 dias|Últimos 30 dias;Últimos 3 meses|Últimos 3 meses;Últimos 6 meses|Últimos 6 meses;Últimos 12 meses|Últimos 12 meses", false, "[NENHUM]");
                cbb.ItemDisplayBinding = "Descricao";

                //definindo um filtro default
                if (filtroSelecionado != null)
                {
                    cbb.ItemSelecionado
                        = new CampoComboBoxItem
                        {
                            Descricao = string.Empty,
                            Id = filtroSelecionado
                        };
                }
                else
                {
                    // With no filter passed in, the default is the "Mês atual" entry from the list
                    // above.
                    cbb.ItemSelecionado
                        = new CampoComboBoxItem
                        {
                            Descricao = string.Empty,
                            Id = "Mês atual"
                        };
                }
                

            });
            layMain.Children.Add(cbb);

            #region forge to bind click here


            var btnFiltro = new RalviLor()
            {
                Tipo = RalviLorTipo.Secundario,
                Text = "Aplicar",
                Icone = "Check"
            };
            btnFiltro.Clicked += RalviLor_Clicked;
            layMain.Children.Add(btnFiltro);
            #endregion  forge to bind click here

        }

        private async void RalviLor_Clicked(object sender, EventArgs e)
        {
            CampoComboBoxItem cbItem = (CampoComboBoxItem)cbb.SelectedItem;
            // With nothing selected, filtro keeps its earlier value, which is null on the first
            // click.
            if (cbItem != null)
            {
                filtro = Convert.ToString(cbItem.Id);
            }
            Dashboard dashboard = new Dashboard();
            dashboard.FiltroSelecionado = filtro;
            OnFiltroChanged?.Invoke(this, dashboard);
           // The event is raised before the popup is removed, and the removal is animated.
           await PopupNavigation.Instance.PopAsync(true);

        }
    }
}

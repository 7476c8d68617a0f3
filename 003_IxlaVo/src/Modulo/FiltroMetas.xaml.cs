/*
 * Lets the user pick a year and month for a goals filter and returns the choice as a
 * VendedorDetalhe. The constructor builds two auto-complete combos, fills them on background tasks
 * and stores the incoming id, year and month. OnAppearing preselects the items whose Id text
 * matches the stored values. The apply button reads the selections back into Ano1 and Mes1, raises
 * OnFiltroChanged and pops the page.
 */
using DLToolkit.Forms.Controls;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.SfCarousel.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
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

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FiltroMetas : YsPage
    {
        /// <summary>
        /// Id given to the constructor, copied into the VendedorDetalhe both through its
        /// constructor and its ID1 property.
        /// </summary>
        public int ID1 { get; set; }
        public String Ano1 { get; set; }
        public String Mes1 { get; set; }
        YsSFAutoComplete cbb;
        YsSFAutoComplete cbb2;

        public event EventHandler<VendedorDetalhe> OnFiltroChanged;

        /// <summary>
        /// Ano and Mes are compared with each item's Id as text, so they must match that text
        /// exactly; null leaves that combo unselected.
        /// </summary>
        public FiltroMetas(int ID, String Ano = null, String Mes = null)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            this.Title = "Filtros Metas";
            cbb = new YsSFAutoComplete(YsSFAutoComplete.Tipo.Auto);
            cbb.Rotulo = "Ano";
            // The data source is assigned off the UI thread, so it may not be ready yet when
            // OnAppearing runs.
            Task.Run(async () =>
            {
                cbb.DataSource = await DataSourceUtil.ObterDataSource("2013|2013;2014|2014;2015|2015;2016|2016;2017|2017;2018|2018;2019|2019;2020|2020;2021|2021", false, "[NENHUM]");
                cbb.ItemDisplayBinding = "Descricao";

            });
            layNomeTipo.Children.Add(cbb);
            cbb2 = new YsSFAutoComplete(YsSFAutoComplete.Tipo.Auto);
            cbb2.Rotulo = "Mês";
            Task.Run(async () =>
            {
                cbb2.DataSource = await DataSourceUtil.ObterDataSource("Janeiro|01;Fevereiro|02;Março|03;Abril|04;Maio|05;Junho|06;Julho|07;Agosto|08;Setembro|09;Outubro|10;Novembro|11;Dezembro|12", false, "[NENHUM]");
                cbb2.ItemDisplayBinding = "Descricao";

            });
            layNomeTipo.Children.Add(cbb2);
            ID1 = ID;
            Ano1 = Ano;
            Mes1 = Mes;
        }

        protected override void OnAppearing()
        {
            // If a data source is still unassigned, the cast gives null and the ?. below skips
            // preselection for that combo.
            var cbItens = (List<CampoComboBoxItem>)cbb.DataSource;
            var cbItens2 = (List<CampoComboBoxItem>)cbb2.DataSource;
            var cbItemSelecionado = cbItens?.Where(x => x.Id.ToString() == Ano1).FirstOrDefault();
            if (cbItemSelecionado != null)
            {
                cbb.SelectedItem = cbItemSelecionado;
            }

            var cbItemSelecionado2 = cbItens2?.Where(x => x.Id.ToString() == Mes1).FirstOrDefault();
            if (cbItemSelecionado2 != null)
            {
                cbb2.SelectedItem = cbItemSelecionado2;
            }

        }

        void btnAplicar_Clicked(object sender, EventArgs e)
        {
            // A combo with no selection yields null here, so the event can carry a null year or
            // month.
            Ano1 = (cbb.SelectedItem as CampoComboBoxItem)?.Id.ToString();
            Mes1 = (cbb2.SelectedItem as CampoComboBoxItem)?.Id.ToString();
            VendedorDetalhe vendedor = new VendedorDetalhe(ID1);
            vendedor.Ano = Ano1;
            vendedor.Mes = Mes1;
            vendedor.ID1 = ID1;
            OnFiltroChanged?.Invoke(this, vendedor);

            // The event fires before the pop, so subscribers receive the filter while this page is
            // still on the stack.
            Navigation.PopAsync();
        }
    }
}

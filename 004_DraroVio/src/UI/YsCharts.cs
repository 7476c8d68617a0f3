/*
 * Chart view that groups the rows of a DataTable by an id column and plots one name/value point
 * per group with the Syncfusion chart. The constructor runs MontaCombo, MontaChart and EncaixaTudo
 * in that order. The result is a vertical stack: the chart-type combo at index 0 and the chart
 * container at index 1. When the combo selection changes, the chart is rebuilt with the new series
 * type and only the container at index 1 is replaced. The combo items load on a background task
 * and are assigned on the UI thread, so the combo can be empty for a short time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using DraroVio.UI.SyncFusion;
using DraroVio.UI.Form;
using Syncfusion.XForms.ComboBox;

namespace DraroVio.UI
{
    public class YsCharts : ContentView
    {
        /// <summary>
        /// The combo's selected index is cast straight to this enum, so the order of these members
        /// must match the order of the entries in MontaCombo's datasource string.
        /// </summary>
        public enum GraficoTipo
        {
            LineSeries,
            ColumnSeries,
            AreaSeries,
            SplineSeries,
            StepLineSeries,
            RadarSeries,
            PieSeries,
            DoughnutSeries,
            PyramidSeries,
            FunnelSeries
        }

        public int ID { get; set; }
        public string Titulo { get; set; }
        public string SQL { get; set; }
        public string CampoId { get; set; }
        public string CampoNome { get; set; }
        public string CampoValor { get; set; }
        public string NomeColunaNome { get; set; }
        public string NomeColunaValor { get; set; }
        public DataTable Dados { get; set; }
        public GraficoTipo TipoGrafico { get; set; }
        public YsSFAutoComplete cbb { get; set; }
        public SfChart chart { get; set; }

        /// <summary>
        /// Root layout. Child 0 is the combo's FlexLayout and child 1 is the chart container, a
        /// layout that ComboSelectionChanged relies on.
        /// </summary>
        StackLayout Stack = new StackLayout();

        public YsCharts(string SQL, string CampoNome, string CampoValor, string CampoId, string Titulo, string NomeColunaNome, string NomeColunaValor,
            GraficoTipo TipoGrafico, DataTable Dados)
        {
            Stack.HorizontalOptions = LayoutOptions.FillAndExpand;
            Stack.VerticalOptions = LayoutOptions.FillAndExpand;
            this.SQL = SQL;
            this.Dados = Dados;
            this.Titulo = Titulo;
            this.CampoId = CampoId;
            this.CampoNome = CampoNome;
            this.CampoValor = CampoValor;
            this.TipoGrafico = TipoGrafico;
            this.NomeColunaNome = NomeColunaNome;
            this.NomeColunaValor = NomeColunaValor;

            MontaCombo();
            MontaChart();
            EncaixaTudo();
        }

        private void MontaCombo()
        {
            // The entries are "label|series" pairs in the same order as GraficoTipo, so the label
            // at position 2 ("Área") maps to AreaSeries.
            string datasource = "Linhas|LineSeries;Colunas|ColumnSeries;Área|AreaSeries;Retângulo|SplineSeries;Linha de passos|StepLineSeries;Radar|RadarSeries;Pizza|PieSeries;Rosquinha|DoughnutSeries;Pirâmide|PyramidSeries;Funil|FunnelSeries";

            cbb = new YsSFAutoComplete(YsSFAutoComplete.Tipo.Combobox);
            cbb.Margin = new Thickness(15, 5, 15, 0);
            // iOS gets a smaller height request for the combo (20) than the other platforms (50).
            if (Device.RuntimePlatform == "iOS") cbb.comboBox.HeightRequest = 20;
            else cbb.comboBox.HeightRequest = 50;
            cbb.BackgroundColor = Color.White;
            cbb.Rotulo = "Tipo de Gráfico";
            // The datasource is fetched off the UI thread, and DataSource and ItemDisplayBinding
            // are set back on the main thread because they touch a visible control.
            Task.Run(async () =>
            {
                var fonte = await DataSourceUtil.ObterDataSource(datasource, false, "[NENHUM]");
                Device.BeginInvokeOnMainThread(() =>
                {
                    cbb.DataSource = fonte;
                    cbb.ItemDisplayBinding = "Descricao";
                });
            });

            cbb.ComboSelectionChanged = ComboSelectionChanged;
        }

        /// <summary>
        /// Must only run after EncaixaTudo has added both children, because it removes index 1 and
        /// then appends the new chart container, which puts it back at index 1.
        /// </summary>
        void ComboSelectionChanged(object sender, EventArgs e)
        {
            int indice = cbb.SelectedIndex;

            // If no item is selected, the index of -1 gives no defined enum member, so MontaChart
            // falls into its default case and draws columns.
            TipoGrafico = (GraficoTipo)indice;

            Stack.Children.RemoveAt(1);

            MontaChart();

            StackLayout stkChart = new StackLayout();
            stkChart.HorizontalOptions = LayoutOptions.FillAndExpand;
            stkChart.VerticalOptions = LayoutOptions.FillAndExpand;
            stkChart.Children.Add(chart);

            Stack.Children.Add(stkChart);
        }

        private void MontaChart()
        {
            // Deferred query over the rows. Each CampoId group becomes one point: Nome is the
            // largest name text in the group, and Valor is the largest value compared as text, not
            // as a number. The anonymous property names Nome and Valor are what the series binding
            // paths below point to.
            var grouped = from l in Dados.AsEnumerable()
                          group l by l[CampoId] into g
                          select new
                          {
                              Nome = g.Max(x => Convert.ToString(x[CampoNome])),
                              Valor = g.Max(x => x[CampoValor].ToString())
                          };

            // A fresh chart is built on every call and replaces the chart property, so the old
            // chart instance is left out of the layout by the caller.
            chart = new SfChart();
            chart.HorizontalOptions = LayoutOptions.FillAndExpand;
            chart.VerticalOptions = LayoutOptions.FillAndExpand;

            chart.Title.Text = Titulo;

            CategoryAxis catAxis = new CategoryAxis();
            catAxis.Title.Text = NomeColunaNome;
            chart.PrimaryAxis = catAxis;

            var axis = new NumericalAxis();
            axis.Title.Text = NomeColunaValor;
            chart.SecondaryAxis = axis;

            ChartSeries series;

            // Each case builds the series class of the same name with the same bindings.
            // RadarSeries also fills its area, and the default case covers values outside the
            // enum.
            switch (TipoGrafico)
            {
                case GraficoTipo.ColumnSeries:
                    series = new ColumnSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor"
                    };

                    break;

                case GraficoTipo.LineSeries:
                    series = new LineSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor"
                    };

                    break;

                case GraficoTipo.AreaSeries:
                    series = new AreaSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor"
                    };

                    break;

                case GraficoTipo.SplineSeries:
                    series = new SplineSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor"
                    };

                    break;

                case GraficoTipo.StepLineSeries:
                    series = new StepLineSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor"
                    };

                    break;

                case GraficoTipo.RadarSeries:
                    series = new RadarSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor",
                        DrawType = PolarRadarSeriesDrawType.Area
                    };

                    break;

                case GraficoTipo.PieSeries:
                    series = new PieSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor",
                    };

                    break;

                case GraficoTipo.DoughnutSeries:
                    series = new DoughnutSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor"
                    };

                    break;

                case GraficoTipo.PyramidSeries:
                    series = new PyramidSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor"
                    };

                    break;

                case GraficoTipo.FunnelSeries:
                    series = new FunnelSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor"
                    };

                    break;

                default:
                    series = new ColumnSeries()
                    {
                        XBindingPath = "Nome",
                        YBindingPath = "Valor"
                    };

                    break;

            }

            series.Label = NomeColunaNome;
            // The grouped query is handed over unevaluated, so the DataTable is read when the
            // series enumerates the items.
            series.ItemsSource = grouped;
            series.DataMarker = new ChartDataMarker();
            series.EnableTooltip = true;
            chart.Legend = new ChartLegend();

            // Zoom and pan on both axes are added to each newly built chart.
            ChartZoomPanBehavior zoom = new ChartZoomPanBehavior()
            {
                ZoomMode = ZoomMode.XY,
            };

            chart.ChartBehaviors.Add(zoom);

            chart.Series.Add(series);
        }

        /// <summary>
        /// Builds the initial two-child stack that ComboSelectionChanged later edits by index, and
        /// makes it the view's content.
        /// </summary>
        private void EncaixaTudo()
        {
            StackLayout stkChart = new StackLayout();
            stkChart.HorizontalOptions = LayoutOptions.FillAndExpand;
            stkChart.VerticalOptions = LayoutOptions.FillAndExpand;

            FlexLayout flex = new FlexLayout();
            flex.Children.Add(cbb);

            Stack.Children.Add(flex);

            stkChart.Children.Add(chart);
            Stack.Children.Add(stkChart);

            Content = Stack;
        }
    }
}

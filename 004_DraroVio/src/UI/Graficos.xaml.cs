/*
 * Builds a list cell that shows one Microcharts chart from a JSON string. The constructor sets the
 * chart height and title, turns each JSON record into a chart entry colored from a ten-color
 * palette, then picks the chart class by the requested type and gives it the entries and
 * background.
 */
using Microcharts;
using Microcharts.Forms;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Graficos : ViewCell
    {
        public static readonly SKColor DefaultTextColor = SKColors.Black;

        /// <summary>
        /// Palette keyed 0 through 9. Entries take colors in order, so the eleventh entry reuses
        /// the color at key 0.
        /// </summary>
        public Dictionary<int, SKColor> CoresPadroes = new Dictionary<int, SKColor>()
        {
            { 0, SKColor.Parse("#f8c113") },
            { 1, SKColor.Parse("#ff7f50") },
            { 2, SKColor.Parse("#00aecc") },
            { 3, SKColor.Parse("#1ba1e2") },
            { 4, SKColor.Parse("#ff4162") },
            { 5, SKColor.Parse("#16e324") },
            { 6, SKColor.Parse("#a200ff") },
            { 7, SKColor.Parse("#e31635") },
            { 8, SKColor.Parse("#115a66") },
            { 9, SKColor.Parse("#ffff32") }
        };

        public Graficos(TipoGrafico Tipo, string Dados, string Nome, SKColor BackgroundColor, SKColor TextColor, int Height = 250)
        {
            InitializeComponent();
            Grafico.HeightRequest = Height;
            // A null title becomes an empty label.
            GraficoNome.Text = String.IsNullOrEmpty(Nome) ? String.Empty : Nome;

            // Expects an object whose "Dados" key holds an array of objects, each with "Nome" and
            // "Valor". A missing key throws KeyNotFoundException.
            var ds = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, object>>>>(Dados);
            var DadosGrafico = new Microcharts.Entry[ds["Dados"].Count];
            int idx = 0;
            int count = 0;

            foreach (var item in ds["Dados"])
            {
                // Valor is read through its string form, so a JSON number or a numeric string both
                // reach float.Parse. Text that is not a number throws FormatException.
                var valor = float.Parse(item["Valor"].ToString());
                DadosGrafico[idx] = new Microcharts.Entry(valor)
                {
                    Label = item["Nome"].ToString(),
                    ValueLabel = valor.ToString(),
                    Color = CoresPadroes[count],
                    TextColor = TextColor
                };
                // Wraps count after 9 to stay within the palette keys. For example, twelve entries
                // get colors 0 through 9, then 0 and 1.
                if (count == 9)
                    count = 0;
                else
                    count++;
                idx++;
            }
            // Pizza maps to a donut chart. A type matching no branch leaves Grafico.Chart unset.
            if (Tipo == TipoGrafico.Barras)
                Grafico.Chart = new BarChart {
                    Entries = DadosGrafico,
                    BackgroundColor = BackgroundColor
                };
            else if (Tipo == TipoGrafico.Linhas)
                Grafico.Chart = new LineChart()
                {
                    Entries = DadosGrafico,
                    BackgroundColor = BackgroundColor
                };
            else if (Tipo == TipoGrafico.Pizza)
                Grafico.Chart = new DonutChart()
                {
                    Entries = DadosGrafico,
                    BackgroundColor = BackgroundColor
                };
            else if (Tipo == TipoGrafico.Pontos)
                Grafico.Chart = new PointChart()
                {
                    Entries = DadosGrafico,
                    BackgroundColor = BackgroundColor
                };
            else if (Tipo == TipoGrafico.Radar)
                Grafico.Chart = new RadarChart()
                {
                    Entries = DadosGrafico,
                    BackgroundColor = BackgroundColor
                };
            else if (Tipo == TipoGrafico.Radial)
                Grafico.Chart = new RadialGaugeChart()
                {
                    Entries = DadosGrafico,
                    BackgroundColor = BackgroundColor
                };

        }

        /// <summary>
        /// The explicit numbers keep each kind's integer value fixed even if members are reordered.
        /// </summary>
        public enum TipoGrafico
        {
            Barras = 0,
            Linhas = 1,
            Pontos = 2,
            Radial = 3,
            Radar = 4,
            Pizza = 5
        }
    }
}

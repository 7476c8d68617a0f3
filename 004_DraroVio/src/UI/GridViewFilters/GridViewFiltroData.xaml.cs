/*
 * Provides a date-range filter row for a grid page. The button toggles two date pickers on and
 * off. AplicarFiltro saves the chosen range and narrows PaginaGrid.DataSourceFiltrado to rows
 * whose Campo value falls inside it. The saved range is put back into the pickers on OnAppearing.
 * LimparFiltro forgets the range and hides the pickers. Campo and PaginaGrid must be set before a
 * filter is applied.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados;

namespace DraroVio.UI.GridViewFilters
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridViewFiltroData : ViewCell, IGridViewFiltro
    {
        /// <summary>
        /// Last applied range. AplicarFiltro sets both ends together, and LimparFiltro nulls both
        /// together.
        /// </summary>
        DateTime? ultimaDataInicial = null;
        DateTime? ultimaDataFinal = null;
        public string Campo { get; set; }

        public string Rotulo
        {
            get { return lblRotulo.Text; }
            set { lblRotulo.Text = value.ToUpper(); }
        }

        /// <summary>
        /// Empty until a range is applied; otherwise start then end, read back by index in
        /// AplicarFiltro.
        /// </summary>
        public object[] Valores
        {
            get
            {
                if (!ultimaDataInicial.HasValue && !ultimaDataFinal.HasValue)
                    return new object[] { };

                return new object[] { ultimaDataInicial.Value, ultimaDataFinal.Value };
            }
        }

        public GridPage PaginaGrid { get; set; }
        public GridFilterPage PaginaFiltro { get; set; }

        public GridViewFiltroData()
        {
            InitializeComponent();

            // On iOS the button becomes a 60-point circle, because a radius of 30 is half its
            // size.
            if (Device.RuntimePlatform == Device.iOS)
            {
                btnAdd.WidthRequest = 60;
                btnAdd.HeightRequest = 60;
                btnAdd.CornerRadius = 30;
                btnAdd.ImageSource = FontAwesome.Get("\uF067", Color.White, 30);
            }

            DateMin.Unfocused += Date_Unfocused;
            DateMax.Unfocused += Date_Unfocused;
        }

        protected override void OnAppearing()
        {
            // Only a complete saved range is restored, so the pickers show the applied dates again
            // when the cell reappears.
            if (ultimaDataInicial.HasValue && ultimaDataFinal.HasValue)
            {
                DateMin.Date = ultimaDataInicial.Value;
                DateMax.Date = ultimaDataFinal.Value;
            }
        }

        private void Date_Unfocused(object sender, FocusEventArgs e)
        {
            // Keeps the range ordered: a start of 10 March with an end of 5 March moves the end to
            // 10 March.
            if (DateMin.Date > DateMax.Date)
            {
                DateMax.Date = DateMin.Date;
            }
        }

        public void AplicarFiltro()
        {
            // Hidden pickers mean the filter is off, so the data source is left unchanged.
            if (DateMin.IsVisible)
            {
                ultimaDataInicial = DateMin.Date;
                ultimaDataFinal = DateMax.Date;
                if (Valores != null && Valores.Length > 0)
                {
                    var dataInicial = Convert.ToDateTime(Valores[0]).Date;
                    var dataFinal = Convert.ToDateTime(Valores[1]).Date;
                    // Filters the already-filtered source, so this condition adds to other
                    // filters. Rows with a null, DBNull or empty value are dropped, and both ends
                    // are inclusive by calendar day.
                    PaginaGrid.DataSourceFiltrado = PaginaGrid.DataSourceFiltrado.Where(l =>
                    l[Campo] != DBNull.Value && l[Campo] != null && l[Campo].ToString() != string.Empty
                    && Convert.ToDateTime(l[Campo]).Date >= dataInicial
                    && Convert.ToDateTime(l[Campo]).Date <= dataFinal);
                }
            }
        }

        public void LimparFiltro()
        {
            ultimaDataInicial = null;
            ultimaDataFinal = null;
            DateMin.Date = DateTime.Now;
            DateMax.Date = DateTime.Now;

            DateMin.IsVisible = DateMax.IsVisible = lblAte.IsVisible = false;
            btnAdd.ImageSource = FontAwesome.Get("\uF067", Color.White);
        }

        /// <summary>
        /// The first click shows the pickers and changes the icon; a second click clears the
        /// filter.
        /// </summary>
        private void btnAdd_Clicked(object sender, EventArgs e)
        {
            if (!DateMin.IsVisible)
            {
                DateMin.IsVisible = DateMax.IsVisible = lblAte.IsVisible = true;
                btnAdd.ImageSource = FontAwesome.Get("\uF00D", Color.White);
                return;
            }

            LimparFiltro();
        }
    }
}

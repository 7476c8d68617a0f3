/*
 * Filter cell that narrows a grid's rows to a numeric range chosen on a range slider. On
 * appearing, it sizes the slider from the smallest and largest non-empty values of Campo in the
 * grid's full DataSource, and restores the last applied thumbs if there are any. AplicarFiltro
 * then keeps only the rows of the already filtered source whose value lies between the thumbs.
 * LimparFiltro moves the thumbs back to the ends.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados;

namespace DraroVio.UI.GridViewFilters
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridViewFiltroValor : ViewCell, IGridViewFiltro
    {
		#region Últimos valores
		
		/// <summary>
		/// Thumb positions from the last AplicarFiltro; both zero means none is remembered.
		/// </summary>
		public long ultimoValorMaximo;
		public long ultimoValorMinimo;

		#endregion

        #region Propriedades

        public string Campo { get; set; }

        public string Formato { get; set; }

        public string Rotulo
        {
            set { lblRotulo.Text = value.ToUpper(); }
            get { return lblRotulo.Text; }
        }

        public object[] Valores
        {
            get
            {
                // Empty when both thumbs sit at the slider's ends, meaning no range is chosen;
                // otherwise the lower and upper thumbs as longs.
                return RangeSlider.MinimumValue == RangeSlider.LowerValue && RangeSlider.MaximumValue == RangeSlider.UpperValue
                    ? new object[] { }
                    : new object[]
                    {
                        Convert.ToInt64(RangeSlider.LowerValue),
                        Convert.ToInt64(RangeSlider.UpperValue)
                    };
            }
        }

        public GridPage PaginaGrid { get; set; }
        public GridFilterPage PaginaFiltro { get; set; }

        #endregion

        public GridViewFiltroValor()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            try
            {
                // Null and empty values are skipped; if none remain, Min throws and the catch
                // leaves the slider as it was.
                var min = PaginaGrid.DataSource
                    .Where(x => x[Campo] != DBNull.Value && x[Campo].ToString() != string.Empty)
                    .Select(x => Convert.ToDecimal(x[Campo])).Min();
                var max = PaginaGrid.DataSource
                    .Where(x => x[Campo] != DBNull.Value && x[Campo].ToString() != string.Empty)
                    .Select(x => Convert.ToDecimal(x[Campo])).Max();

                RangeSlider.TextFormat = Formato;
                // Rounded outward so the whole data range fits: values 3.2 to 9.7 give a slider
                // from 3 to 10.
                min = Math.Floor(min);
                max = Math.Ceiling(max);

                RangeSlider.MinimumValue = Convert.ToInt64(min);
                RangeSlider.MaximumValue = Convert.ToInt64(max);

                // Both zero, as after LimparFiltro or before any filter, selects the full range;
                // otherwise the last applied thumbs are restored.
                if (ultimoValorMaximo == 0 && ultimoValorMinimo == 0)
                {
                    RangeSlider.LowerValue = Convert.ToInt64(min);
                    RangeSlider.UpperValue = Convert.ToInt64(max);
                }
                else
                {
                    RangeSlider.LowerValue = ultimoValorMinimo;
                    RangeSlider.UpperValue = ultimoValorMaximo;
                }
                
            }
            catch (Exception)
            {
                
            }
        }

        private void RangeSliderOnUpperValueChanged(object sender, EventArgs e)
        {
        }

        private void RangeSliderOnLowerValueChanged(object sender, EventArgs e)
        {
        }

        public void AplicarFiltro()
        {
            if (Valores != null && Valores.Length > 0)
            {
				ultimoValorMinimo = Convert.ToInt64(Valores[0]);
				ultimoValorMaximo = Convert.ToInt64(Valores[1]);
				decimal valorMinimo = ultimoValorMinimo;
				decimal valorMaximo = ultimoValorMaximo;
                                // Chained onto the current DataSourceFiltrado, so this condition
                                // adds to those of filters already applied. The bounds are
                                // inclusive, so thumbs 5 and 8 keep 8.0 but drop 8.5.
                                PaginaGrid.DataSourceFiltrado =
                    PaginaGrid.DataSourceFiltrado.Where(
                        l => l[Campo] != DBNull.Value 
                             && l[Campo] != (object)string.Empty
                        && Convert.ToDecimal(l[Campo]) >= valorMinimo
                        && Convert.ToDecimal(l[Campo]) <= valorMaximo);
            }
        }

        public void LimparFiltro()
        {
            // Moving both thumbs to the ends makes Valores empty, so the next apply adds no
            // condition; the remembered last values are reset as well.
            ultimoValorMinimo = 0;
            ultimoValorMaximo = 0;
            RangeSlider.LowerValue = RangeSlider.MinimumValue;
            RangeSlider.UpperValue = RangeSlider.MaximumValue;
        }
    }
}

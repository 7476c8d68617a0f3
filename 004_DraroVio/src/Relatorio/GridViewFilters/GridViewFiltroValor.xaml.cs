/*
 * Numeric range filter cell for a report grid. On appearing it scans PaginaGrid.DataSource for the
 * bounds of column Campo and sets up a range slider, restoring the last applied range if one is
 * stored. Valores returns the chosen integer pair, or an empty array when the slider spans its
 * full range. AplicarFiltro narrows PaginaGrid.DataSourceFiltrado to that range and remembers it,
 * and LimparFiltro zeroes the stored range and resets the slider.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.RangeSlider.Forms;
using DraroVio.Dados;
using DraroVio.UI;

namespace DraroVio.Relatorio.GridViewFilters
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GridViewFiltroValor : ViewCell, IGridViewFiltro
	{
		/// <summary>
		/// OnAppearing reads both fields being zero as "no range stored".
		/// </summary>
		public int ultimoValorMaximo;

		public int ultimoValorMinimo;

		public string Campo { get; set; }

		public string Formato { get; set; }

		public string Rotulo
		{
			get
			{
				return lblRotulo.Text;
			}
			set
			{
				// Stored upper-cased, so a null value throws.
				lblRotulo.Text = value.ToUpper();
			}
		}

		public object[] Valores
		{
			get
			{
				// A full span means no filter, and the empty array makes AplicarFiltro return
				// without filtering.
				if (RangeSlider.MinimumValue == RangeSlider.LowerValue && RangeSlider.MaximumValue == RangeSlider.UpperValue)
				{
					return new object[0];
				}
				return new object[]
				{
					Convert.ToInt32(RangeSlider.LowerValue),
					Convert.ToInt32(RangeSlider.UpperValue)
				};
			}
		}

		public RelatorioGrid PaginaGrid { get; set; }

		public GridFilterPage PaginaFiltro { get; set; }

		public GridViewFiltroValor()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			// Null cells are skipped, and Min and Max fall back to zero if every row is DBNull or
			// the source is empty.
			decimal d = (from x in PaginaGrid.DataSource
						 where x[Campo] != DBNull.Value
						 select Convert.ToDecimal(x[Campo])).DefaultIfEmpty().Min();
			decimal d2 = (from x in PaginaGrid.DataSource
						  where x[Campo] != DBNull.Value
						  select Convert.ToDecimal(x[Campo])).DefaultIfEmpty().Max();
			RangeSlider.TextFormat = Formato;
			// Bounds are widened to whole numbers, so for example 3.4..9.2 becomes 3..10 and the
			// integer slider still covers every row.
			d = Math.Floor(d);
			d2 = Math.Ceiling(d2);
			RangeSlider.MinimumValue = (float)Convert.ToInt32(d);
			RangeSlider.MaximumValue = (float)Convert.ToInt32(d2);
			if (ultimoValorMaximo == 0 && ultimoValorMinimo == 0)
			{
				RangeSlider.LowerValue = (float)Convert.ToInt32(d);
				RangeSlider.UpperValue = (float)Convert.ToInt32(d2);
				return;
			}
			RangeSlider.LowerValue = (float)ultimoValorMinimo;
			RangeSlider.UpperValue = (float)ultimoValorMaximo;
		}

		private void RangeSliderOnUpperValueChanged(object sender, EventArgs e)
		{
		}

		private void RangeSliderOnLowerValueChanged(object sender, EventArgs e)
		{
		}

		public void AplicarFiltro()
		{
			if (Valores == null || Valores.Length == 0)
			{
				return;
			}
			// Valores is rebuilt from the slider on each read. Convert.ToInt32 rounds the float
			// thumbs to the nearest integer, so 4.6 becomes 5.
			ultimoValorMinimo = (int)Valores[0];
			ultimoValorMaximo = (int)Valores[1];
			decimal valorMinimo = Convert.ToDecimal(ultimoValorMinimo);
			decimal valorMaximo = Convert.ToDecimal(ultimoValorMaximo);
			// Filters the already filtered sequence, so it stacks with earlier filters. Both ends
			// are inclusive and DBNull cells are dropped.
			PaginaGrid.DataSourceFiltrado = (from l in PaginaGrid.DataSourceFiltrado
												where l[Campo] != DBNull.Value && Convert.ToDecimal(l[Campo]) >= valorMinimo && Convert.ToDecimal(l[Campo]) <= valorMaximo
												select l);
		}

		public void LimparFiltro()
		{
			ultimoValorMinimo = 0;
			ultimoValorMaximo = 0;
			// Moving the thumbs back to the full range makes Valores empty again.
			// DataSourceFiltrado is not changed here.
			RangeSlider.LowerValue = RangeSlider.MinimumValue;
			RangeSlider.UpperValue = RangeSlider.MaximumValue;
		}
	}
}

/*
 * Grid cell with up to four labels, each bound by indexer path to a field of the row in its
 * BindingContext, plus a colSel selection control. The constructor builds these bindings from
 * field names and optional StringFormat strings. A null name hides labels two to four, while the
 * first label just stays unbound. colSel shows the first field's value, or the icon field's value
 * when colunaIcone is given, and its selection is two-way bound to the row's "selecionado" entry.
 * Setting Pagina forwards the page to colSel as well.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Relatorio.GridViewColumns.Componentes;

namespace DraroVio.Relatorio.GridViewColumns
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ColunaSimples : ColunaBaseView
	{
		public override RelatorioGrid Pagina
		{
			get
			{
				return base.Pagina;
			}
			set
			{
				base.Pagina = value;
				// Keeps colSel pointed at the same report page as the cell.
				colSel.Pagina = value;
			}
		}

		public ColunaSimples(string coluna1Campo, string coluna2Campo, string coluna3Campo, string coluna4Campo, string coluna1CampoFormato, string coluna2CampoFormato, string coluna3CampoFormato, string coluna4CampoFormato, string colunaIcone)
		{
			InitializeComponent();
			// Gives the selection control a back-reference to this cell.
			colSel.Coluna = this;
			if (coluna1Campo != null)
			{
				// The "[campo]" path reads through the row's indexer. For example, coluna1Campo
				// "valor" shows row["valor"], formatted by a StringFormat such as "{0:N2}" when
				// one is given.
				Binding binding = new Binding("[" + coluna1Campo + "]", BindingMode.Default, null, null, null, null);
				if (coluna1CampoFormato != null)
				{
					binding.StringFormat = coluna1CampoFormato;
				}
				lbl1.SetBinding(Label.TextProperty, binding);
				// Only the first field feeds colSel: as its word when no icon field is named,
				// otherwise as the icon field's value.
				if (colunaIcone == null)
				{
					colSel.SetBinding(ColunaSimplesSelecao.PalavraProperty, new Binding("[" + coluna1Campo + "]", BindingMode.Default, null, null, null, null));
				}
				else
				{
					colSel.SetBinding(ColunaSimplesSelecao.IconProperty, new Binding("[" + colunaIcone + "]", BindingMode.Default, null, null, null, null));
				}
			}
			if (coluna2Campo != null)
			{
				Binding binding2 = new Binding("[" + coluna2Campo + "]", BindingMode.Default, null, null, null, null);
				if (coluna2CampoFormato != null)
				{
					binding2.StringFormat = coluna2CampoFormato;
				}
				lbl2.SetBinding(Label.TextProperty, binding2);
			}
			else
			{
				lbl2.IsVisible = false;
			}
			if (coluna3Campo != null)
			{
				Binding binding3 = new Binding("[" + coluna3Campo + "]", BindingMode.Default, null, null, null, null);
				if (coluna3CampoFormato != null)
				{
					binding3.StringFormat = coluna3CampoFormato;
				}
				lbl3.SetBinding(Label.TextProperty, binding3);
			}
			else
			{
				lbl3.IsVisible = false;
			}
			if (coluna4Campo != null)
			{
				Binding binding4 = new Binding("[" + coluna4Campo + "]", BindingMode.Default, null, null, null, null);
				if (coluna4CampoFormato != null)
				{
					binding4.StringFormat = coluna4CampoFormato;
				}
				lbl4.SetBinding(Label.TextProperty, binding4);
			}
			else
			{
				lbl4.IsVisible = false;
			}
			// TwoWay, so a change of colSel's Selecionado is written back into row["selecionado"].
			colSel.SetBinding(ColunaSimplesSelecao.SelecionadoProperty, new Binding("[selecionado]", BindingMode.TwoWay, null, null, null, null));
			// Starts white, the same color the base tap animation fades back to.
			BackgroundColor = Color.White;
		}

		private void ColSel_SelecaoAlterada(object sender, ColunaSimplesSelecaoAlteradaEventArgs e)
		{
		}

		/// <summary>
		/// Overrides the base handler with an empty body, so this cell neither checks its row nor
		/// plays the highlight.
		/// </summary>
		protected override async void ColunaTapped(object sender, EventArgs e)
		{
		}
	}
}

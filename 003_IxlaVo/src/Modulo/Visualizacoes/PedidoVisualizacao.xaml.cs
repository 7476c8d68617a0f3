/*
 * Shows an order and its items, hiding or showing each header field and each item-table column
 * according to numbered display options read through Config.MostrarOpcao, which CheckShow tests
 * against the exact string "checked". EscondeMostraCampos toggles the visibility of fixed fields.
 * MontaColunas rebuilds the header row of GridItems, placing one label per enabled option from
 * left to right and tracking the next free column in the shared field coluna. CompartilharCmd
 * shares the order as a PDF under a loading dialog, then locks the order and marks it sent, using
 * a flag to ignore repeated taps. The hardware back button is swallowed so the page stays open.
 */
using System;
using System.Threading.Tasks;
using CarouselView.FormsPlugin.Abstractions;
using DLToolkit.Forms.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.UI;

using OblaTra.Client.Mobile;
using IxlaVo.Classes;

using Xamarin.Forms.OpenWhatsApp;

namespace IxlaVo.Modulo.Visualizacoes
{
	public partial class PedidoVisualizacao : YsPage
	{
		/// <summary>
		/// Reads each field's option one at a time, in the order written, and sets that control's
		/// visibility before moving to the next, so fields can appear or disappear progressively
		/// while the lookups finish. As an async void method it cannot be awaited, so callers
		/// cannot tell when it is done or catch its exceptions.
		/// </summary>
		private async void EscondeMostraCampos()
		{
			Logo.IsVisible = await CheckShow(2);
			RazaoSocial.IsVisible = await CheckShow(5);
			Telefone.IsVisible = await CheckShow(73);
			TelefoneCliente.IsVisible = await CheckShow(29);
			WppCliente.IsVisible = await CheckShow(125);
			SuframaCliente.IsVisible = await CheckShow(28);
			CodIndCliente.IsVisible = await CheckShow(24);
			RazaoCliente.IsVisible = await CheckShow(6);
			NomeCliente.IsVisible = await CheckShow(7);
			CnpjCliente.IsVisible = await CheckShow(26);
			CodCliente.IsVisible = await CheckShow(103);
			EndeCliente.IsVisible = await CheckShow(25);
			IECliente.IsVisible = await CheckShow(27);
			IMCliente.IsVisible = await CheckShow(69);
			FaxCliente.IsVisible = await CheckShow(31);
			EmailCliente.IsVisible = await CheckShow(30);
			CompCliente.IsVisible = await CheckShow(8);
			IBCliente.IsVisible = await CheckShow(104);
			ICCLiente.IsVisible = await CheckShow(105);
			ObsCLiente.IsVisible = await CheckShow(33);
			EmailCCliente.IsVisible = await CheckShow(115);
			TeleAddCliente.IsVisible = await CheckShow(32);
			EmailNfeCliente.IsVisible = await CheckShow(88);
			ItensTotal.IsVisible = await CheckShow(82);
			AcrescimoTotal.IsVisible = await CheckShow(118);
			slDesconto.IsVisible = await CheckShow(119);
			InduPedi.IsVisible = await CheckShow(9);
			TabPrecoPedi.IsVisible = await CheckShow(93);
			CPagPedi.IsVisible = await CheckShow(35);
			StatusPedi.IsVisible = await CheckShow(70);
			FretePedi.IsVisible = await CheckShow(10);
			NotaPedi.IsVisible = await CheckShow(89);
			EmissaoPedi.IsVisible = await CheckShow(11);
			ValidadePedi.IsVisible = await CheckShow(117);
			FaturaPedi.IsVisible = await CheckShow(12);
			EntregaPedi.IsVisible = await CheckShow(34);
			OrdemPedi.IsVisible = await CheckShow(36);
			NoInduPedi.IsVisible = await CheckShow(37);
			TalaoPedi.IsVisible = await CheckShow(38);
			IEInduPedi.IsVisible = await CheckShow(116);
			EndEntregaPedi.IsVisible = await CheckShow(39);
			EndCobrPedi.IsVisible = await CheckShow(40);
			NomeTrans.IsVisible = await CheckShow(13);
			CnpjTrans.IsVisible = await CheckShow(43);
			TeleTrans.IsVisible = await CheckShow(41);
			FaxTrans.IsVisible = await CheckShow(42);
			EmailTrans.IsVisible = await CheckShow(14);
			InEsTrans.IsVisible = await CheckShow(44);
			EndTrans.IsVisible = await CheckShow(45);
			DATotal.IsVisible = await CheckShow(87);
			TSTotal.IsVisible = await CheckShow(76);
			TotalDesconto.IsVisible = await CheckShow(114);
			DolarCotacao.IsVisible = await CheckShow(85);
			QtdTotalItems.IsVisible = await CheckShow(58);
			ObsPedidoFinal.IsVisible = await CheckShow(62);
			InfoDescarga.IsVisible = await CheckShow(120);
			PesoTotal.IsVisible = await CheckShow(61);
			PesoLiTotal.IsVisible = await CheckShow(102);
			TotalVolume.IsVisible = await CheckShow(95);
			IPITotal.IsVisible = await CheckShow(59);
			STTotal.IsVisible = await CheckShow(60);
			FreteTotal.IsVisible = await CheckShow(68);
			FinalTotal.IsVisible = await CheckShow(23);
		}
		/// <summary>
		/// Builds the item table's header row. Each enabled option adds an auto-width column,
		/// places its label in row 0 at the current coluna and advances coluna, so the order of the
		/// checks below fixes the left-to-right column order and disabled options leave no gap. For
		/// example, with options 15, 16 and 47 on, 111 off and qtdeGrade 2, Código lands in column
		/// 0, Produto in 1, Qtde in 2 and Tamanhos in 3, leaving coluna at 4.
		/// </summary>
		private async void MontaColunas()
		{
			// qtdeGrade decides later whether the sizes column follows the quantity column, so it
			// has to be set before the checks run.
			qtdeGrade = await PreparaGrade();

			

			// All header labels go into this single row.
			int linha = 0;
			#region Definir Labels
			// The labels are created fresh on each call, and only those whose option is enabled
			// are added to the grid.
			MyLabel locaEstoque = new MyLabel(true);
			locaEstoque.Valor = "Loc. no Estoque";
			MyLabel codigo = new MyLabel(true);
			codigo.Valor = "Código";
			MyLabel produto = new MyLabel(true);
			produto.Valor = "Produto";
			MyLabel ObsPedido = new MyLabel(true);
			ObsPedido.Valor = "Obs do Item";
			MyLabel codbar = new MyLabel(true);
			codbar.Valor = "Cód. Barras";
			MyLabel medida = new MyLabel(true);
			medida.Valor = "Medida";
			MyLabel industria = new MyLabel(true);
			industria.Valor = "Indústria";
			MyLabel precoEmb = new MyLabel(true);
			precoEmb.Valor = "Preco/Emb";
			MyLabel marca = new MyLabel(true);
			marca.Valor = "Marca";
			MyLabel codorig = new MyLabel(true);
			codorig.Valor = "Cód. Original";
			MyLabel cor = new MyLabel(true);
			cor.Valor = "Cor";
			MyLabel embun = new MyLabel(true);
			embun.Valor = "Emb/Un";
			MyLabel Embalagem = new MyLabel(true);
			Embalagem.Valor = "Embalagem";
			MyLabel ncm = new MyLabel(true);
			ncm.Valor = "NCM";
			MyLabel modelo = new MyLabel(true);
			modelo.Valor = "Modelo";
			MyLabel categoria = new MyLabel(true);
			categoria.Valor = "Categoria";
			MyLabel qtde = new MyLabel(true);
			qtde.Valor = "Qtde";
			MyLabel tabPrecoItem = new MyLabel(true);
			tabPrecoItem.Valor = "Tabela de Preço";
			MyLabel tamanho = new MyLabel(true);
			tamanho.Valor = "Tamanhos";
			MyLabel us = new MyLabel(true);
			us.Valor = "US$";
			MyLabel preco = new MyLabel(true);
			preco.Valor = "R$ Unit Tabela";
			MyLabel precoImposto = new MyLabel(true);
			precoImposto.Valor = "R$ Unit c / imp";
			MyLabel precoTabela = new MyLabel(true);
			// Option 83 selects the dollar caption. Otherwise the caption is R$ Tabela, whether or
			// not option 84 is on. These lookups run even when option 50 later leaves this column
			// out.
			if ((await Config.MostrarOpcao(83)).Equals("checked"))
			{
				precoTabela.Valor = "US$ Tabela";
			}
			else if ((await Config.MostrarOpcao(84)).Equals("checked"))
			{
				precoTabela.Valor = "R$ Tabela";
			}
			else
			{
				precoTabela.Valor = "R$ Tabela";
			}
			MyLabel ipi = new MyLabel(true);
			ipi.Valor = "IPI %";
			MyLabel ipiReais = new MyLabel(true);
			ipiReais.Valor = "IPI R$";
			MyLabel st = new MyLabel(true);
			st.Valor = "ST %";
			MyLabel stReais = new MyLabel(true);
			stReais.Valor = "ST R$";
			MyLabel peso = new MyLabel(true);
			peso.Valor = "Peso (KG)";
			MyLabel descontoAplicado = new MyLabel(true);
			descontoAplicado.Valor = "Desc. % Aplicado";
			MyLabel desconto = new MyLabel(true);
			desconto.Valor = "Desconto R$ Unit.";
			MyLabel dolar = new MyLabel(true);
			dolar.Valor = "US$ Total";
			MyLabel totalDolar = new MyLabel(true);
			totalDolar.Valor = "US$ Total c/ impostos";
			MyLabel total = new MyLabel(true);
			total.Valor = "R$ Total";
			MyLabel totalImposto = new MyLabel(true);
			totalImposto.Valor = "R$ Total c/ impostos";

			#endregion
			// Clearing the children and resetting coluna lets each call start placing labels from
			// column 0.
			GridItems.Children.Clear();
			coluna = 0;
			// When option 123 is enabled, the stock location column comes first.
			if(await CheckShow(123))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(locaEstoque, coluna, linha);
				coluna++;
			}
			if (await CheckShow(15))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(codigo, coluna, linha);
				coluna++;
			}
			if (await CheckShow(16))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(produto, coluna, linha);
				coluna++;
				// The item note column is considered only when option 16 is on, and it sits
				// directly after the product column.
				if(await CheckShow(111))
				{
					GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
					GridItems.Children.Add(ObsPedido, coluna, linha);
					coluna++;
				}
			}
			if (await CheckShow(57))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(codbar, coluna, linha);
				coluna++;
			}
			if (await CheckShow(106))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(medida, coluna, linha);
				coluna++;
			}
			if (await CheckShow(90))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(industria, coluna, linha);
				coluna++;
			}
			if (await CheckShow(124))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(precoEmb, coluna, linha);
				coluna++;
			}
			if (await CheckShow(99))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(marca, coluna, linha);
				coluna++;
			}
			if (await CheckShow(100))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(codorig, coluna, linha);
				coluna++;
			}
			if (await CheckShow(17))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(cor, coluna, linha);
				coluna++;
			}
			if (await CheckShow(71))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(embun, coluna, linha);
				coluna++;
			}

			if (await CheckShow(122))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(Embalagem, coluna, linha);
				coluna++;
			}
			if (await CheckShow(107)) 
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(ncm, coluna, linha);
				coluna++;
			}
			if (await CheckShow(108))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(modelo, coluna, linha);
				coluna++;
			}
			if (await CheckShow(130))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(categoria, coluna, linha);
				coluna++;
			}
			if(await CheckShow(47))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(qtde, coluna, linha);
				coluna++;
				// The sizes column follows quantity only when option 47 is on and PreparaGrade
				// returned a count above zero.
				if(qtdeGrade > 0)
				{
					GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
					GridItems.Children.Add(tamanho, coluna, linha);
					coluna++;
				}
			}
			if (await CheckShow(126))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(tabPrecoItem, coluna, linha);
				coluna++;
			}
			if (await CheckShow(78))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(us, coluna, linha);
				coluna++;
			}
			if (await CheckShow(48))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(preco, coluna, linha);
				coluna++;
			}
			if (await CheckShow(49))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(precoImposto, coluna, linha);
				coluna++;
			}
			if (await CheckShow(50))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(precoTabela, coluna, linha);
				coluna++;
			}
			if (await CheckShow(52))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(ipi, coluna, linha);
				coluna++;
			}
			if (await CheckShow(53))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(ipiReais, coluna, linha);
				coluna++;
			}
			if (await CheckShow(54))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(st, coluna, linha);
				coluna++;
			}
			if (await CheckShow(55))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(stReais, coluna, linha);
				coluna++;
			}
			if (await CheckShow(56))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(peso, coluna, linha);
				coluna++;
			}
			if (await CheckShow(92))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(descontoAplicado, coluna, linha);
				coluna++;
			}
			if (await CheckShow(113))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(desconto, coluna, linha);
				coluna++;
			}
			if (await CheckShow(80))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(dolar, coluna, linha);
				coluna++;
			}
			if (await CheckShow(81))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(totalDolar, coluna, linha);
				coluna++;
			}
			// The real totals are checked after the dollar columns, so with every option on, the
			// real total with taxes is the rightmost column.
			if (await CheckShow(51))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(total, coluna, linha);
				coluna++;
			}
			if (await CheckShow(75))
			{
				GridItems.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				GridItems.Children.Add(totalImposto, coluna, linha);
				coluna++;
			}

		}
		/// <summary>
		/// Advances coluna by one for each ChildAdded event it receives.
		/// </summary>
		private void GridItems_ChildAdded1(object sender, ElementEventArgs e)
		{
			coluna++;
		}
		/// <summary>
		/// Returns true only when the option's value equals "checked" exactly. Any other text,
		/// including a different letter case, yields false. Each call awaits a new
		/// Config.MostrarOpcao call.
		/// </summary>
		private async Task<bool> CheckShow(int id)
		{
			return (await Config.MostrarOpcao(id)).Equals("checked");
		}
		/// <summary>
		/// Only shows the Aguarde loading dialog for about 10 ms, then closes it when the using
		/// block disposes it. No settings are changed here.
		/// </summary>
		private async void TbiConfig_Clicked(object sender, EventArgs e)
		{
			using (Acr.UserDialogs.UserDialogs.Instance.Loading("Aguarde"))
			{
				await Task.Delay(10);
			}
		}
		/// <summary>
		/// Returning true marks the back press as handled, so Xamarin.Forms does not pop this page.
		/// Leaving the page has to go through other navigation.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}
		/// <summary>
		/// Shares the order as a PDF, then locks the order and marks it sent, in that order.
		/// </summary>
		private async void CompartilharCmd(object sender, EventArgs e)
		{
			// A tap that arrives while a previous share is still running returns at once, so the
			// PDF is not built and the order is not locked a second time.
			if (CheckinClickedCompartilhar)
			{
				return;
			}
			CheckinClickedCompartilhar = true;
			// Every share stores a new PDF instance in the pdf field.
			pdf = new PDF();
			using (Acr.UserDialogs.UserDialogs.Instance.Loading("Aguarde"))
			{
				// The short delay yields so the loading dialog can render before the sharing work
				// starts.
				await Task.Delay(10);
				pdf.CompartilharPDF(PediId, Tipo, cliente);
				// BloquearPedido is awaited, so the lock completes before MarcarEnviado runs, and
				// both happen while the dialog is still shown.
				await BloquearPedido();
				MarcarEnviado();
			}
			// Clearing the flag lets the next tap share again once the dialog has closed.
			CheckinClickedCompartilhar = false;
		}
	}
}

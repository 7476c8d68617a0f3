/*
 * Builds a page that shows one order in three collapsible groups of caption/value label pairs. The
 * constructor loads the order's data into four helper objects using the order id. It then creates
 * the XAML controls and has CarregarGrupo, CarregarGrupo1 and CarregarGrupo2 fill layMain,
 * layMain1 and layMain2 from those objects. Each group has its own Direction string, frame and
 * click handler, which hides or shows the group's content and swaps the button icon. ConvertValor
 * and ConvertData turn the raw string values into display text.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;

namespace IxlaVo.Modulo.DashBoardPedido
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GruposPedidos : YsPage
	{
		/// <summary>
		/// Order id from the constructor argument. Every loading call in the constructor receives
		/// this id or the argument itself.
		/// </summary>
		public int Pedi_id { get; set; }
		private double height;
		/// <summary>
		/// "Down" means the first group is expanded and "Up" means it is collapsed. Direction1 and
		/// Direction2 track the second and third groups separately, so each group toggles on its
		/// own.
		/// </summary>
		private string Direction = "Down";
		private string Direction1 = "Down";
		private string Direction2 = "Down";
		ImageSource IconUp;
		ImageSource IconDown;
		/// <summary>
		/// Main source for the Totais, Detalhes and Outros groups. Its properties are read only
		/// after carregarInformacoes has run in the constructor.
		/// </summary>
		public Classes.InformacoesPedido info = new Classes.InformacoesPedido();
		public Classes.Preco preco = new Classes.Preco();
		public Classes.Transportadora transp = new Classes.Transportadora();
		public Classes.Pedido Pedido = new Classes.Pedido();

		public GruposPedidos(int pedi_id)
		{
			
			Pedi_id = pedi_id;
			Pedido.CarreagarPedido(Pedi_id);

			info.carregarInformacoes(Pedi_id);
		    preco.PopularMetaAnualVendedor(Pedi_id);
			
   
			// Must run before the CarregarGrupo calls, because they write to lblTitulo and the
			// layMain containers that this call creates from the XAML.
			InitializeComponent();

		   

			transp.BuscarTransportadoraPedido(pedi_id);

			// These calls must come after all the loading calls above, since they only read
			// properties that those calls have already filled.
			CarregarGrupo();
			CarregarGrupo1();
			CarregarGrupo2();


		}

		public string Titulo
		{
			set { lblTitulo.Text = value; }
			get { return lblTitulo.Text; }
		}

		/// <summary>
		/// Returns the live child collection of layMain, so adding to Campos places a view directly
		/// on the page.
		/// </summary>
		public IList<View> Campos
		{
			get { return layMain.Children; }
		}
	

		public string Titulo1
		{
			set { lblTitulo1.Text = value; }
			get { return lblTitulo1.Text; }
		}

		public IList<View> Campos1
		{
			get { return layMain1.Children; }
		}
	

		public string Titulo2
		{
			set { lblTitulo2.Text = value; }
			get { return lblTitulo2.Text; }
		}
	

		public IList<View> Campos2
		{
			get { return layMain2.Children; }
		}

		public void CarregarGrupo()
		{
			Titulo = "Totais";

			var lay = new StackLayout();

			var lblValor = new Label();
			var lblValorText = new Label();
			lblValor.Text = "Valor";
			lblValor.FontSize = 10;
			// Every monetary value goes through ConvertValor, so an empty value shows "--" and
			// text that does not parse is shown unchanged.
			lblValorText.Text = ConvertValor(Pedido.Total);

			var lblVimposto = new Label();
			var lblVimpostoText = new Label();
			lblVimposto.Text = "Valor com imposto";
			lblVimposto.FontSize = 10;
			lblVimpostoText.Text = ConvertValor(Pedido.TotalImposto);

			var lblVFrete = new Label();
			var lblVFreteText = new Label();
			lblVFrete.Text = "Valor do frete";
			lblVFrete.FontSize = 10;
			lblVFreteText.Text = ConvertValor(preco.ValorFrete);

			var lblAcrescimo = new Label();
			var lblAcrescimoText = new Label();
			lblAcrescimo.Text = "Acréscimo";
			lblAcrescimo.FontSize = 10;
			lblAcrescimoText.Text = ConvertValor(info.Acrescimo);

			var lblDesconto = new Label();
			var lblDescontoText = new Label();
			lblDesconto.Text = "Desconto";
			lblDesconto.FontSize = 10;
			lblDescontoText.Text = ConvertValor(info.Desconto);

			var lblDescontoEnca = new Label();
			var lblDescontoEncaText = new Label();
			lblDescontoEnca.Text = "Desconto Encadeado";
			lblDescontoEnca.FontSize = 10;
			// Turns '#' separators into '+' and drops one trailing separator. For example, "10#5#"
			// becomes "10+5+" and then "10+5".
			var teste = info.DescontoEncadeado.ToString().Replace("#", "+");
			// The emptiness check comes first because Substring(Length-1) on an empty string would
			// throw.
			if (!string.IsNullOrEmpty(teste) && teste.Substring(teste.Length-1) == "+")
			{
				teste = teste.Remove(teste.Length - 1);
			}
			lblDescontoEncaText.Text = teste;

			var lblFormaPg = new Label();
			var lblFormaPgText = new Label();
			lblFormaPg.Text = "Forma de Pagamento";
			lblFormaPg.FontSize = 10;
			lblFormaPgText.Text = info.CondicaoPagamaento;




			lay.Children.Add(lblValor);
			lay.Children.Add(lblValorText);
			lay.Children.Add(lblVimposto);
			lay.Children.Add(lblVimpostoText);
			lay.Children.Add(lblVFrete);
			lay.Children.Add(lblVFreteText);
			lay.Children.Add(lblAcrescimo);
			lay.Children.Add(lblAcrescimoText);
			lay.Children.Add(lblDesconto);
			lay.Children.Add(lblDescontoText);
			lay.Children.Add(lblDescontoEnca);
			lay.Children.Add(lblDescontoEncaText);
			lay.Children.Add(lblFormaPg);
			lay.Children.Add(lblFormaPgText);


			// The whole stack of pairs is added as a single child, so collapsing layMain hides all
			// of them together.
			Campos.Add(lay);
		}

		/// <summary>
		/// Fills the Detalhes group. The carrier name comes from transp, which the constructor
		/// loads after InitializeComponent but before this call.
		/// </summary>
		public void CarregarGrupo1()
		{
			Titulo1 = "Detalhes";

			var lay = new StackLayout();

			var lblVendedor = new Label();
			var lblVendedorText = new Label();
			lblVendedor.Text = "Vendedor";
			lblVendedor.FontSize = 10;
			lblVendedorText.Text = info.Vendedor;

			var lblComprador = new Label();
			var lblCompradorText = new Label();
			lblComprador.Text = "Comprador";
			lblComprador.FontSize = 10;
			lblCompradorText.Text = info.CompradorNome;

			var lblTransportadora = new Label();
			var lblTransportadoraText = new Label();
			lblTransportadora.Text = "Transportadora";
			lblTransportadora.FontSize = 10;
			lblTransportadoraText.Text = transp.Nome;

			var lblFrete = new Label();
			var lblFreteText = new Label();
			lblFrete.Text = "Tipo de frete";
			lblFrete.FontSize = 10;
			lblFreteText.Text = info.TipoFrete;

			var lblDataEmissao = new Label();
			var lblDataEmissaoText = new Label();
			lblDataEmissao.Text = "Data da Emissão";
			lblDataEmissao.FontSize = 10;
			// ConvertData returns null for an empty date, so the value label stays blank instead
			// of showing "--".
			lblDataEmissaoText.Text = ConvertData(info.DataEmissao);

			var lblDataFatura = new Label();
			var lblDataFaturaText = new Label();
			lblDataFatura.Text = "Data da Fatura";
			lblDataFatura.FontSize = 10;
			lblDataFaturaText.Text = ConvertData(info.DataFatura);

			lay.Children.Add(lblVendedor);
			lay.Children.Add(lblVendedorText);
			lay.Children.Add(lblComprador);
			lay.Children.Add(lblCompradorText);
			lay.Children.Add(lblTransportadora);
			lay.Children.Add(lblTransportadoraText);
			lay.Children.Add(lblFrete);
			lay.Children.Add(lblFreteText);
			lay.Children.Add(lblDataEmissao);
			lay.Children.Add(lblDataEmissaoText);
			lay.Children.Add(lblDataFatura);
			lay.Children.Add(lblDataFaturaText);


			Campos1.Add(lay);
		}

		/// <summary>
		/// Fills the Outros group. Unlike the first group, these values are shown as stored, with
		/// no currency or date formatting.
		/// </summary>
		public void CarregarGrupo2()
		{
			Titulo2 = "Outros";

			var lay = new StackLayout();

			var lblEndEntrega = new Label();
			var lblEndEntregaText = new Label();
			lblEndEntrega.Text = "Endereço de Entrega";
			lblEndEntrega.FontSize = 10;
			lblEndEntregaText.Text = info.EnderecoEntrega;

			var lblEndCombranca = new Label();
			var lblEndCombrancaText = new Label();
			lblEndCombranca.Text = "Endereço de Cobrança";
			lblEndCombranca.FontSize = 10;
			lblEndCombrancaText.Text = info.EnderecoCombranca;

			var lblEnd = new Label();
			var lblEndText = new Label();
			lblEnd.Text = "Endereço do Cliente";
			lblEnd.FontSize = 10;
			lblEndText.Text = info.Endereco;

			var lblCotacao = new Label();
			var lblCotacaoText = new Label();
			lblCotacao.Text = "Cotação do Dolar";
			lblCotacao.FontSize = 10;
			lblCotacaoText.Text = info.CotacaoDolar;

			var lblObs = new Label();
			var lblObsText = new Label();
			lblObs.Text = "Observação";
			lblObs.FontSize = 10;
			lblObsText.Text = info.Observacao;


			var lblObsPri = new Label();
			var lblObsPriText = new Label();
			lblObsPri.Text = "Observação Privada";
			lblObsPri.FontSize = 10;
			lblObsPriText.Text = info.ObservacaoPrivada;

			var lblOrdemC = new Label();
			var lblOrdemCText = new Label();
			lblOrdemC.Text = "Ordem de Compra";
			lblOrdemC.FontSize = 10;
			lblOrdemCText.Text = info.OrdemCompra;

			var lblNumRepr= new Label();
			var lblNumReprText = new Label();
			lblNumRepr.Text = "Número Representada";
			lblNumRepr.FontSize = 10;
			lblNumReprText.Text = info.NumeroRepresentada;

			lay.Children.Add(lblEndEntrega);
			lay.Children.Add(lblEndEntregaText);
			lay.Children.Add(lblEndCombranca);
			lay.Children.Add(lblEndCombrancaText);
			lay.Children.Add(lblEnd);
			lay.Children.Add(lblEndText);
			lay.Children.Add(lblCotacao);
			lay.Children.Add(lblCotacaoText);
			lay.Children.Add(lblObs);
			lay.Children.Add(lblObsText);
			lay.Children.Add(lblObsPri);
			lay.Children.Add(lblObsPriText);
			lay.Children.Add(lblOrdemC);
			lay.Children.Add(lblOrdemCText);
			lay.Children.Add(lblNumRepr);
			lay.Children.Add(lblNumReprText);


			Campos2.Add(lay);
		}

		private void YsGroup_Clicked(object sender, EventArgs e)
		{
			var btn = sender as RalviLor;
			// When expanded, this hides the content and pins the frame to 40 so only the header
			// row stays visible. The icon changes to SortDown to show the group can be reopened.
			if (Direction == "Down")
			{
				Direction = "Up";
				layMain.IsVisible = false;
				frame.HeightRequest = 40;
				// Looks up the icon by field name through reflection and passes the field's string
				// value to FontAwesome.Get in black at size 20. If the field's value is null, the
				// icon stays as it was.
				var obj = typeof(FontAwesome).GetField($"SortDown").GetValue(null);
				if (obj != null)
					btn.ImageSource = DraroVio.UI.FontAwesome.Get(obj.ToString(), Color.Black, 20);
			}
			else
			{
				Direction = "Down";
				layMain.IsVisible = true;
				// -1 is the Xamarin.Forms default "no request" value, so the frame sizes to its
				// content again once layMain is visible.
				frame.HeightRequest = -1;
				var objs = typeof(FontAwesome).GetField($"SortUp").GetValue(null);
				if (objs != null)
					btn.ImageSource = DraroVio.UI.FontAwesome.Get(objs.ToString(), Color.Black, 20);

			}
		}
		/// <summary>
		/// Same toggle as YsGroup_Clicked, but it drives Direction1, layMain1 and frame1 for the
		/// Detalhes group.
		/// </summary>
		private void btnCollapse1_Clicked(object sender, EventArgs e)
		{
			var btn = sender as RalviLor;
			if (Direction1 == "Down")
			{
				Direction1 = "Up";
				layMain1.IsVisible = false;
				frame1.HeightRequest = 40;
				var obj = typeof(FontAwesome).GetField($"SortDown").GetValue(null);
				if (obj != null)
					btn.ImageSource = DraroVio.UI.FontAwesome.Get(obj.ToString(), Color.Black, 20);
			}
			else
			{
				Direction1 = "Down";
				layMain1.IsVisible = true;
				frame1.HeightRequest = -1;
				var objs = typeof(FontAwesome).GetField($"SortUp").GetValue(null);
				if (objs != null)
					btn.ImageSource = DraroVio.UI.FontAwesome.Get(objs.ToString(), Color.Black, 20);

			}
		}
		/// <summary>
		/// Same toggle for the Outros group, using Direction2, layMain2 and frame2.
		/// </summary>
		private void btnCollapse2_Clicked(object sender, EventArgs e)
		{
			var btn = sender as RalviLor;
			if (Direction2 == "Down")
			{
				Direction2 = "Up";
				layMain2.IsVisible = false;
				frame2.HeightRequest = 40;
				var obj = typeof(FontAwesome).GetField($"SortDown").GetValue(null);
				if (obj != null)
					btn.ImageSource = DraroVio.UI.FontAwesome.Get(obj.ToString(), Color.Black, 20);
			}
			else
			{
				Direction2 = "Down";
				layMain2.IsVisible = true;
				frame2.HeightRequest = -1;
				var objs = typeof(FontAwesome).GetField($"SortUp").GetValue(null);
				if (objs != null)
					btn.ImageSource = DraroVio.UI.FontAwesome.Get(objs.ToString(), Color.Black, 20);

			}
		}
		/// <summary>
		/// Formats a monetary string. Null or empty input returns "--". Otherwise the value is
		/// parsed with the current culture and formatted as currency, so "1234.5" under en-US gives
		/// "$1,234.50". Text that does not parse is returned as is, through the catch.
		/// </summary>
		public string ConvertValor(string Valor)
		{
			if (string.IsNullOrEmpty(Valor))
			{
				return "--";
			}

			try
			{
				var resultInteger = Convert.ToDouble(Valor);
				return resultInteger.ToString("C");
			}
			catch (Exception)
			{
				return Valor;
			}
		}

		/// <summary>
		/// Parses the text with the current culture and returns it as day/month/year. Empty input
		/// returns null. Parse failures are not caught here, unlike in ConvertValor.
		/// </summary>
		public string ConvertData(string Data)
		{
			if (!string.IsNullOrEmpty(Data))
			{
				return Convert.ToDateTime(Data).ToString("dd/MM/yyyy");
			}
			return null;
		}




	}
}

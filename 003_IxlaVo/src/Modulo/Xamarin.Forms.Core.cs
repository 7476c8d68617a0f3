/*
 * Builds the dashboard page in code. It creates a header, module shortcut cards, a latest-sales
 * list with an empty-state panel, and five hidden charts bound to PieSeriesData1–5, all scrolling
 * beneath a floating new-sale button.
 */
using System;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using XF.Material.Forms.UI;
using DraroVio.UI;

namespace IxlaVo.Modulo
{
    public partial class Dashboard : YsPage
    {
        private Image logoVitrine, imgNenhumaVenda;
        private StackLayout Botoes, layNenhumItem, Charts;
        private Grid gridbotoes;
        private YsMaterialCard agendaButton, pedidoButton, produtoButton, clienteButton;
        private RalviLor BtnAgenda, BtnPedidos, btnProdutos, btnCliente, btnNovaVenda;
        private MaterialCard frmUltimasVendas;
        private YsListView lstUltimasVendas;
        private SfChart Chart1, Chart2, Chart3, Chart4, Chart5;
        private ColumnSeries pieSeries1;
        private PieSeries pieSeries2, pieSeries3, pieSeries4, pieSeries5;
        private Label nomeSV;

        /// <summary>
        /// Colors resolve from the page's resources first, then fall back to the application's
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            Color CorDoRecurso(string chave)
            {
                if (Resources.TryGetValue(chave, out var valor))
                    return (Color)valor;
                return (Color)Application.Current.Resources[chave];
            }

            YsMaterialCard CriarCartao(double altura, float raio)
            {
                var cartao = new YsMaterialCard();
                cartao.HasShadow = false;
                cartao.Margin = new Thickness(5);
                cartao.Padding = new Thickness(10);
                cartao.Elevation = 1;
                cartao.HeightRequest = altura;
                cartao.BackgroundColor = Color.White;
                cartao.CornerRadius = raio;
                return cartao;
            }

            RalviLor CriarBotaoIcone(string icone, double tamanho, EventHandler clique)
            {
                var botao = new RalviLor();
                botao.HorizontalOptions = LayoutOptions.Fill;
                botao.Margin = new Thickness(0);
                botao.VerticalOptions = LayoutOptions.CenterAndExpand;
                botao.IconeTamanho = tamanho;
                botao.Tipo = RalviLorTipo.Outline;
                botao.Clicked += clique;
                botao.Padding = new Thickness(0);
                botao.Text = "";
                botao.Icone = icone;
                botao.TextColor = CorDoRecurso("CorPrimaria");
                return botao;
            }

            RalviLor CriarBotaoTexto(string texto, EventHandler clique, bool fontePequena)
            {
                var botao = new RalviLor();
                botao.HorizontalOptions = LayoutOptions.Fill;
                botao.Margin = new Thickness(0);
                botao.VerticalOptions = LayoutOptions.CenterAndExpand;
                botao.Clicked += clique;
                botao.Tipo = RalviLorTipo.Outline;
                if (fontePequena)
                    botao.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
                botao.Text = texto;
                botao.TextColor = CorDoRecurso("CorPrimaria");
                return botao;
            }

            void ConfigurarGrafico(SfChart grafico)
            {
                grafico.HorizontalOptions = LayoutOptions.FillAndExpand;
                grafico.VerticalOptions = LayoutOptions.FillAndExpand;
                grafico.Title = new ChartTitle
                {
                    Text = "",
                    TextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                grafico.ChartBehaviors.Add(new ChartTooltipBehavior());
            }

            ChartLegend CriarLegendaPizza()
            {
                return new ChartLegend
                {
                    IconHeight = 14,
                    IconWidth = 14,
                    OverflowMode = ChartLegendOverflowMode.Wrap,
                    DockPosition = LegendPlacement.Right,
                    ToggleSeriesVisibility = true
                };
            }

            void ConfigurarSeriePizza(PieSeries serie, string caminhoDados)
            {
                serie.EnableAnimation = true;
                serie.ExplodeOnTouch = true;
                serie.SetBinding(ChartSeries.ItemsSourceProperty, caminhoDados);
                serie.XBindingPath = "Name";
                serie.YBindingPath = "Value";
                serie.DataMarkerPosition = CircularSeriesDataMarkerPosition.OutsideExtended;
                serie.ConnectorLinePosition = ConnectorLinePosition.Center;
                serie.ConnectorLineType = ConnectorLineType.Line;
                serie.ExplodeAll = true;
                serie.ColorModel = new ChartColorModel { Palette = ChartColorPalette.Pastel };
                serie.DataMarker = new ChartDataMarker { LabelContent = LabelContent.Percentage };
            }

            YsMaterialCard CriarCartaoGrafico(int linha, string titulo, SfChart grafico)
            {
                var cartao = CriarCartao(350, 8f);
                Grid.SetRow(cartao, linha);
                Grid.SetColumn(cartao, 0);
                var rotulo = new Label
                {
                    Text = titulo,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                cartao.Content = new StackLayout { Children = { rotulo, grafico } };
                return cartao;
            }

            Title = "";

            var layoutRaiz = new AbsoluteLayout();
            layoutRaiz.BackgroundColor = CorDoRecurso("CorFundoPaginas");

            var layoutPrincipal = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(layoutPrincipal, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(layoutPrincipal, AbsoluteLayoutFlags.All);

            var cabecalho = new StackLayout();
            cabecalho.HeightRequest = 120;
            cabecalho.BackgroundColor = CorDoRecurso("CorPrimaria");

            logoVitrine = new Image();
            logoVitrine.HeightRequest = 60;
            logoVitrine.WidthRequest = 200;
            logoVitrine.Source = ImageSource.FromFile("iconeSvVitrine.png");
            logoVitrine.HorizontalOptions = LayoutOptions.CenterAndExpand;
            cabecalho.Children.Add(logoVitrine);
            layoutPrincipal.Children.Add(cabecalho);

            var rolagem = new ScrollView { Margin = new Thickness(0) };
            var conteudo = new StackLayout { Padding = new Thickness(8, 5) };

            Botoes = new StackLayout
            {
                IsVisible = true,
                Margin = new Thickness(0, 25, 0, 0)
            };

            gridbotoes = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            agendaButton = CriarCartao(100, 2f);
            agendaButton.ModuloId = 72;
            agendaButton.AcaoId = 1;
            Grid.SetRow(agendaButton, 0);
            Grid.SetColumn(agendaButton, 0);
            var btnIconeAgenda = CriarBotaoIcone("CalendarStar", 30, BtnAgenda_Clicked);
            BtnAgenda = CriarBotaoTexto("Agenda", BtnAgenda_Clicked, false);
            agendaButton.Content = new StackLayout
            {
                Spacing = 0,
                Children = { btnIconeAgenda, BtnAgenda }
            };
            gridbotoes.Children.Add(agendaButton);

            pedidoButton = CriarCartao(100, 2f);
            pedidoButton.ModuloId = 35;
            Grid.SetRow(pedidoButton, 0);
            Grid.SetColumn(pedidoButton, 1);
            var btnIconePedidos = CriarBotaoIcone("ShoppingBag", 30, BtnPedidos_Clicked);
            BtnPedidos = CriarBotaoTexto("Vendas", BtnPedidos_Clicked, false);
            pedidoButton.Content = new StackLayout
            {
                Spacing = 0,
                Children = { btnIconePedidos, BtnPedidos }
            };
            gridbotoes.Children.Add(pedidoButton);

            produtoButton = CriarCartao(100, 2f);
            Grid.SetRow(produtoButton, 1);
            Grid.SetColumn(produtoButton, 0);
            produtoButton.ModuloId = 31;
            produtoButton.AcaoId = 3;
            btnProdutos = CriarBotaoIcone("CartPlus", 32, BtnProdutos_Clicked);
            var btnNovoProduto = CriarBotaoTexto("Novo Produto", BtnProdutos_Clicked, true);
            produtoButton.Content = new StackLayout
            {
                Spacing = 0,
                Children = { btnProdutos, btnNovoProduto }
            };
            gridbotoes.Children.Add(produtoButton);

            clienteButton = CriarCartao(100, 2f);
            clienteButton.ModuloId = 20008;
            clienteButton.AcaoId = 1;
            Grid.SetRow(clienteButton, 1);
            Grid.SetColumn(clienteButton, 1);
            btnCliente = CriarBotaoIcone("Store", 32, BtnClientes_Clicked);
            var btnVitrines = CriarBotaoTexto("Vitrines", BtnClientes_Clicked, true);
            clienteButton.Content = new StackLayout
            {
                Spacing = 0,
                Children = { btnCliente, btnVitrines }
            };
            gridbotoes.Children.Add(clienteButton);

            Botoes.Children.Add(gridbotoes);

            frmUltimasVendas = new MaterialCard();
            frmUltimasVendas.HasShadow = false;
            frmUltimasVendas.Margin = new Thickness(5, 20, 5, 5);
            frmUltimasVendas.Padding = new Thickness(5);
            frmUltimasVendas.Elevation = 1;
            frmUltimasVendas.HeightRequest = 450;
            frmUltimasVendas.BackgroundColor = Color.White;
            frmUltimasVendas.CornerRadius = 2f;

            var layoutUltimasVendas = new StackLayout { Spacing = 0 };

            var btnUltimasVendas = new RalviLor();
            btnUltimasVendas.HorizontalOptions = LayoutOptions.Start;
            btnUltimasVendas.Text = " Últimas Vendas";
            btnUltimasVendas.Margin = new Thickness(10, 0);
            btnUltimasVendas.VerticalOptions = LayoutOptions.Start;
            btnUltimasVendas.IconeTamanho = 25;
            btnUltimasVendas.Tipo = RalviLorTipo.Outline;
            btnUltimasVendas.Padding = new Thickness(0);
            btnUltimasVendas.Icone = "CartArrowDown";
            btnUltimasVendas.TextColor = CorDoRecurso("CorPrimaria");
            layoutUltimasVendas.Children.Add(btnUltimasVendas);

            lstUltimasVendas = new YsListView();
            lstUltimasVendas.IsVisible = false;
            lstUltimasVendas.SelectionMode = ListViewSelectionMode.None;
            lstUltimasVendas.HorizontalOptions = LayoutOptions.Fill;
            lstUltimasVendas.VerticalOptions = LayoutOptions.Fill;
            lstUltimasVendas.SeparatorVisibility = SeparatorVisibility.Default;
            lstUltimasVendas.HasUnevenRows = true;
            lstUltimasVendas.FlowColumnCount = 1;
            lstUltimasVendas.FlowItemTapped += lstUltimasVendas_FlowItemTapped;
            lstUltimasVendas.Margin = new Thickness(0);

            var carregadorTemplate = new UltimasVendasTemplate();
            carregadorTemplate.root = this;
            var templateUltimasVendas = new DataTemplate(carregadorTemplate.LoadDataTemplate);
            carregadorTemplate.parentValues = new object[]
            {
                templateUltimasVendas, lstUltimasVendas, layoutUltimasVendas, frmUltimasVendas,
                Botoes, conteudo, rolagem, layoutPrincipal, layoutRaiz, this
            };
            lstUltimasVendas.FlowColumnTemplate = templateUltimasVendas;
            layoutUltimasVendas.Children.Add(lstUltimasVendas);

            layNenhumItem = new StackLayout
            {
                Margin = new Thickness(10),
                Spacing = 0,
                IsVisible = false
            };

            imgNenhumaVenda = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            layNenhumItem.Children.Add(imgNenhumaVenda);

            var lblNenhumaVenda = new Label();
            lblNenhumaVenda.Margin = new Thickness(0, 20);
            lblNenhumaVenda.Text = "Nenhuma venda realizada ainda";
            lblNenhumaVenda.FontSize = 20;
            lblNenhumaVenda.TextColor = Color.Silver;
            lblNenhumaVenda.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblNenhumaVenda.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblNenhumaVenda.HorizontalTextAlignment = TextAlignment.Center;
            layNenhumItem.Children.Add(lblNenhumaVenda);

            layoutUltimasVendas.Children.Add(layNenhumItem);
            frmUltimasVendas.Content = layoutUltimasVendas;
            Botoes.Children.Add(frmUltimasVendas);
            conteudo.Children.Add(Botoes);

            Charts = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(0, 40, 0, 0)
            };

            var gridGraficos = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Chart1 = new SfChart();
            ConfigurarGrafico(Chart1);
            Chart1.PrimaryAxis = new CategoryAxis
            {
                EdgeLabelsDrawingMode = EdgeLabelsDrawingMode.Shift,
                LabelPlacement = LabelPlacement.BetweenTicks,
                IsVisible = true,
                ShowMajorGridLines = false
            };
            var eixoValores = new NumericalAxis
            {
                IsVisible = false,
                ShowMajorGridLines = false,
                ShowMinorGridLines = false
            };
            var tituloEixo = new ChartAxisTitle { Text = "Medals" };
            var fonteTituloEixo = new OnPlatform<Font> { iOS = Font.SystemFontOfSize(12) };
            tituloEixo.SetValue(ChartAxisTitle.FontProperty, (Font)fonteTituloEixo);
            var margemTituloEixo = new OnPlatform<Thickness> { Android = new Thickness(0, 0, 10, 0) };
            tituloEixo.SetValue(ChartAxisTitle.MarginProperty, (Thickness)margemTituloEixo);
            eixoValores.Title = tituloEixo;
            Chart1.SecondaryAxis = eixoValores;
            Chart1.Legend = new ChartLegend
            {
                ToggleSeriesVisibility = true,
                DockPosition = LegendPlacement.Bottom,
                IconWidth = 14,
                IconHeight = 14
            };

            pieSeries1 = new ColumnSeries();
            pieSeries1.SetBinding(ChartSeries.ItemsSourceProperty, "PieSeriesData1");
            pieSeries1.XBindingPath = "Name";
            pieSeries1.YBindingPath = "Value";
            pieSeries1.Label = "Período";
            pieSeries1.EnableTooltip = true;
            pieSeries1.EnableAnimation = true;
            pieSeries1.ColorModel = new ChartColorModel { Palette = ChartColorPalette.Natural };
            var marcadorSerie1 = new ChartDataMarker { ShowLabel = false };
            var estiloRotuloMarcador = new DataMarkerLabelStyle { LabelPosition = DataMarkerLabelPosition.Auto };
            var fonteRotuloMarcador = new OnPlatform<Font> { iOS = Font.SystemFontOfSize(12) };
            estiloRotuloMarcador.SetValue(ChartLabelStyle.FontProperty, (Font)fonteRotuloMarcador);
            marcadorSerie1.LabelStyle = estiloRotuloMarcador;
            pieSeries1.DataMarker = marcadorSerie1;
            Chart1.Series.Add(pieSeries1);
            gridGraficos.Children.Add(CriarCartaoGrafico(0, "Vendas X Período", Chart1));

            Chart2 = new SfChart();
            ConfigurarGrafico(Chart2);
            Chart2.Legend = CriarLegendaPizza();
            pieSeries2 = new PieSeries();
            ConfigurarSeriePizza(pieSeries2, "PieSeriesData2");
            Chart2.Series.Add(pieSeries2);
            gridGraficos.Children.Add(CriarCartaoGrafico(1, "Vendas por Vendedor", Chart2));

            Chart3 = new SfChart();
            ConfigurarGrafico(Chart3);
            Chart3.Legend = CriarLegendaPizza();
            pieSeries3 = new PieSeries();
            ConfigurarSeriePizza(pieSeries3, "PieSeriesData3");
            Chart3.Series.Add(pieSeries3);
            gridGraficos.Children.Add(CriarCartaoGrafico(2, "Vendas por Indústria", Chart3));

            Chart4 = new SfChart();
            ConfigurarGrafico(Chart4);
            Chart4.Legend = CriarLegendaPizza();
            pieSeries4 = new PieSeries();
            ConfigurarSeriePizza(pieSeries4, "PieSeriesData4");
            Chart4.Series.Add(pieSeries4);
            gridGraficos.Children.Add(CriarCartaoGrafico(3, "Vendas por Cidade", Chart4));

            Chart5 = new SfChart();
            ConfigurarGrafico(Chart5);
            Chart5.Legend = CriarLegendaPizza();
            pieSeries5 = new PieSeries();
            ConfigurarSeriePizza(pieSeries5, "PieSeriesData5");
            Chart5.Series.Add(pieSeries5);
            gridGraficos.Children.Add(CriarCartaoGrafico(4, "Vendas por Estado", Chart5));

            Charts.Children.Add(gridGraficos);
            conteudo.Children.Add(Charts);

            nomeSV = new Label();
            nomeSV.FontSize = 10;
            nomeSV.HorizontalOptions = LayoutOptions.Center;
            nomeSV.Text = "Empresa Exemplo";
            conteudo.Children.Add(nomeSV);

            rolagem.Content = conteudo;
            layoutPrincipal.Children.Add(rolagem);
            layoutRaiz.Children.Add(layoutPrincipal);

            btnNovaVenda = new RalviLor();
            btnNovaVenda.Clicked += BtnNovaVenda_Clicked;
            btnNovaVenda.BackgroundColor = CorDoRecurso("Success");
            btnNovaVenda.CornerRadius = 8;
            btnNovaVenda.ModuloId = 31;
            btnNovaVenda.AcaoId = 3;
            btnNovaVenda.Icone = "Plus";
            btnNovaVenda.WidthRequest = 220;
            btnNovaVenda.Text = "Nova Postagem";
            btnNovaVenda.IconeTamanho = 25;
            btnNovaVenda.HeightRequest = 60;
            AbsoluteLayout.SetLayoutFlags(btnNovaVenda, AbsoluteLayoutFlags.XProportional);
            AbsoluteLayout.SetLayoutBounds(btnNovaVenda, new Rectangle(0.5, 80, -1, -1));
            layoutRaiz.Children.Add(btnNovaVenda);

            Content = layoutRaiz;
        }
    }
}

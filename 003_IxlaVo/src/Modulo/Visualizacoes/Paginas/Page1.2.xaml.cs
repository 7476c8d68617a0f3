/*
 * Builds this page's whole interface in code: a scrollable vertical stack with an industry picker,
 * two currency options, then header, footer and other-settings sections of checkboxes, text
 * editors and an ordering picker. The fields hold each control once it is created, and all
 * checkboxes share the primary color read from application resources.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI.SyncFusion;
using OblaTra.Client;
using Syncfusion.XForms.Buttons;


namespace IxlaVo.Modulo.Visualizacoes.Paginas
{
    public partial class Page1 : ContentPage
    {
        /// <summary>
        /// These fields stay null until InitializeComponent assigns them, so it must run before
        /// anything reads them.
        /// </summary>
        private YsSFAutoComplete cbbIndustria;
        /// <summary>
        /// This and swUsarDolarReals are the only options that get a StateChanged handler.
        /// </summary>
        private YsCheckBox swUsarDolar;
        private YsCheckBox swUsarDolarReals;
        private Image HeadImg;
        private YsCheckBox swDadosContato;
        private YsCheckBox swLogoEmpresa;
        private YsCheckBox swNomeEmpresa;
        private YsCheckBox swComprador;
        private YsCheckBox swVendedor;
        private YsCheckBox swAcrescimo;
        private YsCheckBox swDesconto;
        private YsCheckBox swCotacao;
        private YsCheckBox swDescontoTotal;
        private YsCheckBox swDescontosAplicados;
        private YsCheckBox swObsPedido;
        private YsCheckBox swPesoLiqTotal;
        private YsCheckBox swPesoTotal;
        private YsCheckBox swQtdeItens;
        private YsCheckBox swTotalST;
        private YsCheckBox swTotalIPI;
        private YsCheckBox swTotalFinalIPI;
        private YsCheckBox swTotalFinalSemIPI;
        private YsCheckBox swTotalTabela;
        private YsCheckBox swTotalUSS;
        private YsCheckBox swFreteTotal;
        private YsCheckBox swVolumeTotal;
        private YsCheckBox swParcelaRecebimento;
        private YsSFTextEditor obsPadrao;
        private YsSFAutoComplete cbbOrdenar;
        private YsSFTextEditor detalheContato;

        /// <summary>
        /// Needs a Color resource keyed "CorPrimaria", or the lookup and cast throw. Children are
        /// added in display order, so reordering the adds reorders the screen.
        /// </summary>
        private void InitializeComponent()
        {
            var corPrimaria = (Color)Application.Current.Resources["CorPrimaria"];

            var conteudo = new StackLayout { Padding = new Thickness(8), Spacing = 15 };

            var tituloIndustria = new StackLayout { Orientation = StackOrientation.Horizontal };
            tituloIndustria.Children.Add(CriarTitulo("Crie seu pedido por indústria"));
            conteudo.Children.Add(tituloIndustria);

            cbbIndustria = new YsSFAutoComplete { Rotulo = "Selecione a Indústria" };
            cbbIndustria.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 0, 0, -15));
            conteudo.Children.Add(cbbIndustria);

            conteudo.Children.Add(new Label
            {
                Padding = new Thickness(0, 0, 0, 10),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = "* Não selecione nenhuma se quiser aplicar para todas."
            });

            swUsarDolar = CriarOpcao("Quero usar Dólar (US$) como preço do produto", corPrimaria);
            swUsarDolar.StateChanged += UsarDolar;
            conteudo.Children.Add(swUsarDolar);

            swUsarDolarReals = CriarOpcao("Quero usar Dólar (US$) mas preço do produto em Real (R$)", corPrimaria);
            swUsarDolarReals.StateChanged += UsarDolarReal;
            conteudo.Children.Add(swUsarDolarReals);

            var cabecalho = CriarSecao();
            HeadImg = new Image();
            cabecalho.Children.Add(HeadImg);
            var tituloCabecalho = CriarTitulo("Cabeçalho do pedido");
            tituloCabecalho.Padding = new Thickness(0, 10, 0, 0);
            cabecalho.Children.Add(tituloCabecalho);
            conteudo.Children.Add(cabecalho);

            swDadosContato = CriarOpcao("Dados para contato", corPrimaria);
            conteudo.Children.Add(swDadosContato);
            swLogoEmpresa = CriarOpcao("Logomarca de sua empresa", corPrimaria);
            conteudo.Children.Add(swLogoEmpresa);
            swNomeEmpresa = CriarOpcao("Nome de sua empresa", corPrimaria);
            conteudo.Children.Add(swNomeEmpresa);

            var rodape = CriarSecao();
            rodape.Children.Add(CriarTitulo("Rodapé do Pedido"));
            conteudo.Children.Add(rodape);

            swComprador = CriarOpcao("Assinatura do Comprador", corPrimaria);
            conteudo.Children.Add(swComprador);
            swVendedor = CriarOpcao("Assinatura do Vendedor", corPrimaria);
            conteudo.Children.Add(swVendedor);
            swAcrescimo = CriarOpcao("Acréscimo", corPrimaria);
            conteudo.Children.Add(swAcrescimo);
            swDesconto = CriarOpcao("Desconto", corPrimaria);
            conteudo.Children.Add(swDesconto);
            swCotacao = CriarOpcao("Cotação do Dólar", corPrimaria);
            conteudo.Children.Add(swCotacao);
            swDescontoTotal = CriarOpcao("Desconto R$ Total", corPrimaria);
            conteudo.Children.Add(swDescontoTotal);
            swDescontosAplicados = CriarOpcao("Descontos Aplicados", corPrimaria);
            conteudo.Children.Add(swDescontosAplicados);
            swObsPedido = CriarOpcao("Observação do Pedido", corPrimaria);
            conteudo.Children.Add(swObsPedido);
            swPesoLiqTotal = CriarOpcao("Peso Líq. Total (Kg)", corPrimaria);
            conteudo.Children.Add(swPesoLiqTotal);
            swPesoTotal = CriarOpcao("Peso Total (Kg)", corPrimaria);
            conteudo.Children.Add(swPesoTotal);
            swQtdeItens = CriarOpcao("Qtde Total Itens", corPrimaria);
            conteudo.Children.Add(swQtdeItens);
            swTotalST = CriarOpcao("Total da ST", corPrimaria);
            conteudo.Children.Add(swTotalST);
            swTotalIPI = CriarOpcao("Total do IPI", corPrimaria);
            conteudo.Children.Add(swTotalIPI);
            swTotalFinalIPI = CriarOpcao("Total Final R$ (com IPI)", corPrimaria);
            conteudo.Children.Add(swTotalFinalIPI);
            swTotalFinalSemIPI = CriarOpcao("Total Final R$ (sem IPI)", corPrimaria);
            conteudo.Children.Add(swTotalFinalSemIPI);
            swTotalTabela = CriarOpcao("Total Tabela (R$)", corPrimaria);
            conteudo.Children.Add(swTotalTabela);
            swTotalUSS = CriarOpcao("Total Itens US$", corPrimaria);
            conteudo.Children.Add(swTotalUSS);
            swFreteTotal = CriarOpcao("Valor do Frete", corPrimaria);
            conteudo.Children.Add(swFreteTotal);
            swVolumeTotal = CriarOpcao("Volume Total", corPrimaria);
            conteudo.Children.Add(swVolumeTotal);
            swParcelaRecebimento = CriarOpcao("Parcelas de recebimento", corPrimaria);
            conteudo.Children.Add(swParcelaRecebimento);

            var outras = CriarSecao();
            outras.Children.Add(CriarTitulo("Outras Configurações"));
            conteudo.Children.Add(outras);

            obsPadrao = new YsSFTextEditor { WidthRequest = 150 };
            ((YsSFTextBox)obsPadrao).Rotulo = "Observação Padrão";
            conteudo.Children.Add(obsPadrao);

            cbbOrdenar = new YsSFAutoComplete { Rotulo = "Ordenar itens do pedido", WidthRequest = 250 };
            conteudo.Children.Add(cbbOrdenar);

            detalheContato = new YsSFTextEditor { WidthRequest = 150 };
            ((YsSFTextBox)detalheContato).Rotulo = "Detalhes para contato";
            conteudo.Children.Add(detalheContato);

            var rolagem = new ScrollView { Content = conteudo };
            var raiz = new StackLayout();
            raiz.Children.Add(rolagem);

            NavigationPage.SetHasNavigationBar(this, false);
            Content = raiz;
        }

        /// <summary>
        /// Horizontal row with 5 units of top padding, used as each section heading's container.
        /// </summary>
        private static StackLayout CriarSecao()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 5, 0, 0)
            };
        }

        private static Label CriarTitulo(string texto)
        {
            return new Label
            {
                Text = texto,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 5)
            };
        }

        /// <summary>
        /// Using the same color for checked and unchecked keeps the box in the primary color in
        /// both states.
        /// </summary>
        private static YsCheckBox CriarOpcao(string rotulo, Color cor)
        {
            var opcao = new YsCheckBox { Rotulo = rotulo };
            opcao.CheckedColor = cor;
            opcao.UncheckedColor = cor;
            return opcao;
        }
    }
}

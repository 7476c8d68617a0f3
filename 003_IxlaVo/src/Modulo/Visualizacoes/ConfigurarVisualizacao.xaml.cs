using Acr.UserDialogs;
using IxlaVo.Modulo.Visualizacoes.Paginas;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
 
namespace IxlaVo.Modulo.Visualizacoes
{
    // SVA-745 - Personalizar Pedido
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurarVisualizacao : YsTabbedPage
    {
        #region Atributos / Propriedades
 
        private bool insert = false;
        /// <summary>
        /// Each page gets this value as a copy when created, which is 0. Later updates from Page1
        /// change only this field, and GetContId returns the current value.
        /// </summary>
        private int ContId = 0;
 
        private DraroVio.Dados.SQLite.Data dados;
        /// <summary>
        /// A single instance shared by all four pages, so an edit in one tab is visible to the
        /// others.
        /// </summary>
        private PedidoLayout Config = new PedidoLayout(0);
 
        public Page3 page3;
        public Page1 page1;
        public Page2 page2;
        public Page4 page4;
 
        private string Tipo;
        private int PediId;
 
        #endregion
 
        #region Construtores
 
        /// <summary>
        /// pediId defaults to 0 and is used both in Config and for the reload after saving.
        /// </summary>
        public ConfigurarVisualizacao(string _Tipo, int pediId = 0)
        {
            Tipo = _Tipo;
            PediId = pediId;
 
            InitializeComponent();
 
            // Definindo a cor da bar
            this.BarBackgroundColor = Color.White;
 
            //Define a cor da Seleção do Menu
            this.SelectedTabColor = (Color)Application.Current.Resources["CorPrimaria"];
            this.UnselectedTabColor = Color.FromHex("#ABD3CE");
 
            // embaixo garantimos que as abas sempre ficarão na parte de baixo no Android
            this.On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
 
            //Define o título de acordo com o tipo da página selecionada
            if (Tipo.Equals("Orçamento"))
            {
                this.Title = "Personalização de Orçamento";
            }
            else
            {
                this.Title = "Personalização de Pedido";
            }
 
            // embaixo Definimos o título do botão de volta
            // quando o usuário for para o próximo StackLayout
            NavigationPage.SetBackButtonTitle(this, string.Empty);
 
            dados = new DraroVio.Dados.SQLite.Data();
 
            // Botão principal, que vai salvar a página ao clicar
            ToolbarItem btEnviar = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                Text = "Salvar",
                IconImageSource = FontAwesome.Get("\uF0C7", Color.White)
            };
            btEnviar.Clicked += tbiVoltar_Clicked;
            this.ToolbarItems.Add(btEnviar);
 
            // Must be set before the pages are created, because they receive Config.
            Config.IdPedido = pediId;
 
            //Cria a página principal de personalização (rótulos e controle do layout)
            page1 = new Page1(Config, ContId);
            //Popula a página com as opções
            page1.PopularPage();
            page1.SetContId += Page1_SetContId;
            //evento para sincronizar as páginas
            //caso volte a página aonde mexeu ele popula com a nova config
            page1.AtualizaTodasPaginas += (x, e) =>
            {
                // The handler uses page2 to page4, which are assigned later in the constructor, so
                // the event must not be raised before construction ends.
                page1.Popular();
                page2.Popular();
                page3.Popular();
                page4.Popular();
            };
            //Ícone da página
            var page1Icon = FontAwesome.Get(typeof(FontAwesome).GetField("FileInvoice").GetValue(null).ToString(), Color.White, 20);
            //Cria uma página de navegação para encapsular a página com sua respectiva legenda e ícone
            NavigationPage nav1 = new NavigationPage(page1)
            {
                IconImageSource = page1Icon,
                BarBackgroundColor = (Color)Application.Current.Resources["CorPrimaria"],
                BarTextColor = Color.White
            };
 
            //Página de campos recorrentes (campos que se repetem nos pedidos)
            page2 = new Page2(Config, ContId);
            //Popula a página com as opções
            page2.page = this;
            page2.PopularPage();
            //Ícone da página
            var page2Icon = FontAwesome.Get(typeof(FontAwesome).GetField("FileAlt").GetValue(null).ToString(), Color.White, 20);
            //Cria uma página de navegação para encapsular a página com sua respectiva legenda e ícone
            NavigationPage nav2 = new NavigationPage(page2)
            {
                IconImageSource = page2Icon,
                BarBackgroundColor = (Color)Application.Current.Resources["CorPrimaria"],
                BarTextColor = Color.White
            };
 
            //Página de campo de produtos
            page3 = new Page3(Config, ContId);
            //Popula a página com as opções
            page3.page = this;
            page3.PopularPage();
            //Ícone da página
            var page3Icon = FontAwesome.Get(typeof(FontAwesome).GetField("Boxes").GetValue(null).ToString(), Color.White, 20);
            //Cria uma página de navegação para encapsular a página com sua respectiva legenda e ícone
            NavigationPage nav3 = new NavigationPage(page3)
            {
                IconImageSource = page3Icon,
                BarBackgroundColor = (Color)Application.Current.Resources["CorPrimaria"],
                BarTextColor = Color.White
            };
 
            page4 = new Page4(Config, ContId);
            //Popula a página com as opções
            page4.page = this;
            page4.PopularPage();
            //Ícone da página
            var page4Icon = FontAwesome.Get(typeof(FontAwesome).GetField("TruckLoading").GetValue(null).ToString(), Color.White, 20);
            //Cria uma página de navegação para encapsular a página com sua respectiva legenda e ícone
            NavigationPage nav4 = new NavigationPage(page4)
            {
                IconImageSource = page4Icon,
                BarBackgroundColor = (Color)Application.Current.Resources["CorPrimaria"],
                BarTextColor = Color.White
            };
 
            //Adiciona as páginas no componente
            Children.Add(nav1);
            // Tab order follows the order of adding: labels, recurring fields, products, delivery.
            Children.Add(nav2);
            Children.Add(nav3);
            Children.Add(nav4);
        }
 
        private void Page1_SetContId(object sender, int e)
        {
            ContId = e;
        }
 
        public int GetContId()
        {
            return ContId;
        }
 
        #endregion
 
        #region Metodos
 
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back button as handled, so on Android leaving this
            // screen goes through Save, which pops the page.
            return true;
        }
        #endregion
        #region Eventos
 
        /// <summary>
        /// Default arguments let this run with no sender or args, though it is wired only as the
        /// Save toolbar handler.
        /// </summary>
        private async void tbiVoltar_Clicked(object sender = null, EventArgs e = null)
        {
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                // Short yield so the loading dialog can appear before the save work starts.
                await Task.Delay(30);
                //Caso tenha alguma alteração na página ele atualiza o objeto da conf pra fazer a alteração na página seguinte
                if (page1.flag)
                {
                    await page1.Salvar();
                }
                if (page2.flag)
                {
                    await page2.Salvar();
                }
                if (page3.flag)
                {
                    await page3.Salvar();
                }
                if (page4.flag)
                {
                    await page4.Salvar();
                }
 
                // Reloads the layout for this order only after every save has finished, so it
                // reads the stored changes.
                PedidoLayout _Config = new PedidoLayout(PediId);
                await _Config.Init(false);
 
                // The toast stays 2 seconds on iOS and 3 seconds on other platforms.
                UserDialogs.Instance.Toast("Sua configuração foi atualizada.", TimeSpan.FromSeconds(Device.RuntimePlatform == Device.iOS ? 2 : 3));
 
                // The pop happens inside the using block, so the loading dialog closes only after
                // navigation returns.
                await Navigation.PopAsync();
            }
        }
 
        #endregion
    }
}

/*
 * Lists showcases from the Vitrine table mapping, adds a toolbar button that starts a partial
 * sync, and handles a row choice through an action sheet. Editing and product management are
 * offered only to users with the configure permission. Sharing and viewing are offered to
 * everyone. When called without a row, it opens an empty form for a new showcase. Both the edit
 * form and the insert form receive this page as GridPage.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using IxlaVo.RegrasNegocio;
using IxlaVo.YSPages;
using Xamarin.Essentials;
using Xamarin.Forms;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.UI;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Vitrine : SVGridPage
    {
        /// <summary>
        /// The sync button is created in the constructor and added as a primary toolbar item with
        /// priority 0.
        /// </summary>
        ToolbarItem tbiSincronia;
        public Vitrine() : base(TableMapping.Vitrine)
        {
            InitializeComponent();
            // The grid's new button is turned off here, yet MostrarFormPage still opens an insert
            // form when it is called with no row.
            MostrarBotaoNovo = false;
            MensagemNenhumRegistroSubTitulo = "";
            SelecionarItens = false;

            tbiSincronia = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                IconImageSource = DraroVio.UI.FontAwesome.Get("\uF021", Color.White),
            };
            tbiSincronia.Clicked += TbiSincronia_Clicked;
            ToolbarItems.Add(tbiSincronia);
        }

        async void TbiSincronia_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled through the prompt and the navigation, so taps made while
            // the handler runs do not open a second prompt. The null check lets the handler run
            // even if the sender is not a ToolbarItem.
            ToolbarItem tbi = sender as ToolbarItem;
            if (tbi != null)
                tbi.IsEnabled = false;
            // Connectivity is checked before the prompt, so offline users see only a toast and are
            // never asked.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await DisplayAlert(AppInfo.Name, "Deseja fazer uma sincronia?", "Sim", "Não"))
                {
                    using (UserDialogs.Instance.Loading("Preparando Sincronia"))
                    {
                        // The await yields for about 10 ms while the loading dialog is open, then
                        // the Sincronia page is created and pushed. The dialog is disposed only
                        // after PushAsync completes.
                        await Task.Delay(10);
                        await Navigation.PushAsync(new Sincronia { TipoSincronia = TipoSincronia.SincroniaParcial });
                    }
                }
            }
            else
            {
                YsToast.Toast("Sem conexão com a internet, verifique sua conexão", DurationMsgToast.Curta, Acr.UserDialogs.ToastPosition.Top);
            }

            // This line runs on every path that ends without an exception: declined, synced or
            // offline.
            if (tbi != null)
                tbi.IsEnabled = true;
        }


        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
            if (linha != null)
            {
                // The array has six slots for at most four options. Without the permission, cont
                // ends at 2, so the array holds two titles followed by four nulls.
                string[] opcoes = new string[6];
                int cont = 0;

                if (await User.CheckPermission((int)PermissoesAcessoBotoes.GridVitrine_ConfigurarVitrine, User.TipoPermissao.Acessar))
                {
                    opcoes[cont++] = "Editar";
                    opcoes[cont++] = "Gerenciar produtos da Vitrine";
                }

                opcoes[cont++] = "Compartilhar a Vitrine";
                opcoes[cont++] = "Visualizar Vitrine";

                // Cases are matched by exact title text. Cancelar, or any other returned value,
                // matches no case, and nothing happens.
                var acao = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, opcoes);
                switch (acao)
                {
                    case "Editar":
                        var formVitrine = new VitrineForm()
                        {
                            RegistroId = Convert.ToInt32(linha["vitr_id"]),
                            Operacao = DraroVio.UI.Form.FormOperacao.Update,
                            GridPage = this
                        };
                        await Navigation.PushAsync(formVitrine, true);

                        break;

                    case "Gerenciar produtos da Vitrine":
                        // The product page receives the numeric vitr_id and the text of
                        // vitr_nome_url2.
                        var vitrineProdutos = new VitrineProdutos(Convert.ToInt32(linha["vitr_id"].ToString()), linha["vitr_nome_url2"].ToString());
                        await Navigation.PushAsync(vitrineProdutos, true);

                        break;

                    case "Compartilhar a Vitrine":
                        // Sharing sends vitr_nome_url2, while viewing opens vitr_nome_url, so the
                        // two actions read different columns.
                        await Share.RequestAsync(new ShareTextRequest
                        {
                            Title = "Compartilhando Vitrine",
                            Text = $"Conheça e compre nossos produtos através da nossa SV.Vitrine: {linha["vitr_nome_url2"]} \nNão precisa baixar App ou fazer cadastro."
                        });
                        break;

                    case "Visualizar Vitrine":
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            try
                            {
                                await Launcher.OpenAsync("https://" + linha["vitr_nome_url"]);

                            }
                            catch (Exception)
                            {
                                YsToast.Toast("Houve um problema ao abrir a url da vitrine!", DurationMsgToast.Curta, ToastPosition.Top);
                            }
                        }
                        else
                            YsToast.Toast("Não é possível adicionar estoque sem internet, verifique sua conexão!", DurationMsgToast.Curta, ToastPosition.Top);

                        break;
                }
            }
            else
            {
                // With no row, the form opens in Insert mode without a RegistroId.
                var formVitrine = new VitrineForm()
                {
                    Operacao = DraroVio.UI.Form.FormOperacao.Insert,
                    GridPage = this
                };
                await Navigation.PushAsync(formVitrine, true);
            }
        }
    }
}

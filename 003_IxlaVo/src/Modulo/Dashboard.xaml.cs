/*
 * Dashboard page that builds its own toolbar, loads the account's settings and checks whether the
 * local database is outdated. The constructor adds a sync item and a settings item to the toolbar,
 * gives the new-sale button its scale animation and makes the name label bounce when tapped, then
 * starts SetConfiguracoes without awaiting it. SetConfiguracoes copies the settings row and the
 * user type into static MovelReg fields that the rest of the app can read. VerificaForcarSincronia
 * probes two layout tables for a column, and on failure offers a full sync or makes the sync icon
 * blink. The two toolbar handlers disable their item while they wait on dialogs and navigation.
 */
using Acr.UserDialogs;
using DLToolkit.Forms.Controls;
using Rg.Plugins.Popup.Extensions;
using IxlaVo.Classes;
using Syncfusion.SfChart.XForms;
using System;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;
using Color = Xamarin.Forms.Color;
using DraroVio.Logs;
using System.Threading.Tasks;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : YsPage
    {
        Agenda tabbedAgenda;
        CompromissosDia tabbedagenda2;
        Pedidos pedidos;
        /// <summary>
        /// Set when the settings page is pushed, so later clicks on the settings item do nothing;
        /// it is public, so outside code can reset it.
        /// </summary>
        public bool clicado { get; set; }
        /// <summary>
        /// Guards the blink timer in VerificaForcarSincronia so that repeated calls start at most
        /// one timer.
        /// </summary>
        public bool BoteiPraPiscar { get; private set; } = false;
        public string FiltroSelecionado;
        public string tipoVizuAgenda;
        ToolbarItem tbiTest;
        ToolbarItem tbiSincronia;
        private bool agendaPermissao = true;
        private bool pedidoPermissao = true;
        private bool produtopermissao = true;
        private bool clientepermissao = true;
   
        public Dashboard()
        {
            InitializeComponent();
            // Runs as async void and is not awaited, so the constructor finishes and the page can
            // show before MovelReg is filled; its errors are handled inside it.
            SetConfiguracoes();
            tbiSincronia = new ToolbarItem();
            tbiSincronia.Order = ToolbarItemOrder.Primary;
            // Priority 9 here and 10 on the settings item fix the relative order of the two
            // primary toolbar items.
            tbiSincronia.Priority = 9;
            tbiSincronia.IconImageSource = FontAwesome.Get("\uF021", Color.White);
            tbiSincronia.Clicked += TbiSincronia_Clicked;
            this.ToolbarItems.Add(tbiSincronia);

            ToolbarItem tbiConfiguracoes = new ToolbarItem();
            tbiConfiguracoes.Order = ToolbarItemOrder.Primary;
            tbiConfiguracoes.Priority = 10;
            tbiConfiguracoes.IconImageSource = FontAwesome.Get("\uF013", Color.White);
            tbiConfiguracoes.Clicked += TbiConfiguracoes_Clicked;
            this.ToolbarItems.Add(tbiConfiguracoes);
            //Mudança efeito animação novo orçamento
            btnNovaVenda.Animacao = async () =>
            {
                // The button runs this delegate as its animation: it grows to 1.4x in 50 ms,
                // returns to 1x in 30 ms, then waits another 100 ms before the delegate completes.
                await btnNovaVenda.ScaleTo(1.4, 50, Easing.CubicOut);
                await btnNovaVenda.ScaleTo(1, 30, Easing.Linear);
                await Task.Delay(100);
            };

            var guestureRecongnizer = new TapGestureRecognizer();
            guestureRecongnizer.Tapped += async (s, e) =>
            {
                // The handler is attached only to nomeSV, so the sender is that view; it grows to
                // twice its size over 250 ms and shrinks back over 250 ms.
                Label clickedImage = s as Label;
                await clickedImage.ScaleTo(2, 250);
                await clickedImage.ScaleTo(1, 250);
            };
            nomeSV.GestureRecognizers.Add(guestureRecongnizer);

            // Only the macOS, UWP and WPF platforms wrap the legends of the five charts; on other
            // platforms the legends keep the chart's default overflow mode.
            if (Device.RuntimePlatform == Device.macOS || Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.WPF)
            {
                Chart1.Legend.OverflowMode = ChartLegendOverflowMode.Wrap;
                Chart2.Legend.OverflowMode = ChartLegendOverflowMode.Wrap;
                Chart3.Legend.OverflowMode = ChartLegendOverflowMode.Wrap;
                Chart4.Legend.OverflowMode = ChartLegendOverflowMode.Wrap;
                Chart5.Legend.OverflowMode = ChartLegendOverflowMode.Wrap;
            }
        }

        //Back Button pressionado
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the hardware back button cannot pop the
            // dashboard off the stack.
            return true;
        }

        /// <summary>
        /// Verificar e alterar icone da sincronia caso necessite realizar uma Sincronia Manual
        /// </summary>
        /// <returns>retorna se necessita Sincronia Manual</returns>
        private async Task<bool> VerificaForcarSincronia()
        {
            bool forcarSincronia = false;
            using (var dados = new Data())
            {
                try
                {
                    // These queries exist only to test the schema; their results are discarded and
                    // only the exception path matters.
                    dados.Sql = "SELECT flmo_cola_id FROM form_layout_mobile";
                    await dados.GetDataTable();
                    
                    dados.Sql = "SELECT glmo_cola_id FROM grade_layout_mobile";
                    await dados.GetDataTable();
                    
                }
                catch (Exception e)
                {
                    // A failure is taken as an outdated schema only when its message names one of
                    // the probed columns; any other exception is swallowed and the method returns
                    // false.
                    if(e.Message.Contains("flmo_cola_id") || e.Message.Contains("glmo_cola_id"))
                        forcarSincronia = true;
                }
            }
            if (forcarSincronia) {
                if (await DisplayAlert("Atualização " + Xamarin.Essentials.VersionTracking.CurrentVersion, "Identificamos que seu aplicativo está desatualizado e isso irá gerar um mau comportamento. Será necessário realizar uma sincronia completa para atualizar seu aplicativo.", "Vamos lá", "Agora não"))
                {
                    // Accepting pushes a full sync, unlike the partial sync that the toolbar item
                    // starts.
                    Sincronia s = new Sincronia();
                    s.TipoSincronia = TipoSincronia.SincroniaTotal;
                    await Navigation.PushAsync(s);
                }
                else
                {
                    // aux starts even, so the first tick draws the white icon and the second draws
                    // the orange one; the icon then alternates every second.
                    int aux = 2;
                    // Without this check, each refusal would start another timer, and several
                    // timers would flip the same icon.
                    if (!BoteiPraPiscar)
                    {
                        BoteiPraPiscar = true;
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                if (aux % 2 == 0)
                                {
                                    tbiSincronia.IconImageSource = FontAwesome.Get("\uF021", Color.White);
                                }
                                else
                                {
                                    tbiSincronia.IconImageSource = FontAwesome.Get("\uF071", Color.Orange);
                                }
                                aux++;
                                // Returning true keeps the timer running with no end; nothing in
                                // this class stops it.
                                return true;
                            });
                    }
                }
            }
            // Returns true whenever the schema is outdated, even when the user chose to sync.
            return forcarSincronia;
        }

        /// <summary>
        /// Efetua o click no icone da Sincronia
        /// </summary>
        private async void TbiSincronia_Clicked(object sender, EventArgs e)
        {
            var button = sender as ToolbarItem;
            // Disabling the item blocks a second tap while the dialogs and navigation below are
            // awaited.
            if (button != null)
                button.IsEnabled = false;

            // Only full Internet access counts as connected; any other NetworkAccess value leads
            // to the toast.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await DisplayAlert(AppInfo.Name, "Deseja fazer uma sincronia?", "Sim", "Não"))
                {
                    using (UserDialogs.Instance.Loading("Preparando Sincronia"))
                    {
                        // The short delay yields to the UI so the loading dialog can appear before
                        // the sync page is built and pushed.
                        await Task.Delay(10);
                        await Navigation.PushAsync(new Sincronia { TipoSincronia = TipoSincronia.SincroniaParcial });
                    }
                }
            }
            else
            {
                // The offline message is shown at the top of the screen with a duration argument
                // of 4.
                YsToast.Toast("Sem conexão com a internet, verifique sua conexão",4, ToastPosition.Top);
            }

            // The item is enabled again on every path: after navigation, after the user declines,
            // and when offline.
            if (button != null)
                button.IsEnabled = true;
        }
        
        /// <summary>
        /// Click no icone das Configurações
        /// </summary>
        private async void TbiConfiguracoes_Clicked(object sender, EventArgs e)
         {
            var button = sender as ToolbarItem;
            if (button != null)
                button.IsEnabled = false;

            // The loading dialog is disposed only after the push completes, so it covers the page
            // creation.
            using (UserDialogs.Instance.Loading("Aguarde...")){
                await Task.Delay(10);
                if (!clicado)
                {
                    clicado = true;
                    Configuracao configuracaoPage = new Configuracao();
                    await Navigation.PushAsync(configuracaoPage);
                }
            }
            if (button != null)
                button.IsEnabled = true;

        }

        /// <summary>
        /// Setar as configurações
        /// </summary>
        private async void SetConfiguracoes()
        {
            try
            {
                using (var dados = new Data())
                {
                    // Reads one settings row for the logged-in customer; every boolean column
                    // below must be non-null.
                    dados.Sql = @"SELECT clie_ident_clie_nome, clie_prod_inativo, clie_indu_inat, clie_exigir_senha, clie_sinc_abrir, clie_incrementar_embalagem,clie_emitir_sem_estoque,clie_mostra_alerta_estoque,
                            clie_st_com_ipi, clie_msg_produto_adicionado, clie_permitir_item_repetido, clie_mostrar_ultimo_preco, clie_mostrar_preco_bruto,
                            clie_desconto_preco_tabela, clie_emitir_mesma_tabela, clie_mostrar_industrias_relacionadas, clie_emissor_pedido_novo,
                            clie_atualizar_parcelas_pedido, clie_cliente_por_categoria, clie_nao_vender_limite_credito, clie_data_faturamento_pedido, clie_enviar_orcamento_industria, clie_movel_notificacao, clie_nao_emitir_status, clie_bloquear_ao_enviar
                            FROM public.cliente
                            WHERE clie_id=@clie_id  ";
                    dados.AddParameter("@clie_id", UserSession.CustomerID);
                    // A boolean column holding DBNull makes Convert.ToBoolean throw, which jumps
                    // to the catch and leaves MovelReg half filled: fields assigned before the
                    // failing column keep their new values, and the rest keep their old ones.
                    var row = await dados.GetFirstRow();
                    MovelReg.escolhaNomeTipo = Convert.ToInt32(row["clie_ident_clie_nome"]);
                    MovelReg.escolhaBiometria = Convert.ToBoolean(row["clie_exigir_senha"]);
                    MovelReg.escolhaIncrementarEmabalagem = Convert.ToBoolean(row["clie_incrementar_embalagem"]);
                    MovelReg.escolhaSincronia = Convert.ToBoolean(row["clie_sinc_abrir"]);
                    MovelReg.escolhaIndustriaInativa = Convert.ToBoolean(row["clie_indu_inat"]);
                    MovelReg.mostrarProdutoInativo = Convert.ToBoolean(row["clie_prod_inativo"]);
                    MovelReg.calcularSTnoIPIdoProduto = Convert.ToBoolean(row["clie_st_com_ipi"]);
                    MovelReg.mostrarMensagemProdutoJaAdicionado =Convert.ToBoolean(row["clie_msg_produto_adicionado"]);
                    MovelReg.permitirItensRepetido = Convert.ToBoolean(row["clie_permitir_item_repetido"]);
                    MovelReg.mostrarPrecoRecenteProduto = Convert.ToBoolean(row["clie_mostrar_ultimo_preco"]);
                    MovelReg.mostrarPrecoBrutoAdicionar = Convert.ToBoolean(row["clie_mostrar_preco_bruto"]);
                    MovelReg.aplicarDescontoPrecoTabela = Convert.ToBoolean(row["clie_desconto_preco_tabela"]);
                    MovelReg.naoEmitirTabelasDiferentes = Convert.ToBoolean(row["clie_emitir_mesma_tabela"]);
                    MovelReg.mostrarApenasIndustriasRelacionadas = Convert.ToBoolean(row["clie_mostrar_industrias_relacionadas"]);
                    MovelReg.usarNovoEmissorPedido = Convert.ToBoolean(row["clie_emissor_pedido_novo"]);
                    MovelReg.atualizarParcelasPedidos = Convert.ToBoolean(row["clie_atualizar_parcelas_pedido"]);
                    MovelReg.mostrarProdutosCategoriaRelacionada = Convert.ToBoolean(row["clie_cliente_por_categoria"]);
                    MovelReg.naoEmitirPedidoMaiorQCredito = Convert.ToBoolean(row["clie_nao_vender_limite_credito"]);
                    MovelReg.enviarEmailIndustriaOrcamento = Convert.ToBoolean(row["clie_enviar_orcamento_industria"]);
                    MovelReg.copiarDataEmissaoPraFatura = Convert.ToBoolean(row["clie_data_faturamento_pedido"]);
                    MovelReg.mostrarMensagemSemEstoque = Convert.ToBoolean(row["clie_mostra_alerta_estoque"]);
                    MovelReg.emitirPedidoProdutoSemEstoque = Convert.ToBoolean(row["clie_emitir_sem_estoque"]);
                    // Only the two text columns map DBNull to an empty string, so they may be null
                    // in the database.
                    MovelReg.emailSincronia =  Convert.ToString(row["clie_movel_notificacao"] is DBNull ? string.Empty: row["clie_movel_notificacao"]);
                    MovelReg.naoEmitirPedidoClienteStatus = Convert.ToString(row["clie_nao_emitir_status"] is DBNull ? string.Empty : row["clie_nao_emitir_status"]);
                    MovelReg.bloquearPedidoAoEnviar = Convert.ToBoolean(row["clie_bloquear_ao_enviar"]);

                    //colaborador vendedor ou supervisor
                    dados.Sql = "SELECT cola_tipo FROM colaborador WHERE cola_id=@cola_id";
                    // The same Data object is reused for the second query; the user type comes
                    // from the logged-in user's colaborador row, not from the customer row.
                    dados.AddParameter("@cola_id", UserSession.UserID);
                    row = await dados.GetFirstRow();
                    MovelReg.tipoUsuario = Convert.ToString(row["cola_tipo"]);
                }
            }
            catch (Exception e)
            {
                // Failures are logged before the user sees anything, so the cause stays in the log
                // even if the alert is dismissed.
                SystemLog.Write(e);
                // This overload takes a title and a cancel text, so the whole message is shown as
                // the alert title with a single Ok button.
                await DisplayAlert("Houve um erro ao carregar as configurações da sua conta. Caso isso persista, sugerimos fazer um novo login.", "Ok");
            }
        }
    }
}

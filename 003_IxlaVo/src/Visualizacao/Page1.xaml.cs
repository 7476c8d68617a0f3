/*
 * Shows an order or quote as HTML in a WebView and lets the user zoom, change orientation, export
 * it to PDF, share it or send it by e-mail. MontaHtml runs each time the page appears. It loads
 * the record for PediId, fills the HTML templates by string replacement and stores the result in
 * HtmlPrint, which still holds the font-size placeholder. The zoom, flip, share and e-mail
 * handlers all build their HTML from HtmlPrint, so they depend on MontaHtml having finished;
 * MontaHtml also sets Tipo, InduId, EmailCliente and the values EnviarPorEmail puts in the message
 * body. Sharing and e-mailing ask for an orientation, render the WebView to an A4 PDF with 30 mm
 * margins and copy it into the temporary directory before handing the copy on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Forms9Patch;
using Rg.Plugins.Popup.Extensions;
using IxlaVo.Classes;
using IxlaVo.Controles;
using IxlaVo.Modulo.Visualizacoes;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using OblaTra.Client.Mobile;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Toast = Forms9Patch.Toast;

namespace IxlaVo.Visualizacao
{
    [DesignTimeVisible(false)]
    public partial class Page1 : ContentPage
    {
        /// <summary>
        /// True while the page is in the landscape mode entered through the orientation button;
        /// tbiFlip_Clicked toggles it and sets the zoom and button states from it.
        /// </summary>
        bool flipped;

        /// <summary>
        /// Font size substituted for the {value=fontSize} placeholder; the zoom handlers keep it
        /// between 6 and 13, and it starts at 8.
        /// </summary>
        public int Zoom { get; set; } = 8;
        public int PediId { get; set; }
        /// <summary>
        /// Fully built page HTML from MontaHtml that still contains {value=fontSize}, so each
        /// redraw only has to replace that placeholder with the current Zoom.
        /// </summary>
        public string HtmlPrint { get; set; }
        /// <summary>
        /// Record type read from the loaded order and compared against "Orçamento". It is null
        /// until MontaHtml has run, and the more-actions and e-mail handlers call Equals on it.
        /// </summary>
        public string Tipo { get; set; }
        public string IndustriaNome { get; private set; }
        public string EmailCliente { get; private set; }
        public int InduId { get; private set; }
        public object EmailIndustria { get; private set; }
        /// <summary>
        /// Filled by MontaHtml and read by EnviarPorEmail for the message body; ValorTotal and
        /// ValorLiquido hold currency strings already formatted with C2.
        /// </summary>
        public object DataEmissao { get; private set; }
        public object ValorTotal { get; private set; }
        public object ValorLiquido { get; private set; }
        /// <summary>
        /// Layout options loaded for the record's supplier; an entry in Opcoes counts as enabled
        /// only when its value's text is exactly "checked".
        /// </summary>
        public PedidoLayout PedidoLayout { get; private set; }

        /// <summary>
        /// Kept as fields so the zoom and flip handlers can enable or disable each other's buttons,
        /// and the more-actions handler can swap its icon.
        /// </summary>
        private ToolbarItem tbiZoomOut;
        private ToolbarItem tbiZoomIn;
        private ToolbarItem tbiMore;

        /// <summary>
        /// acao selects an action to run automatically after the page opens: 1 starts sharing, 2
        /// starts the e-mail flow, and any other value does nothing.
        /// </summary>
        public Page1(int pediId, int acao = 0)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, string.Empty);

            // The page title shows the record number, for example "Nº 42" for pediId 42; it is
            // also used as the share sheet title.
            Title = string.Format("Nº {0}", pediId);

            PediId = pediId;

            //WebView
            webView.AllowContentAccess = true;
            // Lets the WebView load local files, which MontaHtml needs because it can write cached
            // logo and product image paths from the image cache directory into the HTML.
            webView.AllowFileAccess = true;
            WebViewPrintEffect.ApplyTo(webView);

            //Buttons
            shareButton.IsVisible = false;

            // The button stays hidden; the same handler is reached through the more-actions sheet
            // and tbiShare_Clicked.
            shareButton.Clicked += ShareButton_Clicked;

            // The orientation toggle is offered only on Android; on other platforms
            // tbiFlip_Clicked is never wired up.
            if (Device.RuntimePlatform == Device.Android)
            {
                var tbiLandscape = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0,
                    Text = "Orientação",
                    IconImageSource = FontAwesome.Get("\uF0E2", Color.White),
                };

                tbiLandscape.Clicked += tbiFlip_Clicked;

                ToolbarItems.Add(tbiLandscape);
            }

            tbiZoomOut = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                IconImageSource = FontAwesome.Get("\uF010", Color.White),
            };

            tbiZoomOut.Clicked += tbiZoomOut_Clicked;

            tbiZoomIn = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                IconImageSource = FontAwesome.Get("\uF00E", Color.White),
            };

            tbiZoomIn.Clicked += tbiZoomIn_Clicked;

            tbiMore = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                Text = "Mais Ações",
                IconImageSource = FontAwesome.Get("\uF142", Color.White, 26),
            };

            tbiMore.Clicked += tbiMore_Clicked;

            // Order of addition sets toolbar order: zoom in, zoom out, more actions, after the
            // Android-only orientation item.
            ToolbarItems.Add(tbiZoomIn);
            ToolbarItems.Add(tbiZoomOut);
            ToolbarItems.Add(tbiMore);

            // Returning false makes the timer fire only once, 300 ms after construction. The
            // chosen handler reads HtmlPrint, Tipo and PediId, which MontaHtml fills when the page
            // appears.
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                if (acao == 1)
                    tbiShare_Clicked(null, null);
                else if (acao == 2)
                    tbiEmail_Clicked(null, null);

                return false;
            });
        }

        /// <summary>
        /// Shows an action sheet and dispatches the chosen label to the matching handler. The icon
        /// is swapped while the sheet is open and restored on both the cancel path and the normal
        /// path.
        /// </summary>
        private async void tbiMore_Clicked(object sender, EventArgs e)
        {
            tbiMore.IconImageSource = FontAwesome.Get("\uF141", Color.White, 26);

            string res;

            // Only when Vendedor.SouVendedor() returns false is the customise option added,
            // labelled for a quote or an order depending on Tipo.
            if (!await Vendedor.SouVendedor())
            {
                if (Tipo.Equals("Orçamento"))
                    res = await DisplayActionSheet("Mais Ações", "Cancelar", null, "Compartilhar", "Enviar por E-mail", "Personalizar Orçamento");
                else
                    res = await DisplayActionSheet("Mais Ações", "Cancelar", null, "Compartilhar", "Enviar por E-mail", "Personalizar Pedido");
            }
            else
            {
                res = await DisplayActionSheet("Mais Ações", "Cancelar", null, "Compartilhar", "Enviar por E-mail");
            }

            // A dismissed sheet yields null, which is handled the same way as Cancelar.
            if (string.IsNullOrEmpty(res) || res.Equals("Cancelar"))
            {
                tbiMore.IconImageSource = FontAwesome.Get("\uF142", Color.White, 26);
                return;
            }

            // Dispatch compares against the exact button labels above, so any label change must be
            // made in both places.
            if (res.Equals("Compartilhar"))
                ShareButton_Clicked(null, null);
            else if (res.Equals("Enviar por E-mail"))
                tbiEmail_Clicked(null, null);
            else if (res.Equals("Personalizar Pedido"))
                tbiConfig_Clicked(null, null);
            else if (res.Equals("Personalizar Orçamento"))
                tbiConfig_Clicked(null, null);

            tbiMore.IconImageSource = FontAwesome.Get("\uF142", Color.White, 26);
        }

        /// <summary>
        /// The short delay lets the loading dialog render before the configuration page is built
        /// and pushed; disposing the dialog closes it once PushAsync completes.
        /// </summary>
        private async void tbiConfig_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                await Task.Delay(10);
                await Navigation.PushAsync(new ConfigurarVisualizacao(Tipo, PediId));
            }
        }

        /// <summary>
        /// Steps the font size down by one and stops at 6. From the default 8, two clicks give 7
        /// and then 6, and reaching 6 disables this button. Zoom-in is re-enabled first so it works
        /// again after being disabled at 13.
        /// </summary>
        private void tbiZoomOut_Clicked(object sender, EventArgs e)
        {
            tbiZoomIn.IsEnabled = true;
            string HTML;

            if (Zoom > 6)
            {
                Zoom = Zoom - 1;

                if (Zoom == 6)
                    tbiZoomOut.IsEnabled = false;
            }
            else
            {
                // Already at the minimum, so the WebView is not redrawn.
                return;
            }

            // Builds from HtmlPrint rather than the current source, because the displayed HTML no
            // longer contains the placeholder.
            HTML = HtmlPrint.Replace("{value=fontSize}", Zoom.ToString());
            webView.Source = new HtmlWebViewSource { Html = HTML };
        }

        /// <summary>
        /// Mirror of tbiZoomOut_Clicked with an upper limit of 13: from 12 one click gives 13 and
        /// disables this button.
        /// </summary>
        private void tbiZoomIn_Clicked(object sender, EventArgs e)
        {
            tbiZoomOut.IsEnabled = true;
            string HTML;

            if (Zoom < 13)
            {
                Zoom = Zoom + 1;

                if (Zoom == 13)
                    tbiZoomIn.IsEnabled = false;
            }
            else
            {
                return;
            }

            HTML = HtmlPrint.Replace("{value=fontSize}", Zoom.ToString());
            webView.Source = new HtmlWebViewSource { Html = HTML };
        }

        /// <summary>
        /// Asks for an orientation, renders the PDF, copies it to a fixed temporary name and opens
        /// EmailPopup with a subject and a recipient list built from the customer address and the
        /// supplier account address. The WebView is left showing the bordered export version;
        /// EnviarPorEmail rebuilds it with MontaHtml when it receives no recipients or Cancelar.
        /// </summary>
        private async void tbiEmail_Clicked(object sender, EventArgs e)
        {
            string _orientacao = await PerguntaOrientacao();

            if (string.IsNullOrEmpty(_orientacao) || _orientacao == "Cancelar")
                return;

            // When export is unavailable, only a toast is created and nothing is rendered.
            if (ToPdfService.IsAvailable)
            {
                // ToPdfService renders whatever the WebView currently shows, so the source is
                // replaced with the orientation-specific bordered HTML before ToPdfAsync is
                // called.
                var size = PageSize.IsoA4;
                var margin = PageMargin.CreateInMillimeters(30, 30, 30, 30);

                margin.Bottom = 30; margin.Top = 30; margin.Left = 30; margin.Right = 30;

                if (_orientacao.Equals("Paisagem"))
                {
                    // Switches the CSS page rule to landscape and turns on a 1px border around
                    // #Container; each replacement takes effect only if the template contains that
                    // exact text.
                    string HTML = HtmlPrint
                        .Replace("A4 portrait", "A4 landscape")
                        .Replace("#Container { border: 0px solid #000;", "#Container { border: 1px solid #000;");
                    HTML = HTML.Replace("{value=fontSize}", Zoom.ToString());
                    webView.Source = new HtmlWebViewSource { Html = HTML };
                    size.AsLandscape();
                }
                else
                {
                    // Same as the landscape branch for portrait, undoing the landscape page rule
                    // that MontaHtml puts in by default.
                    string HTML = HtmlPrint
                        .Replace("A4 landscape", "A4 portrait")
                        .Replace("#Container { border: 0px solid #000;", "#Container { border: 1px solid #000;");
                    HTML = HTML.Replace("{value=fontSize}", Zoom.ToString());
                    webView.Source = new HtmlWebViewSource { Html = HTML };
                    size.AsPortrait();
                }
                // The PDF is named after PediId. On success result.Result holds the output path,
                // and on error it holds the message text shown in the toast.
                var result = await ToPdfService.ToPdfAsync(webView, string.Format("{0}.pdf", PediId), size, margin);
                if (result != null)
                {
                    if (result.IsError)
                    {
                        using (var toast = Forms9Patch.Toast.Create("PDF Failure", result.Result))
                        {
                        }
                    }
                    else
                    {
                        if (File.Exists(result.Result))
                        {
                            // The file is copied under {Tipo}_{PediId}.pdf so the attachment name
                            // identifies the record. Any existing file is deleted first, because
                            // File.Copy without overwrite throws when the destination exists.
                            string newPath = string.Format("{0}/{1}_{2}.pdf", Reg.DiretorioTemporario, Tipo, PediId);

                            if (File.Exists(newPath))
                                File.Delete(newPath);

                            File.Copy(result.Result, newPath);

                            if (File.Exists(newPath))
                            {
                                // Builds a comma-separated list: the customer address followed by
                                // a comma, then the conta address for InduId. When the account
                                // address is not appended, the trailing comma is removed. A
                                // customer-only list is therefore just the customer address, with
                                // both it reads customer,account, and with neither it stays empty.
                                string destinatarios = "";
                                using (var dados = new Data())
                                {
                                    dados.Sql = "SELECT cont_email FROM conta WHERE cont_id=@cont_id";
                                    dados.AddParameter("@cont_id", this.InduId);
                                    var emailIndustria = await dados.GetString();

                                    if (!string.IsNullOrEmpty(EmailCliente))
                                        destinatarios = EmailCliente + ",";

                                    // For a quote the account address is added only when
                                    // MovelReg.enviarEmailIndustriaOrcamento is set; for any other
                                    // Tipo it is added whenever it is present.
                                    if (Tipo.Equals("Orçamento"))
                                    {
                                        if (MovelReg.enviarEmailIndustriaOrcamento)
                                        {
                                            if (!string.IsNullOrEmpty(emailIndustria))
                                                destinatarios += emailIndustria;
                                            else
                                            {
                                                if (!string.IsNullOrEmpty(destinatarios))
                                                    destinatarios = destinatarios.Remove(destinatarios.Length - 1);
                                            }
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(destinatarios))
                                                destinatarios = destinatarios.Remove(destinatarios.Length - 1);
                                        }

                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(emailIndustria))
                                            destinatarios += emailIndustria;
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(destinatarios))
                                                destinatarios = destinatarios.Remove(destinatarios.Length - 1);
                                        }
                                    }
                                }
                                
                                // The subject has the form "{Tipo} Nº {PediId} - {IndustriaNome}",
                                // for example "Orçamento Nº 42 - " followed by the supplier name.
                                await Navigation.PushPopupAsync(new EmailPopup(this, string.Format("{0} Nº {1} - {2}", Tipo, PediId, IndustriaNome), destinatarios, newPath));
                            }
                        }
                    }
                }
            }
            else
            {
                using (var toast = Forms9Patch.Toast.Create(null, "PDF Export is not available on this device"))
                {
                }
            }
        }

        /// <summary>
        /// HTML-encodes values before they go into the templates, so customer text is shown as
        /// written and not read as markup: A &amp; B&lt;1&gt; becomes A &amp;amp;
        /// B&amp;lt;1&amp;gt;.
        /// </summary>
        private static string Codificar(string valor)
        {
            return WebUtility.HtmlEncode(valor);
        }

        /// <summary>
        /// Returns Retrato, Paisagem or Cancelar, or an empty string when the sheet is dismissed,
        /// which is why callers check for both empty and Cancelar.
        /// </summary>
        private async Task<string> PerguntaOrientacao()
        {
            string res = await DisplayActionSheet("Orientação", "Cancelar", null, "Retrato", "Paisagem");

            if (string.IsNullOrEmpty(res))
                return "";

            return res;
        }

        /// <summary>
        /// Toggles between landscape mode, entered with the smallest font size 6 and zoom-out
        /// disabled, and portrait mode, restored to size 8 with both zoom buttons enabled. In the
        /// landscape branch the WebView is reloaded one second after the message is sent; in the
        /// portrait branch it is reloaded at once.
        /// </summary>
        async void tbiFlip_Clicked(object sender, EventArgs e)
        {
            if (!flipped)
            {
                // Sent through MessagingCenter with this page as sender. OnDisappearing sends
                // PreventLandscape too, so leaving the page also sends the portrait message.
                MessagingCenter.Send(this, "AllowLandscape");

                // flip
                flipped = true;

                Zoom = 6;

                string HTML = HtmlPrint.Replace("{value=fontSize}", Zoom.ToString());
                tbiZoomOut.IsEnabled = false;
                tbiZoomIn.IsEnabled = true;

                await Task.Delay(1000);
                webView.Source = new HtmlWebViewSource { Html = HTML };
            }
            else
            {
                MessagingCenter.Send(this, "PreventLandscape");

                // flip
                flipped = false;

                Zoom = 8;

                string HTML = HtmlPrint.Replace("{value=fontSize}", Zoom.ToString());

                webView.Source = new HtmlWebViewSource { Html = HTML };
                tbiZoomOut.IsEnabled = true;
                tbiZoomIn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Entry point for acao == 1 in the constructor timer; it forwards to the share handler.
        /// </summary>
        private void tbiShare_Clicked(object sender, EventArgs e)
        {
            ShareButton_Clicked(null, null);
        }

        /// <summary>
        /// Rebuilds the HTML on every appearance, including on return from pages pushed by this
        /// one, and reloads the layout options each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await MontaHtml();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(this, "PreventLandscape");
        }

        /// <summary>
        /// Builds the page in stages. It loads the record through Cliente.CarregarCliente and the
        /// layout options for its supplier. It replaces the header, customer, order and carrier
        /// placeholders, adds one item block per order item and one block per payment instalment,
        /// then hides elements by option. Placeholders are literal {[value=N]} strings, and
        /// replacing one that the template lacks has no effect.
        /// </summary>
        public async Task MontaHtml()
        {
            // iOS uses its own template and, further down, remote URLs instead of cached local
            // paths for the logo and item photos.
            string HTML = Device.RuntimePlatform == Device.iOS ? Html.TemplateIos : Html.Template;

            var cliente = new Cliente();
            cliente = await cliente.CarregarCliente(PediId);

            // Init must finish before Opcoes is read below, and IdFornecedor has to be set from
            // the record's supplier before Init runs.
            PedidoLayout = new PedidoLayout(0);
            PedidoLayout.IdFornecedor = cliente.IdIndustria;
            await PedidoLayout.Init(false);

            // These fields are set only here, so every handler that reads them needs MontaHtml to
            // have run at least once.
            Tipo = cliente.pedido.PediTipo;
            IndustriaNome = cliente.Industria;
            EmailCliente = cliente.Email;
            InduId = cliente.IdIndustria;


            using (var dados = new Data())
            {
                dados.Sql = @"SELECT clie_caminho_logo_relatorio
                            FROM public.cliente
                            WHERE clie_id=@clie_id";

                // The account logo path is looked up by the session's CustomerID, not by the
                // record's customer.
                dados.AddParameter("@clie_id", UserSession.CustomerID);

                var clie_logo_relatorio = await dados.GetString();

                // Logo source: a cached logo_{CustomerID}.jpg in the image cache directory if one
                // exists, otherwise the stored path or an empty string. On iOS the stored path
                // wins whenever it is not null.
                var cache = "";

                if (File.Exists(string.Format("{0}/logo_{1}.jpg", Reg.DiretorioCacheImagens, UserSession.CustomerID)))
                {
                    cache = string.Format("{0}/logo_{1}.jpg", Reg.DiretorioCacheImagens, UserSession.CustomerID);
                }
                else
                    cache = clie_logo_relatorio?.ToString() ?? "";

                if (Device.RuntimePlatform == Device.iOS)
                {
                    cache = clie_logo_relatorio ?? cache;
                }


                // PageStyle starts as landscape; the share and e-mail handlers swap the A4
                // portrait and landscape text when exporting.
                HTML = HTML.Replace("{[value=5]}", Codificar(UserSession.CustomerName))
                           .Replace("{[value=73]}", PedidoLayout.Opcoes[67].ToString())
                           .Replace("{[value=PageStyle]}", "A4 landscape")
                           .Replace("{[value=logoConta]}", cache)
                           .Replace("{[value=4]}", cliente.IndustriaLogo);
            }

            // Customer and order text fields are each HTML-encoded through Codificar; the record
            // number is inserted as a plain number.
            HTML = HTML.Replace("{[value=29]}", Codificar(cliente.Telefone))
                .Replace("{[value=125]}", Codificar(cliente.Whatsapp))
                .Replace("{[value=28]}", Codificar(cliente.Suframa))
                .Replace("{[value=24]}", Codificar(cliente.CodCliente))
                .Replace("{[value=6]}", Codificar(cliente.RazaoSocial))
                .Replace("{[value=7]}", Codificar(cliente.NomeFantasia))
                .Replace("{[value=26]}", Codificar(cliente.CNPJ))
                .Replace("{[value=103]}", Codificar(cliente.Codigo))
                .Replace("{[value=25]}", Codificar(cliente.Endereco))
                .Replace("{[value=27]}", Codificar(cliente.InEs))
                .Replace("{[value=69]}", Codificar(cliente.InMu))
                .Replace("{[value=31]}", Codificar(cliente.Fax))
                .Replace("{[value=30]}", Codificar(cliente.Email))
                .Replace("{[value=8]}", Codificar(cliente.Comprador))
                .Replace("{[value=104]}", Codificar(cliente.InfoBancaria))
                .Replace("{[value=105]}", Codificar(cliente.InfoComercial))
                .Replace("{[value=115]}", Codificar(cliente.CompradorEmail))
                .Replace("{[value=32]}", Codificar(cliente.TelefoneAdd))
                .Replace("{[value=127]}", Codificar(cliente.Complemento))
                .Replace("{[value=33]}", Codificar(cliente.Obs))
                .Replace("{[value=91]}", Codificar(cliente.RG))
                .Replace("{[value=88]}", Codificar(cliente.EmailNfe))

                .Replace("{[value=nPedido]}", PediId.ToString())
                .Replace("{[value=tPedido]}", Codificar(Tipo))
                .Replace("{[value=9]}", Codificar(IndustriaNome))
                .Replace("{[value=12]}", Codificar(cliente.pedido.DataFatura))
                .Replace("{[value=35]}", Codificar(cliente.pedido.CondiPag))
                .Replace("{[value=10]}", Codificar(cliente.pedido.TipoFrete))
                .Replace("{[value=70]}", Codificar(cliente.pedido.Status))
                .Replace("{[value=37]}", Codificar(cliente.pedido.NoIndustria))
                .Replace("{[value=39]}", Codificar(cliente.pedido.EndEntrega))
                .Replace("{[value=40]}", Codificar(cliente.pedido.EndCobranca))
                .Replace("{[value=40]}", Codificar(cliente.pedido.EndCobranca))
                .Replace("{[value=93]}", Codificar(cliente.total.Tabela))
                .Replace("{[value=34]}", Codificar(cliente.pedido.PrevisaoEntrega))
                .Replace("{[value=89]}", Codificar(cliente.pedido.Nota))
                .Replace("{[value=36]}", Codificar(cliente.pedido.OrdemCompra))
                .Replace("{[value=38]}", Codificar(cliente.pedido.Talao))
                .Replace("{[value=116]}", Codificar(cliente.IndustriaIE))
                .Replace("{[value=11]}", Codificar(cliente.pedido.DataEmissao))
                .Replace("{[value=131]}", Codificar(cliente.pedido.CnpjIndustria))
                .Replace("{[value=30001]}", Codificar(cliente.pedido.CodRastreio))
                .Replace("{[value=117]}", Codificar(cliente.pedido.DataValidade));

            // An option counts as on only when its value's text is exactly "checked".
            bool comunicacao = PedidoLayout.Opcoes[43].ToString() == "checked", op_14 = PedidoLayout.Opcoes[14].ToString() == "checked",
                            op_45 = PedidoLayout.Opcoes[45].ToString() == "checked", op_42 = PedidoLayout.Opcoes[42].ToString() == "checked",
                            op_44 = PedidoLayout.Opcoes[44].ToString() == "checked", op_13 = PedidoLayout.Opcoes[13].ToString() == "checked",
                            op_41 = PedidoLayout.Opcoes[41].ToString() == "checked";

            // When all seven of these options are off, the carrier section heading text is removed
            // so no empty heading remains.
            if ((!comunicacao && !op_14 && !op_45 && !op_42 && !op_44 && !op_13 && !op_41))
            {
                HTML = HTML.Replace("Informações sobre o Transporte", "");
            }


            // Carrier fields are filled even when the heading was removed; whether each field
            // shows is decided later by the display:{[id=K]} pass.
            HTML = HTML.Replace("{[value=13]}", Codificar(cliente.transportadora.Nome))
                .Replace("{[value=41]}", Codificar(cliente.transportadora.Telefone))
                .Replace("{[value=43]}", Codificar(cliente.transportadora.CNPJ))
                .Replace("{[value=45]}", Codificar(cliente.transportadora.End))
                .Replace("{[value=14]}", Codificar(cliente.transportadora.Email))
                .Replace("{[value=42]}", Codificar(cliente.transportadora.Fax))
                .Replace("{[value=44]}", Codificar(cliente.transportadora.InEs));

            // Running totals across the items: qtd sums Quantidade and totalItens sums TotalReais.
            // Both use Convert.ToDecimal, which parses with the current culture, so a value that
            // is not a number throws and stops the build.
            decimal totalItens = 0;
            string htmlItens = String.Empty;

            int aux2 = 0; decimal qtd = 0;
            foreach (PedidoItemVisualizacao item in cliente.PedidoItem)
            {
                var aux = "";

                // aux2 numbers the items from 1 in the order the record returns them.
                aux2++;

                qtd += Convert.ToDecimal(item.Quantidade);

                // Off iOS, a locally cached copy of the photo is used, and a missing URL leaves
                // the image empty. On iOS the remote URL always overrides it, even when that URL
                // is empty.
                string img;
                if (string.IsNullOrEmpty(item.FotoUrl))
                {
                    img = "";
                }
                else
                {
                    img = await ImageCache.GetCachedImagePath(item.FotoUrl, Reg.DiretorioCacheImagens);
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    img = item.FotoUrl;
                }


                var listaTxb = new List<string>();
                var listaNumPed = new List<string>();

                var sizeHTML = "";
                // Tamanho lists size:quantity pairs separated by |, with spaces ignored. For
                // example "P:2 | M:3" yields sizes P and M with quantities 2 and 3. Each non-empty
                // entry must contain a colon, because index 1 of the split is read.
                if (!string.IsNullOrEmpty(item.Tamanho))
                {
                    var sizes = item.Tamanho.Replace(" ", "").Split('|').Where(l => !string.IsNullOrEmpty(l)).ToList();

                    foreach (var size in sizes)
                    {
                        listaNumPed.Add(size.Split(':')[0]);
                        listaTxb.Add(size.Split(':')[1]);
                    }
                }

                // Renders a small bordered table with one row of size labels and a second row of
                // quantities in the same order.
                if (listaNumPed.Count > 0 && listaTxb.Count > 0)
                {
                    sizeHTML = @"<br>
                                    <table style='border - collapse:colapse; border: 1px solid #000;margin-bottom:3px;margin-top:3px;margin-left:3px'>
	                                    <tbody>
                                            <tr>";

                    foreach (string x in listaNumPed)
                    {
                        // Each size label is HTML-encoded into its own cell.
                        sizeHTML = sizeHTML +
                        @"<td style='border: 1px solid #000;text-align:center;padding:2px;'>
				                            " + Codificar(x) + @"
                                           </td>";
                    }
                    sizeHTML += "</tr>";

                    foreach (string x in listaTxb)
                    {
                        sizeHTML = sizeHTML +
                        @"<td style='border: 1px solid #000;text-align:center;padding:2px;'>
				                            " + Codificar(x) + @"
                                           </td>";
                    }

                    sizeHTML += "</tr></tbody></table>";
                }

                // Each item fills its own copy of the ItensPedido template, and the copies are
                // joined in item order into htmlItens.
                aux = Html.ItensPedido;
                aux = aux.Replace("{[value=72]}", aux2.ToString())
               .Replace("{[value=pFoto]}", Codificar(img))
               .Replace("{[value=123]}", Codificar(item.LocaEstoque))
               .Replace("{[value=15]}", Codificar(item.Codigo))
               .Replace("{[value=16]}", Codificar(item.Produto))
               .Replace("{[value=111]}", Codificar(item.ObservacaoItem))
               .Replace("{[value=111]}", Codificar(item.Produto))
               .Replace("{[value=57]}", Codificar(item.CodBarras))
               .Replace("{[value=106]}", Codificar(item.Medida))
               .Replace("{[value=90]}", Codificar(item.Industria))
               .Replace("{[value=124]}", Codificar(item.PrecoEmbalagem))
               .Replace("{[value=99]}", Codificar(item.Marca))
               .Replace("{[value=100]}", Codificar(item.CodOriginal))
               .Replace("{[value=17]}", Codificar(item.Cor))
               .Replace("{[value=121]}", Codificar(item.Unidade))
               .Replace("{[value=71]}", Codificar(item.EmbUn))
               .Replace("{[value=122]}", Codificar(item.Embalagem))
               .Replace("{[value=107]}", Codificar(item.NCM))
               .Replace("{[value=108]}", Codificar(item.Modelo))
               .Replace("{[value=130]}", Codificar(item.Categoria))
               .Replace("{[value=47]}", Codificar(item.Quantidade))
               .Replace("{[value=126]}", Codificar(item.tabelaPreco))
               .Replace("{[value=78]}", Codificar(item.USS))
               .Replace("{[value=48]}", Codificar(item.UnitReais))
               .Replace("{[value=49]}", Codificar(item.UnitComImpostoReais))
               .Replace("{[value=50]}", Codificar(item.TabelaReais))
               .Replace("{[value=52]}", Codificar(item.IPIPct))
               .Replace("{[value=53]}", Codificar(item.IPIReais))
               .Replace("{[value=54]}", Codificar(item.STpct))
               .Replace("{[value=55]}", Codificar(item.STReais))
               .Replace("{[value=56]}", Codificar(item.Peso))
               .Replace("{[value=92]}", Codificar(item.DescAplicado))
               .Replace("{[value=113]}", Codificar(item.DescontoUnitReais))
               .Replace("{[value=80]}", Codificar(item.TotalUSS))
               .Replace("{[value=81]}", Codificar(item.TotalImpostoUSS))
               .Replace("{[value=51]}", Codificar(item.TotalReais))
               .Replace("{[value=75]}", Codificar(item.TotalImpostoReais))
               .Replace("{[ItemTamanho]}", sizeHTML);

                totalItens += Convert.ToDecimal(item.TotalReais);

                htmlItens += aux;
            }

            // qtdeItens is the summed quantity, not the number of items: three items with
            // quantities 2, 5 and 1 give 8.
            HTML = HTML.Replace("{[value=ItensPedido]}", htmlItens)
                       .Replace("{[value=qtdeItens]}", qtd.ToString());

            // Option 83 chooses which currency label the table price column heading shows.
            if (PedidoLayout.Opcoes[83].ToString() == "checked")
            {
                HTML = HTML.Replace("R$ Tabela", "US$ Tabela");
            }
            else
            {
                HTML = HTML.Replace("US$ Tabela", "R$ Tabela");
            }

            // Stored for EnviarPorEmail; C2 formats with two decimals and the current culture's
            // currency symbol.
            ValorTotal = Convert.ToDecimal(cliente.total.TotalFinal).ToString("C2");
            ValorLiquido = Convert.ToDecimal(cliente.total.TotalSemImposto).ToString("C2");
            DataEmissao = cliente.pedido.DataEmissao;

            // totalItens uses cliente.CasasDecimais as its decimal count: with 3, a total of 10.5
            // prints as 10.500 with the currency symbol. The timestamp is taken from the device
            // clock when the HTML is built.
            HTML = HTML.Replace("{[value=76]}", Codificar(cliente.total.TotalSemImposto))
                .Replace("{[value=118]}", Codificar(cliente.total.Acrescimo))
                .Replace("{[value=119]}", Codificar(cliente.total.Desconto))
                .Replace("{[value=totalItens]}", totalItens.ToString($"C{cliente.CasasDecimais}"))

                .Replace("{[value=82]}", Codificar(cliente.total.TotalItemUSS))
                .Replace("{[value=114]}", Codificar(cliente.total.DescontoReaisTotal))
                .Replace("{[value=85]}", Codificar(cliente.total.CotacaoDolar))
                .Replace("{[value=58]}", Codificar(cliente.total.QuantidadeItem))
                .Replace("{[value=61]}", Codificar(cliente.total.PesoBrutoToal))
                .Replace("{[value=102]}", Codificar(cliente.total.PesoLiquidoTotal))
                .Replace("{[value=95]}", Codificar(cliente.total.VolumeTotal))
                .Replace("{[value=59]}", Codificar(cliente.total.IPIReais))
                .Replace("{[value=60]}", Codificar(cliente.total.STReais))
                .Replace("{[value=68]}", Codificar(cliente.total.Frente))
                .Replace("{[value=23]}", Codificar(cliente.total.TotalFinal))
                .Replace("{[value=87]}", Codificar(cliente.total.DescontoAplicado))
                .Replace("{[value=62]}", Codificar(cliente.pedido.Observacao))
                .Replace("{[value=120]}", Codificar(cliente.pedido.InfoDescarga))
                .Replace("{[value=120]}", Codificar(cliente.pedido.InfoDescarga))
                .Replace("{[value=dtHrAtual]}", DateTime.Now.ToString("dd/MM/yyyy HH:mm"))
                .Replace("{[value=schema]}", Codificar(UserSession.Schema))
                .Replace("{[value=64]}", Codificar(cliente.pedido.Comprador))
                .Replace("{[value=132]}", Codificar(cliente.total.TotalTabela))
                .Replace("{[value=65]}", Codificar(cliente.pedido.Vendedor));

            //ParcelasRecebimento

            var partHTML = string.Empty;

            // Instalments are numbered from 1. Each value is formatted as currency with two
            // decimals rather than HTML-encoded.
            int aux3 = 0;
            foreach (ParcelasRecebimento pr in cliente.ParcelasRecebimento)
            {
                aux3++;

                var aux = Html.ParcelaRecebimento;

                aux = aux.Replace("{[value=ppNum]}", aux3.ToString())
                   .Replace("{[value=ppVencimento]}", Codificar(pr.PepaVencimento))
                   .Replace("{[value=ppValor]}", pr.PepaValor.ToString("C2"))
                   .Replace("{[value=ppTipoDoc]}", Codificar(pr.PepaTipoDocumento))
                   .Replace("{[value=ppPago]}", Codificar(pr.PepaPago));

                partHTML += aux;
            }

            // An order without instalments leaves this placeholder empty.
            HTML = HTML.Replace("{[value=PedidoParcelas]}",
                partHTML);

            // Every layout option controls visibility. The template marker display:{[id=K]}
            // becomes empty when option K is checked and display:none otherwise, so an element
            // styled with that marker is hidden for an unchecked option.
            foreach (var kvp in PedidoLayout.Opcoes)
            {
                string show = kvp.Value.ToString() == "checked" ? "" : "display:none";
                HTML = HTML.Replace("display:{[id=" + kvp.Key.ToString() + "]}", show);
            }

            // Stored before the font size is substituted, so the zoom, flip and export handlers
            // can render again from it.
            HtmlPrint = HTML;
            webView.Source = new HtmlWebViewSource { Html = HTML.Replace("{value=fontSize}", Zoom.ToString()) };
        }

        /// <summary>
        /// Sends the PDF at path over SMTP to comma- or semicolon-separated addresses, with an HTML
        /// body summarising the record. An empty value or Cancelar rebuilds the page HTML and
        /// returns without sending. Exceptions raised while building or sending the message are
        /// caught and reported with one generic alert.
        /// </summary>
        public async Task EnviarPorEmail(string path, string emails, string assunto, string mensagem)
        {
            Exception e = default(Exception);

            if (string.IsNullOrEmpty(emails) || emails.Equals("Cancelar"))
            {
                await MontaHtml();
                return;
            }

            // Both separators are accepted, so "a;b" and "a,b" each give two recipients.
            string[] destinatarios = emails.Split(',', ';');

            if (destinatarios.Length == 0)
            {
                await MontaHtml();
                return;
            }

            // Size in whole MiB by integer division. 25,000,000 bytes is 24,414 KiB and then 23
            // MiB, so it passes, and any file under 25 MiB passes the limit of 24. Larger files
            // skip the send block, which leaves e unset, so no alert is shown.
            FileInfo fi = new FileInfo(path);
            var tamanhoArquivo = fi.Length / 1024 / 1024;

            using (UserDialogs.Instance.Loading("Enviando " + Tipo))
            {
                if (tamanhoArquivo <= 24)
                {
                    try
                    {
                        await Task.Delay(10);

                        // Server, port, credentials and SSL setting all come from SmtpConfig.
                        var client = new System.Net.Mail.SmtpClient(IxlaVo.Classes.SmtpConfig.Host, IxlaVo.Classes.SmtpConfig.Porta);

                        client.Credentials = new NetworkCredential(IxlaVo.Classes.SmtpConfig.Usuario, IxlaVo.Classes.SmtpConfig.Senha);
                        client.EnableSsl = IxlaVo.Classes.SmtpConfig.Ssl;

                        var msg = new System.Net.Mail.MailMessage();
                        // Each address is trimmed, so a list with spaces after the separators
                        // still parses.
                        foreach (string destinatario in destinatarios)
                        {
                            msg.To.Add(destinatario.Trim());
                        }

                        // The sender display name is the logged-in user's name.
                        msg.From = new System.Net.Mail.MailAddress("pedidos@loja.example", UserSession.UserName);
                        msg.Subject = assunto;
                        msg.Attachments.Add(new System.Net.Mail.Attachment(path));
                        msg.IsBodyHtml = true;

                        string aux = @"<div id=':nc' class='a3s aiL '><table width='100%' border='0' cellspacing='0' cellpadding='0' bgcolor='#EEEEEE'>
                                        <tbody><tr>
                                            <td align='center' bgcolor='#FFFFFF' scope='col'>
                                    <table width='600' border='0' cellspacing='0' cellpadding='4'>
                                        <tbody>
                                            <tr>
                                                <td height='35' align='center' valign='middle'>
                                                    <h1 style='padding:0px;margin:0px;font-size:26px;letter-spacing:-2px;font-family:Arial,Helvetica,sans-serif;line-height:90%'>{0}<font color='#3333CC'></font></h1>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td width='86%' height='70' align='left' valign='top' bgcolor='#EFEFEF' style='padding:10px'>
                                                    <h3 style='padding:0px;margin:0px;font-family:Arial,Helvetica,sans-serif;letter-spacing:-1px'>{1} Nº {2} - {3}</h3>
                                                    <p style='padding:0px;margin:0px 0px 0px 15px;font-family:Arial,Helvetica,sans-serif;font-size:12px;line-height:140%;padding-top:5px;color:#666666'>
                                                        Valor Líquido: <strong>{4}</strong><br>
                                                        Valor Total: <strong>{5}</strong><br>
                                                        Data de emissão: <strong>{6}</strong><br>
                                                        Indústria: <strong>{7}</strong><br>
                                                    </p>
                                                    <p><strong>{8}</strong></p>
                                                </td>
                                            </tr>
                                        </tbody>
                                    </table>
                                    </td>
                                    </tr>
                                    </tbody></table></div>";

                        // Fills the body template's numbered slots: {0} account name, {1} to {3}
                        // type, number and supplier, {4} net value, {5} total, {6} issue date, {7}
                        // supplier, {8} the user's message. Everything is HTML-encoded except the
                        // number and the preformatted currency values.
                        var HTML_Final = string.Format(aux, Codificar(UserSession.CustomerName), Codificar(Tipo), PediId, Codificar(IndustriaNome),
                            ValorLiquido, ValorTotal, Codificar(DataEmissao?.ToString()), Codificar(IndustriaNome), Codificar(mensagem));

                        // When option 23 is not checked, the Valor Total line is removed by
                        // matching its exact formatted text, which works because ValorTotal is the
                        // same string passed to the format call.
                        msg.Body = PedidoLayout.Opcoes[23].ToString() != "checked" ? HTML_Final.Replace(string.Format("Valor Total: <strong>{0}</strong><br>", ValorTotal), string.Empty) : HTML_Final;

                        // The send runs synchronously inside the loading dialog; the success toast
                        // appears only if it returns without throwing.
                        client.Send(msg);


                        YsToast.Toast(Tipo + " enviado com sucesso!", 3, ToastPosition.Bottom);
                    }
                    catch (Exception ex)
                    {
                        e = ex;
                    }
                }

                // Any stored exception produces the same alert; its details are not shown to the
                // user.
                if (e != default(Exception))
                {
                    await DisplayAlert(AppInfo.Name, "Falha ao enviar o e-mail.", "OK");
                }
            }
        }

        /// <summary>
        /// Follows the same export steps as tbiEmail_Clicked, then opens the system share sheet for
        /// the copied PDF, titled with the page title. Afterwards it waits three seconds and
        /// rebuilds the HTML, so the WebView goes back to the screen version without the export
        /// border, at the current zoom.
        /// </summary>
        private async void ShareButton_Clicked(object sender, EventArgs e)
        {
            string _orientacao = await PerguntaOrientacao();

            if (string.IsNullOrEmpty(_orientacao) || _orientacao == "Cancelar")
                return;

            if (ToPdfService.IsAvailable)
            {
                var size = PageSize.IsoA4;
                var margin = PageMargin.CreateInMillimeters(30, 30, 30, 30);

                margin.Bottom = 30; margin.Top = 30; margin.Left = 30; margin.Right = 30;

                if (_orientacao.Equals("Paisagem"))
                {
                    string HTML = HtmlPrint
                        .Replace("A4 portrait", "A4 landscape")
                        .Replace("#Container { border: 0px solid #000;", "#Container { border: 1px solid #000;");
                    HTML = HTML.Replace("{value=fontSize}", Zoom.ToString());
                    webView.Source = new HtmlWebViewSource { Html = HTML };
                    size.AsLandscape();
                }
                else
                {
                    string HTML = HtmlPrint
                        .Replace("A4 landscape", "A4 portrait")
                        .Replace("#Container { border: 0px solid #000;", "#Container { border: 1px solid #000;");
                    HTML = HTML.Replace("{value=fontSize}", Zoom.ToString());
                    webView.Source = new HtmlWebViewSource { Html = HTML };
                    size.AsPortrait();
                }
                var result = await ToPdfService.ToPdfAsync(webView, string.Format("{0}.pdf", PediId), size, margin);
                if (result != null)
                {
                    if (result.IsError)
                    {
                        using (var toast = Forms9Patch.Toast.Create("PDF Failure", result.Result))
                        {
                        }
                    }
                    else
                    {
                        if (File.Exists(result.Result))
                        {
                            // Same fixed temporary name as the e-mail flow, so exporting again
                            // replaces the earlier copy.
                            string newPath = string.Format("{0}/{1}_{2}.pdf", Reg.DiretorioTemporario, Tipo, PediId);

                            if (File.Exists(newPath))
                                File.Delete(newPath);

                            File.Copy(result.Result, newPath);

                            if (File.Exists(newPath))
                            {
                                await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                                {
                                    Title = Title,
                                    File = new ShareFile(newPath)
                                });
                                await Task.Delay(3000);
                                await MontaHtml();
                            }
                        }
                    }
                }
            }
            else
            {
                using (var toast = Forms9Patch.Toast.Create(null, "PDF Export is not available on this device"))
                {
                }
            }
        }
    }
}

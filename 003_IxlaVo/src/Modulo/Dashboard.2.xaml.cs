/*
 * Runs the home dashboard page. Each time the page appears, it rebuilds a toolbar badge that shows
 * the days remaining, reads four permissions to place four shortcut buttons in a grid, and starts
 * loading the ten most recent showcase orders into a list. The button handlers open the product,
 * order, client and agenda pages behind a loading dialog. The new-sale button first takes a photo
 * and passes it to a new product form. Tapping a recent order opens a draft for editing or another
 * order for viewing, and this relies on the column aliases that the query produces. The other
 * members open a client form from a CNPJ lookup, swap agenda pages on the navigation stack, check
 * certificate errors and email the database file.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using IxlaVo.Classes;
using IxlaVo.Visualizacao;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;
using DraroVio.UI;
using DraroVio.UI.Form;
using static DraroVio.Reg;

namespace IxlaVo.Modulo
{
    public partial class Dashboard : YsPage
    {
        /// <summary>
        /// Runs on every appearance, so the toolbar badge, the button positions and the
        /// recent-orders list are all rebuilt whenever the user returns to this page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The day count is used for both the visibility test and the badge text. With 1 day
            // the text is "1 dia restante", with 3 it is "3 dias restantes", and 0 or negative
            // values keep the singular form because only values above 1 add the plural "s".
            var TempoRestante = IxlaVo.Classes.Payment.DaysLeft();
            bool ExisteMensalidade = await IxlaVo.Classes.Payment.ExisteMensalidade();
            // The badge appears in test mode, or when a monthly fee exists and fewer than 5 days
            // remain. In every other case it is taken off the toolbar.
            if ((AuthInfo.Test) || ((TempoRestante < 5) && (ExisteMensalidade)))
            {
                // Any badge from an earlier appearance is removed before a new one is built. This
                // prevents a second badge and stops click handlers from piling up on one item.
                if (ToolbarItems.Contains(tbiTest))
                {
                    ToolbarItems.Remove(tbiTest);   
                }
                tbiTest = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0,
                    Text = string.Format(
                        "{0} dia{1} restante{2}", TempoRestante, (TempoRestante > 1) ? "s" : "",
                        (TempoRestante > 1) ? "s" : "")
                };
                // Only the paid-subscription badge gets the white card icon. In test mode the
                // badge shows text alone.
                if (!AuthInfo.Test)
                {
                    tbiTest.IconImageSource = FontAwesome.Get("\uF09D", Color.White);
                }
                tbiTest.Clicked += async (e, s) =>
                {
                    // In test mode a click opens the suspended-access page. Otherwise the payment
                    // page opens only when the device reports internet access, and without it the
                    // user sees a toast.
                    if (AuthInfo.Test)
                    {
                        await Navigation.PushAsync(new AcessoSuspenso(true));    
                    } else
                    {
                         if(Connectivity.NetworkAccess == NetworkAccess.Internet)
                         {
                            await Payment.OpenPaymentPage();
                         } else
                         {
                            YsToast.Toast("É necessário estar conectado à internet para prosseguir.");
                         }
                    }
                    
                };
                ToolbarItems.Add(tbiTest);
            }
            else
            {
                if (ToolbarItems.Contains(tbiTest))
                {
                    ToolbarItems.Remove(tbiTest);   
                }
            }

            // These checks only clear flags and never set one back to true. A flag that was
            // already false stays false, whatever the check returns.
            if (!await User.CheckPermission(EntityPermission.Agenda, PermissionLevel.Read)) agendaPermissao = false;
            if (!await User.CheckPermission(EntityPermission.Pedidos, PermissionLevel.Read)) pedidoPermissao = false;
            // Products are checked at Insert level while the other three use Read, because the
            // product button opens a blank insert form.
            if (!await User.CheckPermission(EntityPermission.Produtos, PermissionLevel.Insert)) produtopermissao = false;
            if (!await User.CheckPermission(EntityPermission.Contas, PermissionLevel.Read)) clientepermissao = false;

            // Ten permission combinations each move the four buttons to a fixed row and column.
            // For example, agenda denied with the rest allowed puts orders at row 1 column 0,
            // products at row 1 column 1, clients at row 2 column 0 and agenda at row 2 column 1.
            // Combinations with no branch, including all four allowed, leave the buttons where
            // they already are.
            if ((!agendaPermissao && pedidoPermissao && produtopermissao && clientepermissao))
            {
                agendaButton.SetValue(Grid.RowProperty, 2);
                agendaButton.SetValue(Grid.ColumnProperty, 1);

                pedidoButton.SetValue(Grid.RowProperty, 1);
                pedidoButton.SetValue(Grid.ColumnProperty, 0);

                produtoButton.SetValue(Grid.RowProperty, 1);
                produtoButton.SetValue(Grid.ColumnProperty, 1);

                clienteButton.SetValue(Grid.RowProperty, 2);
                clienteButton.SetValue(Grid.ColumnProperty, 0);
            }
            else if ((agendaPermissao && !pedidoPermissao && produtopermissao && clientepermissao))
            {
                agendaButton.SetValue(Grid.RowProperty, 1);
                agendaButton.SetValue(Grid.ColumnProperty, 0);

                pedidoButton.SetValue(Grid.RowProperty, 2);
                pedidoButton.SetValue(Grid.ColumnProperty, 1);

                produtoButton.SetValue(Grid.RowProperty, 1);
                produtoButton.SetValue(Grid.ColumnProperty, 1);

                clienteButton.SetValue(Grid.RowProperty, 2);
                clienteButton.SetValue(Grid.ColumnProperty, 0);
            }
            else if ((!agendaPermissao && !pedidoPermissao && !produtopermissao && clientepermissao))
            {
                agendaButton.SetValue(Grid.RowProperty, 2);
                agendaButton.SetValue(Grid.ColumnProperty, 1);

                pedidoButton.SetValue(Grid.RowProperty, 2);
                pedidoButton.SetValue(Grid.ColumnProperty, 0);

                produtoButton.SetValue(Grid.RowProperty, 1);
                produtoButton.SetValue(Grid.ColumnProperty, 1);

                clienteButton.SetValue(Grid.RowProperty, 1);
                clienteButton.SetValue(Grid.ColumnProperty, 0);
            }
            else if ((agendaPermissao && pedidoPermissao && !produtopermissao && clientepermissao))
            {
                agendaButton.SetValue(Grid.RowProperty, 1);
                agendaButton.SetValue(Grid.ColumnProperty, 0);

                pedidoButton.SetValue(Grid.RowProperty, 1);
                pedidoButton.SetValue(Grid.ColumnProperty, 1);

                produtoButton.SetValue(Grid.RowProperty, 2);
                produtoButton.SetValue(Grid.ColumnProperty, 1);

                clienteButton.SetValue(Grid.RowProperty, 2);
                clienteButton.SetValue(Grid.ColumnProperty, 0);
            }
            else if ((!agendaPermissao && !pedidoPermissao && produtopermissao && clientepermissao))
            {
                agendaButton.SetValue(Grid.RowProperty, 2);
                agendaButton.SetValue(Grid.ColumnProperty, 1);

                pedidoButton.SetValue(Grid.RowProperty, 2);
                pedidoButton.SetValue(Grid.ColumnProperty, 0);

                produtoButton.SetValue(Grid.RowProperty, 1);
                produtoButton.SetValue(Grid.ColumnProperty, 0);

                clienteButton.SetValue(Grid.RowProperty, 1);
                clienteButton.SetValue(Grid.ColumnProperty, 1);
            }
            else if ((!agendaPermissao && pedidoPermissao && produtopermissao && !clientepermissao))
            {
                agendaButton.SetValue(Grid.RowProperty, 2);
                agendaButton.SetValue(Grid.ColumnProperty, 1);

                pedidoButton.SetValue(Grid.RowProperty, 1);
                pedidoButton.SetValue(Grid.ColumnProperty, 0);

                produtoButton.SetValue(Grid.RowProperty, 1);
                produtoButton.SetValue(Grid.ColumnProperty, 1);

                clienteButton.SetValue(Grid.RowProperty, 2);
                clienteButton.SetValue(Grid.ColumnProperty, 0);
            }
            else if ((agendaPermissao && !pedidoPermissao && !produtopermissao && clientepermissao))
            {
                agendaButton.SetValue(Grid.RowProperty, 1);
                agendaButton.SetValue(Grid.ColumnProperty, 0);

                pedidoButton.SetValue(Grid.RowProperty, 2);
                pedidoButton.SetValue(Grid.ColumnProperty, 0);

                produtoButton.SetValue(Grid.RowProperty, 2);
                produtoButton.SetValue(Grid.ColumnProperty, 1);

                clienteButton.SetValue(Grid.RowProperty, 1);
                clienteButton.SetValue(Grid.ColumnProperty, 1);
            }
            else if ((!agendaPermissao && pedidoPermissao && !produtopermissao && clientepermissao))
            {
                agendaButton.SetValue(Grid.RowProperty, 2);
                agendaButton.SetValue(Grid.ColumnProperty, 0);

                pedidoButton.SetValue(Grid.RowProperty, 1);
                pedidoButton.SetValue(Grid.ColumnProperty, 0);

                produtoButton.SetValue(Grid.RowProperty, 2);
                produtoButton.SetValue(Grid.ColumnProperty, 1);

                clienteButton.SetValue(Grid.RowProperty, 1);
                clienteButton.SetValue(Grid.ColumnProperty, 1);
            }
            else if ((!agendaPermissao && pedidoPermissao && !produtopermissao && !clientepermissao))
            {
                agendaButton.SetValue(Grid.RowProperty, 2);
                agendaButton.SetValue(Grid.ColumnProperty, 0);

                pedidoButton.SetValue(Grid.RowProperty, 1);
                pedidoButton.SetValue(Grid.ColumnProperty, 0);

                produtoButton.SetValue(Grid.RowProperty, 2);
                produtoButton.SetValue(Grid.ColumnProperty, 1);

                clienteButton.SetValue(Grid.RowProperty, 1);
                clienteButton.SetValue(Grid.ColumnProperty, 1);
            }
            else if ((agendaPermissao && !pedidoPermissao && produtopermissao && !clientepermissao))
            {
                agendaButton.SetValue(Grid.RowProperty, 1);
                agendaButton.SetValue(Grid.ColumnProperty, 0);

                pedidoButton.SetValue(Grid.RowProperty, 2);
                pedidoButton.SetValue(Grid.ColumnProperty, 0);

                produtoButton.SetValue(Grid.RowProperty, 1);
                produtoButton.SetValue(Grid.ColumnProperty, 1);

                clienteButton.SetValue(Grid.RowProperty, 2);
                clienteButton.SetValue(Grid.ColumnProperty, 1);
            }

            // popularDados is async void and is not awaited, so clicado is reset before the query
            // and fade animations finish.
            popularDados();

            clicado = false;
        }

        /// <summary>
        /// Loads up to ten recent orders and switches the panel between the list and an empty-state
        /// view. The column aliases made here (PediId, PediStatus and so on) are read again by
        /// lstUltimasVendas_FlowItemTapped, so renaming one breaks tapping.
        /// </summary>
        private async void popularDados()
        {
            // Gets the allowed record ids for orders. The result is placed directly inside the IN
            // (...) clause below, so it must already be valid SQL list text.
            var AllowedIdsQuery = await User.GetIdsAllowed(EntityPermission.Pedidos, 2);

            using (Data dados = new Data())
            {
                // Status is CANCELADO when excluido is 2, RASCUNHO for drafts and PEDIDO
                // otherwise. Names over 20 characters are cut to 20 plus "...". The value uses the
                // highest decimal setting among the order's product accounts, or 2 when there is
                // none, and turns the dot into a comma: with 3 decimals a total of 1234.5 becomes
                // "R$ 1234,500". Only items with excluido 0 count toward the total, orders with
                // excluido 1 and quotes are left out, and the newest ten by id are returned.
                dados.Sql = $@"SELECT max(pedi_id) as PediId, pedi_data_cadastro as PediDataCadastro,
                    (CASE WHEN pedido.excluido=2 THEN 'CANCELADO' ELSE (CASE WHEN pedi_rascunho=TRUE THEN 'RASCUNHO' ELSE 'PEDIDO' END) END) AS PediStatus,
                    (CASE WHEN length((CASE WHEN c.cont_nome_fantasia IS NULL THEN '' ELSE c.cont_nome_fantasia END)) > 20 THEN substr((CASE WHEN c.cont_nome_fantasia IS NULL THEN '' ELSE c.cont_nome_fantasia END),1,20)||'...' ELSE (CASE WHEN c.cont_nome_fantasia IS NULL THEN '' ELSE c.cont_nome_fantasia END)END) AS ContNome, MAX(industria.indu_casas_decimais) AS 'cont_casas_decimais',
                    ('R$ '||REPLACE(printf('%.'||(CASE WHEN MAX(industria.indu_casas_decimais) is null THEN 2 ELSE MAX(industria.indu_casas_decimais) END)||'f',(CASE WHEN SUM(pedi_total_produtos_sem_imposto + pedi_acrescimo - pedi_desconto) is null THEN 0 ELSE pedi_total_produtos_sem_imposto + pedi_acrescimo - pedi_desconto END)),'.',',')) as PediValor
                    FROM pedido
                    LEFT JOIN(
                                SELECT
                                    peit_pedi_id,
                                    sum(peit_qtde* peit_preco) as pedi_total_produtos_sem_imposto
                                FROM pedido_item
                                WHERE excluido = 0
                                GROUP BY peit_pedi_id
                            ) AS 'pedido_itens' ON(peit_pedi_id = pedi_id)
                    LEFT JOIN(
                            SELECT MAX(cont_casas_decimais) as indu_casas_decimais, pedido_item.peit_pedi_id as peit_pedi_id_2
                            FROM conta
                            LEFT JOIN produto ON (prod_cont_id=cont_id)
                            LEFT JOIN pedido_item ON (peit_prod_id=prod_id)
                            GROUP BY peit_pedi_id_2
                        ) AS 'industria' ON (peit_pedi_id_2 = pedi_id)
                    LEFT JOIN conta AS c ON (c.cont_id=pedi_cont_id)
                    LEFT JOIN conta AS f ON(f.cont_id= pedi_forn_id)
                    WHERE pedido.excluido!=1 AND pedi_origem = 'Vitrine' AND pedido.ys_cola_id IN ({AllowedIdsQuery})
                    AND pedi_tipo != 'Orçamento' 
                    GROUP BY pedi_id
                    ORDER BY pedi_id DESC LIMIT 10";

                var dt = await dados.GetDataTable();
                // With rows, the frame grows to 450 and the list fades in from opacity 0 before
                // its items are set. With no rows, the frame shrinks to 250 and the empty-state
                // layout fades in with its icon.
                if (dt.Rows.Count > 0)
                {
                    frmUltimasVendas.HeightRequest = 450;
                    layNenhumItem.IsVisible = false;

                    lstUltimasVendas.Opacity = 0;
                    lstUltimasVendas.IsVisible = true;
                    await lstUltimasVendas.FadeTo(1, 400, Easing.CubicIn);
                    lstUltimasVendas.FlowItemsSource = dt.ToList();
                }
                else
                {
                    frmUltimasVendas.HeightRequest = 250;
                    lstUltimasVendas.IsVisible = false;
                    imgNenhumaVenda.Source = FontAwesome.Get("\uF583", Color.Silver, 40);

                    layNenhumItem.Opacity = 0;
                    layNenhumItem.IsVisible = true;
                    await layNenhumItem.FadeTo(1, 400, Easing.CubicIn);
                }
            }
        }

        /// <summary>
        /// The short delay after showing the loading dialog yields to the UI thread so the dialog
        /// can draw before the form is built and pushed.
        /// </summary>
        private async void BtnProdutos_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                await Task.Delay(10);
                var produtoForm = new ProdutoForm(0) { Operacao = FormOperacao.Inserir, Title = "Novo Produto" };
                await Navigation.PushAsync(produtoForm);
            }
        }

        /// <summary>
        /// Starts a new sale by taking a photo and opening a new product form with that photo. The
        /// outer try covers camera setup and capture, and the inner try covers building and pushing
        /// the form. Both turn the camera and storage permission messages into Portuguese alerts
        /// and show any other message as it is.
        /// </summary>
        private async void BtnNovaVenda_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                await Task.Delay(10);
                // Abre a camera e tira a foto do Produto
                try
                {
                    await Plugin.Media.CrossMedia.Current.Initialize();

                    // The method stops with an alert when the device cannot take photos or has no
                    // camera available.
                    if (!Plugin.Media.CrossMedia.Current.IsTakePhotoSupported ||
                        !Plugin.Media.CrossMedia.Current.IsCameraAvailable)
                    {
                        await DisplayAlert(AppInfo.Name, "Nenhuma câmera encontrada.", "OK");
                        return;
                    }

                    string imagePath;
                    using (var imagem =
                        await Plugin.Media.CrossMedia.Current.TakePhotoAsync(
                            new Plugin.Media.Abstractions.StoreCameraMediaOptions
                            {
                                AllowCropping = true,
                                PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                                CompressionQuality = 100,
                                RotateImage = true,
                                SaveToAlbum = false
                            }))
                    {
                        // A null result means the user cancelled the capture, so nothing opens.
                        if (imagem == null)
                            return;

                        // On iOS the rotated image stream is copied to a file in the app's
                        // temporary directory, and that file becomes the image path. Other
                        // platforms use the path returned by the capture as it is.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            using (var memoryStream = new System.IO.MemoryStream())
                            {
                                imagem.GetStreamWithImageRotatedForExternalStorage().CopyTo(memoryStream);
                                imagePath = Reg.DiretorioTemporario + "/" +
                                            System.IO.Path.GetFileName(imagem.Path);
                                System.IO.File.WriteAllBytes(imagePath, memoryStream.ToArray());
                            }
                        }
                        else
                        {
                            imagePath = imagem.Path;
                        }
                    }

                    try
                    {
                        var filename = System.IO.Path.GetFileName(imagePath);

                        // The image is marked as not saved, so the product form receives it as a
                        // new gallery photo. Its name and path both come from the same imagePath.
                        var novaImagem = new CampoImagemAzureGaleriaFoto
                        {
                            Source = imagePath,
                            Saved = false,
                            NomeArquivo = filename,
                            CaminhoArquivo = imagePath
                        };

                        var produtoForm = new ProdutoForm(0, true, novaImagem) { Title = "Novo Produto" };

                        await Navigation.PushAsync(produtoForm);

                    }
                    catch (Exception err)
                    {
                        string msg = err.Message;
                        // Only exact matches of these two messages are translated, so any change
                        // to the plugin's wording would show the raw message instead.
                        if (msg.Equals("Camera permission(s) are required."))
                        {
                            msg = "Precisamos de acesso à câmera para prosseguir.";
                        }
                        if (msg.Equals("StoragePermission permission(s) are required."))
                        {
                            msg = "Precisamos de acesso aos seus arquivos para prosseguir.";
                        }
                        await  Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Xamarin.Essentials.AppInfo.Name, msg, "OK");
                    }
                }
                catch (Exception err)
                {
                    string msg = err.Message;
                    if (msg.Equals("Camera permission(s) are required."))
                    {
                        msg = "Precisamos de acesso à câmera para prosseguir.";
                    }
                    if (msg.Equals("StoragePermission permission(s) are required."))
                    {
                        msg = "Precisamos de acesso aos seus arquivos para prosseguir.";
                    }
                    await  Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Xamarin.Essentials.AppInfo.Name, msg, "OK");
                }
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the SSL policy check reports no errors of any
        /// kind.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
        return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Builds an SMTP client from the host, port, credentials and SSL flag in SmtpConfig. It
        /// then sends the file at CaminhoBaseDados as an attachment, using a synchronous Send call.
        /// </summary>
        private async void ObterBaseDeDadosTeste()
        {
            System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient(IxlaVo.Classes.SmtpConfig.Host, IxlaVo.Classes.SmtpConfig.Porta);

            smtpClient.Credentials = new System.Net.NetworkCredential(IxlaVo.Classes.SmtpConfig.Usuario, IxlaVo.Classes.SmtpConfig.Senha);

            smtpClient.EnableSsl = IxlaVo.Classes.SmtpConfig.Ssl;

            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();

            mail.To.Add("destinatario@empresa.example");
            mail.From = new System.Net.Mail.MailAddress("pedidos@empresa.example");
            mail.Subject = "bd";
            System.Net.Mail.Attachment attachment;
            attachment = new System.Net.Mail.Attachment(CaminhoBaseDados);
            mail.Attachments.Add(attachment);
            mail.Body = "teste";
            smtpClient.Send(mail);
        }

        /// <summary>
        /// Keeps the new orders page in the pedidos field before pushing it, so the page instance
        /// stays reachable from this dashboard.
        /// </summary>
        private async void BtnPedidos_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                await Task.Delay(10);
                pedidos = new Pedidos();
                await Navigation.PushAsync(pedidos);
            }
        }

        private async void BtnClientes_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                await Task.Delay(10);
                await Navigation.PushAsync(new Vitrine());
            }
        }

        /// <summary>
        /// Asks for a CNPJ with at most 14 numeric characters. A null reply means the prompt was
        /// cancelled. Invalid numbers get an alert and stop here, and any exception gets an alert
        /// and is written to the system log.
        /// </summary>
        private async Task CadastrarViaCnpj()
        {
            try
            {
                var cnpjCadastrar = await DisplayPromptAsync("Novo Cliente PJ", "Digite o CNPJ do cliente", "Pronto", "Cancelar", "Digite apenas números", 14, Keyboard.Numeric, "");
                if (cnpjCadastrar == null)
                {
                    return;
                }
                if (!Utilities.ValidarCNPJ(cnpjCadastrar))
                {
                    await DisplayAlert("CNPJ inválido.", "OK");
                    return;
                }
                // When the lookup returns nothing, the client form still opens with every field
                // empty.
                var consultaCnpj = Utilities.ConsultarCnpj(cnpjCadastrar);

                var clienteJuridica = new ClientePjForm();
                if (consultaCnpj != null)
                {
                    // The city id is resolved from the municipality name only when the lookup
                    // returned one.
                    if (consultaCnpj.municipio != null)
                    {
                        var idCidade = await clienteJuridica.BuscaIDCidade(consultaCnpj.municipio);
                        clienteJuridica.BuscaCampo("cont_cida_id").Valor = idCidade;
                    }
                    // Punctuation is stripped before the values are stored: "12.345.678/0001-90"
                    // becomes "12345678000190" and a CEP of "01234-567" becomes "01234567". A
                    // phone number of "(11) 1234-5678" becomes "11 12345678" because the space is
                    // not removed.
                    clienteJuridica.BuscaCampo("cont_cnpj_cpf").Valor = consultaCnpj.cnpj != null ? consultaCnpj.cnpj.Replace(".", "").Replace("-", "").Replace("/", "") : "";
                    clienteJuridica.BuscaCampo("cont_nome_fantasia").Valor = consultaCnpj.fantasia ?? "";
                    clienteJuridica.BuscaCampo("cont_razao_social").Valor = consultaCnpj.nome ?? "";
                    clienteJuridica.BuscaCampo("cont_endereco").Valor = consultaCnpj.logradouro ?? "";
                    clienteJuridica.BuscaCampo("cont_numero").Valor = consultaCnpj.numero ?? "";
                    clienteJuridica.BuscaCampo("cont_bairro").Valor = consultaCnpj.bairro ?? "";
                    clienteJuridica.BuscaCampo("cont_cep").Valor = consultaCnpj.cep != null ? consultaCnpj.cep.Replace(".", "").Replace("-", "") : "";
                    clienteJuridica.BuscaCampo("cont_email").Valor = consultaCnpj.email ?? "";
                    clienteJuridica.BuscaCampo("cont_telefone").Valor = consultaCnpj.telefone != null ? consultaCnpj.telefone.Replace("(", "").Replace(")", "").Replace("-", "") : "";
                }
                await Navigation.PushAsync(clienteJuridica);
            }
            catch (Exception err)
            {
                await DisplayAlert("Houve um erro ao consultar o CNPJ.", "OK");
                SystemLog.Write(err);
            }
            
        }



        /// <summary>
        /// Opens the day's appointments with this dashboard as Parent. The instance is kept in
        /// tabbedagenda2, and unlike the other buttons there is no delay before the push.
        /// </summary>
        private async void BtnAgenda_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                tabbedagenda2 = new CompromissosDia{ Parent = this};
                await Navigation.PushAsync(tabbedagenda2);
            }
        }

        /// <summary>
        /// Pops the current top page and pushes a new agenda in its place, so the stack depth stays
        /// the same. Parent is set to this dashboard.
        /// </summary>
        public async Task AbrirAgenda()
        {
            using(UserDialogs.Instance.Loading("Aguarde"))
            {
                await Navigation.PopAsync();
                Agenda agenda = new Agenda();
                agenda.Parent = this;
                await Navigation.PushAsync(agenda);
            }
        }
        
        /// <summary>
        /// Works like AbrirAgenda but swaps the top page for a new day-appointments page.
        /// </summary>
        public async Task AbrirCompromisso()
        {
            using(UserDialogs.Instance.Loading("Aguarde"))
            {
                await Navigation.PopAsync();
                CompromissosDia compromisso = new CompromissosDia();
                compromisso.Parent = this;
                await Navigation.PushAsync(compromisso);
            }
        }

        private async void lstUltimasVendas_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast depends on dt.ToList() producing string-keyed dictionaries, and the keys
            // used here must match the query's aliases.
            var item = (System.Collections.Generic.Dictionary<string, object>)e.Item;
            var id = item["PediId"].ToString();
            var status = item["PediStatus"].ToString();
            // Drafts open in an editable order form that is filled by Popular before it is pushed.
            // Placed or cancelled orders open a read-only view. Any other status does nothing.
            if (status.Equals("RASCUNHO"))
            {
                using (UserDialogs.Instance.Loading("Aguarde"))
                {
                    await Task.Delay(10);
                    var pedidoForm = new PedidoForm(0, 0) { Operacao = FormOperacao.Modificar, RegistroId = Convert.ToInt32(id) };
                    await pedidoForm.Popular();
                    await Navigation.PushAsync(pedidoForm);
                }
            }
            else if(status.Equals("PEDIDO") || status.Equals("CANCELADO"))
            {
                using (UserDialogs.Instance.Loading("Abrindo..."))
                {
                    // A delay of a few milliseconds after showing the loading dialog lets it
                    // appear before the view page is built.
                    await Task.Delay(15);
                    await Navigation.PushAsync(new VisualizacaoSimplificada(Convert.ToInt32(id)));
                }
            }
        }
    }
}

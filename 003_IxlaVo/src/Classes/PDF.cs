/*
 * Builds an order document as a landscape PDF, saves it through the platform ISave service and
 * passes the result to the platform IShare service. CompartilharPDF is the entry point. It gets
 * storage permission through CheckPermission, then calls CriarPDF. CriarPDF loads the client when
 * none is passed, takes the ordered line list from CarregarRecibo and lays it out page by page,
 * drawing the TotaisPedido item table when it reaches the items heading. CarregarRecibo keeps the
 * PedidoLayout it checks in the pedidoLayout property, and that layout's flags decide which lines
 * are drawn. The file name is the type, " nº " and the order id, so BuscarPDF builds the same name
 * that CriarPDF saved under for that pair.
 */
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using IxlaVo.Modulo.Visualizacoes;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Tables;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Relatorio;
using OblaTra.BusinessRules;
using BrinoDor.RegrasNegocio;

namespace IxlaVo.Classes
{
    /// <summary>
    /// Tipo is set only by CompartilharPDF. CriarPDF and CarregarRecibo take their own Tipo
    /// parameter, which hides this property inside them, so each page layout is kept in locals of a
    /// single CriarPDF run.
    /// </summary>
    public class PDF
    {
        /// <summary>
        /// Replaced on each CarregarRecibo call by a new PedidoLayout(0) after Chek, so after a
        /// document is built it holds the flags that chose which lines were drawn.
        /// </summary>
        public PedidoLayout pedidoLayout { get; set; }
        public string Tipo { get; set; }
        /// <summary>
        /// async void, so callers cannot await it and cannot catch what it throws after its first
        /// await. When permission is denied, nothing is created or shared. Title and text are the
        /// same: tipo "Pedido" with id 12 gives "Pedido nº 12".
        /// </summary>
        public async void CompartilharPDF(int PediId, string tipo, Cliente cliente = null)
        {
            Tipo = tipo;
            if (await CheckPermission())
            {
                var arquivo = await CriarPDF(PediId, tipo,cliente);
                // The third argument is the string SaveAndView returned inside CriarPDF, passed on
                // unchanged as the file to share.
                await DependencyService.Get<IShare>().Show(tipo + " nº " + PediId, tipo + " nº " + PediId, arquivo);

            }
        }

        /// <summary>
        /// Uses the same name CriarPDF saves under: tipo "Pedido" and id 12 give "Pedido nº
        /// 12.pdf", so the type text and id must match the ones used when the file was created.
        /// </summary>
        public Stream BuscarPDF(int PediId, string tipo)
        {
           return  DependencyService.Get<ISave>().GetFileStream(tipo + " nº "+ PediId+".pdf");

        }
       
        #region Arquivo de texto pdf

        /// <summary>
        /// Returns true at once when storage access is already granted. Otherwise it asks once and
        /// returns whether the status read after the request is Granted, so a refusal gives false
        /// with no second request.
        /// </summary>
        public async Task<bool> CheckPermission()
        {
            var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();

            if (status == PermissionStatus.Granted)
            {
                return true;
            }
            else
            {
                // The value returned by the request is not used; the status is read again on the
                // next line instead.
                await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();

                var status2 = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status2 == PermissionStatus.Granted)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Truncates totalAux toward zero and adds one unless item is a multiple of 20. For
        /// example, totalAux 3.4 with item 45 gives 4, and with item 40 gives 3. Item 0 counts as a
        /// multiple, so it gives the truncated value.
        /// </summary>
        public int Arrendodar(decimal totalAux, int item)
        {
            if (item % 20 != 0)
            {
                return (((int)totalAux) + 1);
            }
            else
            { return (((int)totalAux)); }
        }
        /// <summary>
        /// Walks the lines from CarregarRecibo top to bottom with a running y position, linha, and
        /// starts a new landscape page when linha reaches 550. Returns whatever ISave.SaveAndView
        /// gives back for the saved file.
        /// </summary>
        public async Task<string> CriarPDF(int Pedi_id, string Tipo, Cliente cliente = null)
        {
            LogoGerenciar LogoBaixar = new LogoGerenciar();
            var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;


            
            PdfDocument document = new PdfDocument();
            // With no client passed, the client for this order is loaded, and the object
            // CarregarCliente returns replaces the empty instance.
            if (cliente == null)
            {
                cliente = new Cliente();
                cliente = await cliente.CarregarCliente(Pedi_id);
            }
            TotaisPedido total = new TotaisPedido();
            // Any exception while reading the logo as a bitmap is swallowed and leaves image null;
            // the page loop then skips the logo instead of failing.
            var LogoStream = LogoBaixar.GetLogoStream();
            PdfBitmap image = null;


            try
            {

                image = new PdfBitmap(LogoStream);

            }
            catch (Exception ex)
            {
               
            }
            // CarregarRecibo always returns its fixed, non-empty list, which the indexing with i
            // relies on; i walks it exactly once across all pages.
            List<LinhaPDF> linhaPDF = new List<LinhaPDF>();
            linhaPDF = await CarregarRecibo(Pedi_id, Tipo, cliente);

            bool fim = true;// Fim do documento
            bool imagem = true;
            int i = 0;

            // linha is the y position on the current page, coluna the x position of the current
            // line, and flagColuna the slot (1, 2 or 3) the next small-font field takes in a
            // three-per-row grid.
            int linha = 0;
            int coluna = 0;
            int flagColuna = 1;

            bool colunalinha = false;
            bool pagina = true;

            while (fim)
            {

                // Set before Pages.Add, so the page added next is landscape with 5-point margins;
                // this runs once per page.
                document.PageSettings = new PdfPageSettings(PdfPageOrientation.Landscape); // Orientação da posição da página
                document.PageSettings.Margins.All = 5;
                PdfPage page = document.Pages.Add();
                SizeF clientSize = page.GetClientSize();
                PdfGraphics graphics = page.Graphics;
                pagina = true;
                while (pagina)
                {



                    // The logo is drawn only once, on the first page, 170 points in from the right
                    // edge and 150 by 50 points, and pushes the first text line down by 15.
                    if (imagem && image != null)
                    {
                        graphics.DrawImage(image, clientSize.Width - 170, linha, 150, 50);
                        imagem = false;
                        linha += 15;
                    }
                    // Lines whose layout flag is off are skipped entirely: they neither move linha
                    // nor take a grid slot, so hidden fields leave no gaps in the grid.
                    if (linhaPDF[i].Check)
                    {
          


                        if (linhaPDF[i].Tabela == 0) // Verifica se é um titulo ou conteudo 
                        {
                            coluna = linhaPDF[i].Coluna;
                            // Only 8-point texts without a long underscore run join the grid.
                            // Titles in the 14-point font, separators and signature rules reset
                            // the slot to 1, so each section starts at the left. Example: "Razão
                            // Social" goes at x 15 and 20 points down, "Nome Fantasia" at x 345
                            // and "CNPJ" at x 545 on that same row, and "Código" back at x 15, 15
                            // points lower.
                            if (!linhaPDF[i].Texto.Contains("___________") && linhaPDF[i].Font.Size == 8)
                            {

                                switch (flagColuna)
                                {

                                    case 1: flagColuna++;

                                        break;
                                    case 2:
                                        coluna += 330;
                                        // Zeroing the stored offset keeps this field on the
                                        // previous field's row; the change is written into the
                                        // list entry itself.
                                        linhaPDF[i].Linha = 0;
                                        flagColuna++;
                                        break;
                                    case 3:
                                        coluna += 530;
                                        linhaPDF[i].Linha = 0;
                                        flagColuna = 1;
                                        break;
                                }
                            }
                            else
                            {

                                flagColuna = 1;
                            }

                        }


                        // Applied after the grid step, so slots 2 and 3 add 0 here and only slot 1
                        // moves down.
                        linha = linha + linhaPDF[i].Linha;

                        // Texts longer than 50 characters are split at 40, with the rest drawn 8
                        // points lower. A 60-character address becomes 40 plus 20 characters, and
                        // linha keeps the extra 8. Texts of 41 to 50 characters stay whole, and
                        // underscore separators are never split.
                        if (linhaPDF[i].Texto.Length > 50 && !linhaPDF[i].Texto.Contains("______"))
                        {
                            var parte1 = linhaPDF[i].Texto.Substring(0, 40);
                            var parte2 = linhaPDF[i].Texto.Substring(40);
                            graphics.DrawString(parte1, linhaPDF[i].Font, PdfBrushes.Black, new PointF(coluna, linha));
                            linha += 8;
                            graphics.DrawString(parte2, linhaPDF[i].Font, PdfBrushes.Black, new PointF(coluna, linha));

                        }
                        else
                        {
                            graphics.DrawString(linhaPDF[i].Texto, linhaPDF[i].Font, PdfBrushes.Black, new PointF(coluna, linha));


                        }

                        // The items heading is found by exact text, so it must equal the "Itens do
                        // " + Tipo entry that CarregarRecibo built with the same Tipo; the table
                        // is inserted right after it.
                        if (linhaPDF[i].Texto == "Itens do " + Tipo)
                        {
                            linha = linha + 30;
                            bool industria = false;
                            // The table is loaded only here, once the heading is reached, and is
                            // drawn at x 10, 30 points below the heading.
                            var tabela = await total.CarregarTabela(Pedi_id, cliente);
                            int j = tabela.Rows.Count;
                            var colunas = tabela.Columns.Cast<PdfColumn>().ToList();
                            // An Indústria or Produto column marks the taller item layout, for
                            // which each row is given 45 points instead of 15.
                            foreach (PdfColumn c in colunas)
                            {
                                if (c.ColumnName == "Indústria" || c.ColumnName == "Produto")
                                {
                                    industria = true;
                                }
                            }
                            if (colunas.Count != 0)
                            {
                                if (industria)
                                {
                                    tabela.Draw(page, new PointF(10, linha));
                                    // linha advances by an estimate from the row count, not by
                                    // anything returned from Draw: (rows + 1) × 45, so 4 rows give
                                    // 5 × 45 = 225 points.
                                    linha = ((j + 1) * 45) + linha;
                                }
                                else
                                {
                                    tabela.Draw(page, new PointF(10, linha));
                                    linha = ((j + 1) * 15) + linha;
                                }



                            }
                            else
                            {
                                // With no columns, a notice in 10-point Helvetica takes the
                                // table's place at the heading's x position and adds 8 points.
                                string SemItem = "Não há nenhum item na tabela";

                                PdfFont fonte = new PdfStandardFont(PdfFontFamily.Helvetica, 10);
                                graphics.DrawString(SemItem, fonte, PdfBrushes.Black, new PointF(coluna, linha));
                                linha += 8;
                            }

                        }
                        // For Tabela 1 lines, Coluna is added to the current x after drawing, so
                        // the next Tabela 1 line is placed further right from this one.
                        if (linhaPDF[i].Tabela == 1)
                        {
                            coluna += linhaPDF[i].Coluna;
                        }
                        if (colunalinha)
                        {
                            coluna = linhaPDF[i].Coluna;
                            colunalinha = false;
                        }
                    }
                    // Reaching 550 ends the page after the current line; the next outer pass adds
                    // a page and restarts at y 0. The check runs after drawing, so the last line
                    // on a page can begin just under 550.
                    if (linha >= 550)
                    {
                        linha = 0;
                        pagina = false;
                    }
                    // The last index ends both loops, even in the middle of a page.
                    if ((linhaPDF.Count() - 1) == i)
                    {
                        pagina = false;
                        fim = false;
                    }
                    i++;
                }
            }


            // The whole document is written to memory and closed before the stream goes to
            // SaveAndView under the name shared with BuscarPDF.
            MemoryStream stream = new MemoryStream();
            document.Save(stream);
            document.Close(true);


            return DependencyService.Get<ISave>().SaveAndView(Tipo+" nº " + Pedi_id + ".pdf", "application/pdf", stream);
        }
        /// <summary>
        /// Returns true at the first column named Indústria or Nome do Produto, and false when none
        /// matches or the list is empty.
        /// </summary>
        public bool ColunaTitulo(List<PdfColumn> colunas)
        {

            foreach (PdfColumn c in colunas)
            {
                if (c.ColumnName == "Indústria" || c.ColumnName == "Nome do Produto")
                {
                    return true;
                }

            }
            return false;
        }


        /// <summary>
        /// Returns every line the document can contain, in drawing order. Each entry has its text,
        /// font, vertical offset from the previous drawn line, x position and a Check flag taken
        /// from the layout.
        /// </summary>
        public async Task<List<LinhaPDF>> CarregarRecibo(int Pedi_id, string Tipo, Cliente cliente)
        {

             // The industry name comes from BusinessRule.Get with R35007 and the order id, and is
             // shown in the order section.
             string INdustria = DraroVio.BusinessRule.Get<string, int>(new R35007(), Pedi_id);

            Usuario usuario = new Usuario();
            // A fresh layout is created and Chek runs on it before any of its flags is read below,
            // and the result is kept in the pedidoLayout property.
            pedidoLayout = new PedidoLayout(0);
            usuario.CarregarDadosUusario();

            // Vertical offsets: 15 between fields and 20 before titles and before a section's
            // first field. In CriarPDF, grid slots 2 and 3 override these with 0.
            int distanciaNormal = 15;
            int distanciaTitulo = 20;
            #region Checagem de layout
            pedidoLayout.Chek();

            #endregion

            #region Fontes
         

            // CriarPDF places only the 8-point font in its three-column grid, so the font chosen
            // for an entry also decides whether it flows across or sits alone at the left.
            PdfFont fonteEntresseiro = new PdfStandardFont(PdfFontFamily.Helvetica, 14, PdfFontStyle.Bold);
            PdfFont fonteMedio = new PdfStandardFont(PdfFontFamily.Helvetica, 8);
            #endregion
            // The signature rules sit 50 points below the totals. The seller rule's offset of -10
            // brings it back to the buyer rule's row at x 500, and each name goes 10 points under
            // its rule. The "Itens do " + Tipo text must stay as written, because CriarPDF matches
            // it to insert the table.
            return new List<LinhaPDF>()
            {
               #region Cabeçalho do Cliente
                new LinhaPDF() {Texto =UserSession.CustomerName, Font = fonteEntresseiro, Linha =distanciaTitulo, Coluna = 15, Check=pedidoLayout.RazaoSocial},
                new LinhaPDF() {Texto =usuario.Telefone, Font = fonteMedio, Linha =distanciaTitulo, Coluna = 15,Check=pedidoLayout.TelefoneCliente},
                new LinhaPDF() {Texto ="_________________________________________________________________________________________________________", Font = fonteEntresseiro, Linha =18, Coluna = 15,Check=true},
                #endregion
                #region Informções do Cliente
                new LinhaPDF() {Texto ="Informações sobre o Cliente", Font = fonteEntresseiro, Linha =distanciaTitulo, Coluna = 15, Check=true},
                new LinhaPDF() {Texto ="Razão Social:"+ cliente.RazaoSocial, Font = fonteMedio, Linha =distanciaTitulo, Coluna = 15,Check= pedidoLayout.Razao},
                new LinhaPDF() {Texto ="Nome Fantasia:"+cliente.NomeFantasia, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.NomeFantasia},
                new LinhaPDF() {Texto ="CNPJ:"+cliente.CNPJ, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Cnpj},
                new LinhaPDF() {Texto ="Código:"+cliente.Codigo, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.CodigoCliente},
                new LinhaPDF() {Texto ="Endereço:"+cliente.Endereco, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Ende},
                new LinhaPDF() {Texto ="Inscr. Estadual:"+cliente.InEs, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.IE},
                new LinhaPDF() {Texto ="Inscr. Municipal:"+ cliente.InMu, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.IM},
                new LinhaPDF() {Texto ="Suframa:"+ cliente.Suframa, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Suframa},
                new LinhaPDF() {Texto ="Telefone:"+ cliente.Telefone, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.TelefoneCliente},
                new LinhaPDF() {Texto ="Telefone Adicional:"+ cliente.TelefoneAdd, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.TeleAdd},
                new LinhaPDF() {Texto ="Whatsapp:"+ cliente.Whatsapp, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Whatsapp},
                new LinhaPDF() {Texto ="Fax:"+cliente.Fax, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Fax},
                new LinhaPDF() {Texto ="E-mail:"+cliente.Email, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Email},
                new LinhaPDF() {Texto ="Email NF-e:"+ cliente.EmailNfe, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.EmailNfe},
                new LinhaPDF() {Texto ="Comprador:"+ cliente.Comprador, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Comp},
                new LinhaPDF() {Texto ="E-mail do Comprador:"+ cliente.CompradorEmail, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.EmailC},
                new LinhaPDF() {Texto ="Informações bancárias:"+ cliente.InfoBancaria, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.IB},
                new LinhaPDF() {Texto ="Informações comerciais:"+ cliente.InfoComercial, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.ICCLiente},
                new LinhaPDF() {Texto ="Observação do cliente:"+ cliente.Obs, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.ObsCLiente},

                new LinhaPDF() {Texto ="_________________________________________________________________________________________________________", Font = fonteEntresseiro, Linha =10, Coluna = 15,Check=true},

                #endregion
                #region Informações sobre os Pedidos
                new LinhaPDF() {Texto ="Informações sobre o "+Tipo, Font = fonteEntresseiro, Linha =distanciaTitulo, Coluna = 15,Check=true},
                new LinhaPDF() {Texto ="Número do "+Tipo+":"+cliente.pedido.Numero, Font = fonteMedio, Linha =distanciaTitulo, Coluna = 15,Check=true},
                new LinhaPDF() {Texto = "Indústria:" + INdustria, Font = fonteMedio, Linha = distanciaNormal, Coluna = 15, Check = pedidoLayout.Nome },
                new LinhaPDF() {Texto ="Tabela de Preço:"+cliente.total.Tabela, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.TabPreco},
                new LinhaPDF() {Texto ="Condição de Pagto:"+ cliente.pedido.CondiPag, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.CPag},
                new LinhaPDF() {Texto ="Status:"+ cliente.pedido.Status, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Status},
                new LinhaPDF() {Texto ="Tipo de Frete:"+ cliente.pedido.TipoFrete, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Frete},
                new LinhaPDF() {Texto ="Nota Fiscal:"+ cliente.pedido.Nota, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Nota},
                new LinhaPDF() {Texto ="Data da Venda:"+ cliente.pedido.DataEmissao, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Emissao},
                new LinhaPDF() {Texto ="Data de Validade:"+ cliente.pedido.DataValidade, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Validade},
                new LinhaPDF() {Texto ="Data da Fatura:"+ cliente.pedido.DataFatura, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Fatura},
                new LinhaPDF() {Texto ="Previsão de Entrega:"+ cliente.pedido.PrevisaoEntrega, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Entrega},
                new LinhaPDF() {Texto ="Nº Ordem Compra:"+ cliente.pedido.OrdemCompra, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Ordem},
                new LinhaPDF() {Texto ="Nº na Indústria:" + cliente.pedido.NoIndustria, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.NoIndu},
                new LinhaPDF() {Texto ="Nº Talão:"+ cliente.pedido.Talao, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.Talao},
                new LinhaPDF() {Texto ="Inscrição Estadual da Indústria:"+cliente.IndustriaIE, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.IEIndu},
                new LinhaPDF() {Texto ="End. Entrega:"+ cliente.pedido.EndEntrega, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.EndEntrega},
                new LinhaPDF() {Texto ="End. Cobrança:"+cliente.pedido.EndCobranca, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.EndCobr},

                new LinhaPDF() {Texto ="_________________________________________________________________________________________________________", Font = fonteEntresseiro, Linha =10, Coluna = 15,Check=true},
                #endregion
                #region Transporte
                new LinhaPDF() {Texto ="Informações sobre o Transporte", Font = fonteEntresseiro, Linha = distanciaTitulo, Coluna = 15,Check=true},
                new LinhaPDF() {Texto ="Transportadora:"+cliente.transportadora.Nome, Font = fonteMedio, Linha = distanciaNormal, Coluna = 15,Check= pedidoLayout.NomeTranporte},
                new LinhaPDF() {Texto ="CNPJ:"+cliente.transportadora.CNPJ, Font = fonteMedio, Linha = distanciaNormal, Coluna = 15,Check= pedidoLayout.CnpjTranporte},
                new LinhaPDF() {Texto ="Telefone:"+cliente.transportadora.Telefone, Font = fonteMedio, Linha = distanciaNormal, Coluna = 15,Check= pedidoLayout.TeleTrans},
                new LinhaPDF() {Texto ="Fax:"+cliente.transportadora.Fax, Font = fonteMedio, Linha = distanciaNormal, Coluna = 15,Check= pedidoLayout.FaxTranporte},
                new LinhaPDF() {Texto ="Email:"+cliente.transportadora.Email, Font = fonteMedio, Linha = distanciaNormal, Coluna = 15,Check= pedidoLayout.EmailTranporte},
                new LinhaPDF() {Texto ="Inscrição Estadual:"+cliente.transportadora.InEs, Font = fonteMedio, Linha = distanciaNormal, Coluna = 15,Check= pedidoLayout.InEsTrans},
                new LinhaPDF() {Texto ="Endereço:"+cliente.transportadora.End, Font = fonteMedio, Linha = distanciaNormal, Coluna = 15,Check= pedidoLayout.EndTrans},
                new LinhaPDF() {Texto ="_________________________________________________________________________________________________________", Font = fonteEntresseiro, Linha =10, Coluna = 15,Check=true},
                #endregion
                #region Tabela de Itens
                new LinhaPDF() {Texto ="Itens do "+Tipo, Font = fonteEntresseiro, Linha =distanciaTitulo, Coluna = 15,Check=true},
                new LinhaPDF() {Texto ="_________________________________________________________________________________________________________", Font = fonteEntresseiro, Linha =20, Coluna = 15,Check=true},
                #endregion
                #region Totais
                new LinhaPDF() {Texto ="Totais", Font = fonteEntresseiro, Linha =distanciaTitulo, Coluna = 15,Check=true},
                new LinhaPDF() {Texto ="Desconto:"+cliente.total.Desconto, Font = fonteMedio, Linha =distanciaTitulo, Coluna = 15,Check= pedidoLayout.Desconto},
                new LinhaPDF() {Texto ="Descontos Aplicados:"+cliente.total.DescontoAplicado, Font = fonteMedio, Linha =distanciaTitulo, Coluna = 15,Check= pedidoLayout.DATotal},
                new LinhaPDF() {Texto ="Acréscimo:"+cliente.total.Acrescimo, Font = fonteMedio, Linha =distanciaTitulo, Coluna = 15,Check= pedidoLayout.Acrescimo},
                new LinhaPDF() {Texto ="Total s/ impostos: (R$)"+cliente.total.TotalSemImposto, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.TSTotal},
                new LinhaPDF() {Texto ="Total Itens US$: "+cliente.total.TotalItemUSS, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.TotalItens},
                new LinhaPDF() {Texto ="Desconto R$ Total:"+cliente.total.DescontoReaisTotal, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.TotalDesconto},
                new LinhaPDF() {Texto ="Cotação Dólar: R$"+cliente.total.CotacaoDolar, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.DolarCotacao},
                new LinhaPDF() {Texto ="Qtde Itens:"+cliente.total.QuantidadeItem, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.QtdTotalItems},
                new LinhaPDF() {Texto ="Observacao :"+cliente.pedido.Observacao, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.obsPedido},
                new LinhaPDF() {Texto ="Peso Bruto Total (Kg):"+cliente.total.PesoBrutoToal, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.PesoTotal},
                new LinhaPDF() {Texto ="Peso Líq. Total (Kg):"+cliente.total.PesoLiquidoTotal, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.PesoLiTotal},
                new LinhaPDF() {Texto ="Volume Total:"+cliente.total.VolumeTotal, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.TotalVolume},
                new LinhaPDF() {Texto ="IPI: R$"+cliente.total.IPIReais, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.IPITotal},
                new LinhaPDF() {Texto ="ST: R$"+cliente.total.STReais, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.STTotal},
                new LinhaPDF() {Texto ="Frete: R$"+cliente.total.Frente, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.FreteTotal},
                new LinhaPDF() {Texto ="Total Final: R$"+cliente.total.TotalFinal, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.FinalTotal},
                new LinhaPDF() {Texto ="Informação sobre Descarga:"+cliente.pedido.InfoDescarga, Font = fonteMedio, Linha =distanciaNormal, Coluna = 15,Check= pedidoLayout.infoDescarga},


                new LinhaPDF() {Texto ="__________________________", Font = fonteMedio, Linha =50, Coluna = 220,Check= pedidoLayout.AssinaturaComprador},
                new LinhaPDF() {Texto =cliente.pedido.Comprador+"-Comprador", Font = fonteMedio, Linha =10, Coluna = 220,Check= pedidoLayout.AssinaturaComprador},
                new LinhaPDF() {Texto ="__________________________", Font = fonteMedio, Linha =-10, Coluna = 500,Check= pedidoLayout.AssinaturaVendedor},
                new LinhaPDF() {Texto =cliente.pedido.Vendedor+"-Vendedor", Font = fonteMedio, Linha =10, Coluna = 500, Check= pedidoLayout.AssinaturaVendedor},
                #endregion

            };

        }
        /// <summary>
        /// async void. Of everything here, only the passed image is drawn on graphics, at x 110 on
        /// the top edge, 300 by 100 points.
        /// </summary>
        public async void carregarCriarPDF(PdfGraphics graphics, int Pedi_id, int pagina, PdfBitmap image)
        {
            Pedido pedido = new Pedido();
            Cliente cliente = new Cliente();
            Usuario usuario = new Usuario();
            pedido.CarreagarPedido(Pedi_id);
            cliente.CarregarCliente(Pedi_id);
            usuario.CarregarDadosUusario();
            PdfFont fonteVendas = new PdfStandardFont(PdfFontFamily.Helvetica, 30, PdfFontStyle.Bold);
            PdfFont fonteMedia = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
            int inicioPalavra = 0;



            graphics.DrawImage(image, 110, inicioPalavra, 300, 100);
        }
        #endregion






    }
}

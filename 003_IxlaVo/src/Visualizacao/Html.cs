/*
 * Builds the HTML templates of an order view once, when the type is first used. There is a full
 * page for other platforms and one with a mobile viewport tag for iOS, plus row templates for
 * items and instalments. Each section is generated from an (Id, Rotulo) table, so every field
 * yields a row or a column that carries a visibility placeholder and a value placeholder keyed by
 * the same id. Filling those placeholders is left to the code that takes these strings.
 */
using System.Linq;
using System.Text;

namespace IxlaVo.Visualizacao
{
    /// <summary>
    /// The HTML of an order's view (Page1). "{[value=N]}" takes the value of layout option N and
    /// "display:{[id=N]}" hides its row or column when the option is off; "{value=fontSize}" is the
    /// zoom.
    /// </summary>
    internal static class Html
    {
        /// <summary>
        /// Each table pairs a layout option id with the label printed next to or above its value.
        /// The array order is the order of display.
        /// </summary>
        private static readonly (int Id, string Rotulo)[] Empresa =
        {
            (73, "Telefone"), (9, "Indústria"), (116, "IE da Indústria"), (131, "CNPJ da Indústria")
        };

        private static readonly (int Id, string Rotulo)[] Cliente =
        {
            (6, "Razão Social"), (7, "Nome Fantasia"), (103, "Código"), (24, "Código na Indústria"), (26, "CNPJ/CPF"), (91, "RG"),
            (27, "Inscrição Estadual"), (69, "Inscrição Municipal"), (28, "Suframa"), (25, "Endereço"), (127, "Complemento"),
            (29, "Telefone"), (125, "WhatsApp"), (32, "Telefone Adicional"), (31, "Fax"), (30, "E-mail"), (88, "E-mail NF-e"),
            (8, "Comprador"), (115, "E-mail do Comprador"), (104, "Informações Bancárias"), (105, "Informações Comerciais"), (33, "Observação")
        };

        private static readonly (int Id, string Rotulo)[] Pedido =
        {
            (70, "Status"), (93, "Tabela de Preço"), (35, "Condição de Pagamento"), (10, "Tipo de Frete"), (89, "Nota Fiscal"),
            (11, "Emissão"), (117, "Validade"), (12, "Fatura"), (34, "Previsão de Entrega"), (36, "Ordem de Compra"),
            (37, "Nº na Indústria"), (38, "Talão"), (39, "Endereço de Entrega"), (40, "Endereço de Cobrança"),
            (64, "Comprador"), (65, "Vendedor"), (30001, "Código de Rastreio")
        };

        private static readonly (int Id, string Rotulo)[] Transporte =
        {
            (13, "Nome"), (43, "CNPJ"), (41, "Telefone"), (42, "Fax"), (14, "E-mail"), (44, "Inscrição Estadual"), (45, "Endereço")
        };

        /// <summary>
        /// Read both by the header row in Montar and by ItensPedido, so header cells and item cells
        /// stay aligned as long as both use this one array.
        /// </summary>
        private static readonly (int Id, string Rotulo)[] Itens =
        {
            (72, "Item"), (123, "Loc. no Estoque"), (15, "Código"), (16, "Produto"), (111, "Obs do Item"), (57, "Cód. Barras"),
            (106, "Medida"), (90, "Indústria"), (124, "Preço Emb."), (99, "Marca"), (100, "Cód. Original"), (17, "Cor"),
            (71, "Emb./Un."), (121, "Unidade"), (122, "Embalagem"), (107, "NCM"), (108, "Modelo"), (130, "Categoria"),
            (47, "Qtde"), (126, "Tabela"), (78, "US$"), (48, "Unitário R$"), (49, "Unit. c/ Imp. R$"), (50, "R$ Tabela"),
            (52, "IPI %"), (53, "IPI R$"), (54, "ST %"), (55, "ST R$"), (56, "Peso"), (92, "Desc. Aplicado"),
            (113, "Desconto R$"), (80, "Total US$"), (81, "Total c/ Imp. US$"), (51, "Total R$"), (75, "Total c/ Imp. R$")
        };

        private static readonly (int Id, string Rotulo)[] Totais =
        {
            (82, "Total Itens US$"), (118, "Acréscimo"), (119, "Desconto"), (87, "Descontos Aplicados"), (76, "Total s/ Impostos"),
            (114, "Desconto R$ Total"), (85, "Cotação Dólar"), (58, "Qtde Itens"), (61, "Peso Bruto Total"),
            (102, "Peso Líq. Total"), (95, "Volume Total"), (59, "IPI"), (60, "ST"), (68, "Frete"), (132, "Total Tabela"),
            (23, "Total Final"), (62, "Observação do Pedido"), (120, "Informações de Descarga")
        };

        /// <summary>
        /// Static field initializers run in textual order. The arrays above must stay declared
        /// before these two fields, or Montar would read null arrays.
        /// </summary>
        public static readonly string Template = Montar(false);
        public static readonly string TemplateIos = Montar(true);

        /// <summary>One item row; "{[ItemTamanho]}" takes its size grid.</summary>
        public static readonly string ItensPedido =
            "<tr>" + string.Concat(Itens.Select(c => $"<td style='display:{{[id={c.Id}]}}'>{{[value={c.Id}]}}" + (c.Id == 16 ? "{[ItemTamanho]}" : "") + "</td>")) + "</tr>";

        /// <summary>One instalment row.</summary>
        public static readonly string ParcelaRecebimento =
            "<tr><td>{[value=ppNum]}</td><td>{[value=ppVencimento]}</td><td>{[value=ppValor]}</td><td>{[value=ppTipoDoc]}</td><td>{[value=ppPago]}</td></tr>";

        private static string Montar(bool ios)
        {
            var h = new StringBuilder();
            h.Append("<html><head><meta charset='utf-8'/>");
            if (ios)
                h.Append("<meta name='viewport' content='width=device-width, initial-scale=1'/>");
            // This is plain concatenation, not an interpolated string, so the CSS braces and the
            // placeholders are written with single braces and land in the output exactly as typed.
            h.Append("<style>@page{size:{[value=PageStyle]};} body{font-family:sans-serif;font-size:{value=fontSize}pt;}")
             .Append(" table{border-collapse:collapse;width:100%;} td,th{border:1px solid #000;padding:2px;} h3{margin:8px 0 2px;}</style></head><body>")
             .Append("<table><tr><td style='border:0'><img src='{[value=logoConta]}' style='max-height:60px'/></td>")
             .Append("<td style='border:0;display:{[id=5]}'><b>{[value=5]}</b></td>")
             .Append("<td style='border:0'><img src='{[value=4]}' style='max-height:60px'/></td></tr></table>")
             .Append("<h2>{[value=tPedido]} nº {[value=nPedido]}</h2><p>{[value=dtHrAtual]} - {[value=schema]}</p>");
            Secao(h, "Empresa", Empresa);
            Secao(h, "Cliente", Cliente);
            Secao(h, "Informações sobre o Pedido", Pedido);
            Secao(h, "Informações sobre o Transporte", Transporte);
            // Unlike the other sections, the items table has one column per option. Because each
            // th and its matching td carry the same {[id=N]} placeholder, turning option N off
            // hides the whole column.
            h.Append("<h3>Itens do {[value=tPedido]}</h3><table><tr>")
             .Append(string.Concat(Itens.Select(c => $"<th style='display:{{[id={c.Id}]}}'>{c.Rotulo}</th>")))
             .Append("</tr>{[value=ItensPedido]}</table><p>Itens: {[value=qtdeItens]} - Total: {[value=totalItens]}</p>");
            Secao(h, "Totais", Totais);
            h.Append("<h3>Parcelas</h3><table><tr><th>Nº</th><th>Vencimento</th><th>Valor</th><th>Documento</th><th>Pago</th></tr>")
             .Append("{[value=PedidoParcelas]}</table></body></html>");
            return h.ToString();
        }

        private static void Secao(StringBuilder h, string titulo, (int Id, string Rotulo)[] campos)
        {
            h.Append("<h3>").Append(titulo).Append("</h3><table>");
            // Each field becomes a two-cell row. For id 26 the row gets style='display:{[id=26]}',
            // the bold label 'CNPJ/CPF' and '{[value=26]}'. The doubled braces in the interpolated
            // string are what keep the placeholder braces literal.
            foreach (var c in campos)
                h.Append($"<tr style='display:{{[id={c.Id}]}}'><td><b>{c.Rotulo}</b></td><td>{{[value={c.Id}]}}</td></tr>");
            h.Append("</table>");
        }
    }
}

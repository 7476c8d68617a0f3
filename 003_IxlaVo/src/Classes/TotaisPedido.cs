using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Pdf.Tables;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Classes
{
    /// <summary>The item tables of an order: its size grid and the items table of its PDF.</summary>
    public class TotaisPedido
    {
        /// <summary>
        /// The order's size-grid rows with a positive quantity, and how many distinct sizes they use.
        /// </summary>
        public async Task<(int, DataTable)> PreparaGrade(int pediId)
        {
            using (Data dados = new Data())
            {
                dados.Sql = @"SELECT pixg_grade,pixg_valor,pixg_qtde,pixg_ordem,pixg_peit_id FROM pedido_item
                              INNER JOIN pedido_item_x_grade ON (peit_id=pixg_peit_id AND pixg_qtde > 0)
                              WHERE peit_pedi_id=@peit_pedi_id";
                dados.AddParameter("@peit_pedi_id", pediId);
                var tabela = await dados.GetDataTable();
                int grades = tabela.AsEnumerable().Select(l => l["pixg_grade"].ToString()).Distinct().Count();
                return (grades, tabela);
            }
        }

        /// <summary>
        /// The items table of the order's PDF, one row per item of the customer's loaded order (the
        /// items are loaded here when the customer has none yet).
        /// </summary>
        public async Task<PdfLightTable> CarregarTabela(int pediId, Cliente cliente)
        {
            if (cliente.PedidoItem == null || cliente.PedidoItem.Count == 0)
                cliente = await new PedidoItemVisualizacao().CarregarItemPedido(pediId, cliente);

            var itens = new DataTable();
            itens.Columns.Add("Código");
            itens.Columns.Add("Produto");
            if (cliente.VariasIndustrias)
                itens.Columns.Add("Indústria");
            itens.Columns.Add("Qtde");
            itens.Columns.Add("Unitário");
            itens.Columns.Add("Total");

            foreach (var item in cliente.PedidoItem)
            {
                var linha = itens.NewRow();
                linha["Código"] = item.Codigo;
                linha["Produto"] = item.Produto;
                if (cliente.VariasIndustrias)
                    linha["Indústria"] = item.Industria;
                linha["Qtde"] = item.Quantidade;
                linha["Unitário"] = item.UnitReais;
                linha["Total"] = item.TotalReais;
                itens.Rows.Add(linha);
            }

            return new PdfLightTable { DataSource = itens };
        }
    }
}

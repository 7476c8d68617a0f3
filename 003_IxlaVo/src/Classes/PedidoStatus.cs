/*
 * Reads the local pedido_status and pedido tables through the Data helper to translate between
 * status names, status ids and the status of one order. Each method opens and disposes its own
 * Data instance, sets Sql, binds any parameter and awaits one query, so calls share no state and
 * may run in any order. The Status and Pest_id properties only carry the rows built by
 * ListaStatus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Classes
{
    public class PedidoStatus
    {
        public string Status { get; set; }
        public int Pest_id { get; set; }

        /// <summary>
        /// Returns an empty list when the table has no rows, and null only when GetDataTable yields
        /// null. No ORDER BY is given, so rows come in whatever order the query returns them.
        /// </summary>
        public async Task<List<PedidoStatus>> ListaStatus()
        {
            var ListaStatus = new List<PedidoStatus>();

            using (Data data = new Data())
            {
                data.Sql = $"SELECT p.pest_nome , p.pest_id FROM pedido_status as p ";

                var Lista = await data.GetDataTable();
                if (Lista != null)
                {
                    foreach (DataRow item in Lista.AsEnumerable())
                    {
                        PedidoStatus pedido = new PedidoStatus();

                        pedido.Status = item["pest_nome"].ToString();
                        pedido.Pest_id = Convert.ToInt32(item["pest_id"]);
                        ListaStatus.Add(pedido);
                    }
                    return ListaStatus;
                }
            }
            return null;
        }

        public async Task<int> SelecionaStatusIdPedido(int id_pedido)
        {
            using (Data data = new Data())
            {
                data.Sql = $@"SELECT p.pedi_pest_id FROM pedido as p WHERE P.pedi_id=@pedi_id";
                data.AddParameter("@pedi_id", id_pedido);

                var Lista = await data.GetFirstRow();
                // A missing order and a NULL pedi_pest_id both become 0, so callers cannot tell
                // the two apart.
                return (Lista == null || Lista["pedi_pest_id"] is DBNull) ? 0 : Convert.ToInt32(Lista["pedi_pest_id"]);

            }
        }
        public async Task<string> SelecionaStatusIdStatus(int id_status)
        {
            using (Data data = new Data())
            {
                data.Sql = $@"SELECT p.pest_nome , p.pest_id FROM pedido_status as p WHERE P.pest_id=@Status";
                data.AddParameter("@Status", id_status);

                var Lista = await data.GetFirstRow();
                if (Lista != null)
                {
                    return Lista["pest_nome"].ToString();
                }
            }
            return null;
        }
        public async Task<int> SelecionaStatus(string status)
        {
            using (Data data = new Data())
            {
                data.Sql = $@"SELECT p.pest_nome , p.pest_id FROM pedido_status as p WHERE P.pest_nome=@Status";
                data.AddParameter("@Status", status);

                var Lista = await data.GetFirstRow();
                if (Lista != null)
                {
                    // An unknown name falls through to 0, the same value SelecionaStatusIdPedido
                    // uses for no status.
                    return Convert.ToInt32(Lista["pest_id"]);
                }
            }
            return 0;
        }
    }
}

/*
 * Records visits tied to a check-in and lists the signed-in user's visits within a date range.
 * CriarVisitaIn inserts the link between a customer and a check-in row. BuscarVisitaFiltro loads
 * every undeleted visit of the user with its check-in time and position, then filters by date and
 * sorts in memory. How the customer's name is chosen depends on the cliente row joined through
 * UserSession.CustomerID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Classes
{
    /// <summary>
    /// A visit to a customer (table visita), opened by a check-in whose time and position it shows.
    /// </summary>
    public class Visita
    {
        public int VisitaId { get; set; }
        public int ClienteId { get; set; }
        public string NomeCliente { get; set; }
        public DateTime DataVisita { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>Opens a visit at the customer from the given check-in.</summary>
        public async Task CriarVisitaIn(int clienteId, int visitaCheckId)
        {
            using (Data dados = new Data())
            {
                dados.Sql = "INSERT INTO visita (visi_cont_id, visi_vich_id_in) VALUES (@visi_cont_id, @visi_vich_id_in)";
                dados.AddParameter("@visi_cont_id", clienteId);
                dados.AddParameter("@visi_vich_id_in", visitaCheckId);
                await dados.ExecuteQuery();
            }
        }

        /// <summary>
        /// The user's visits whose check-in falls between the two dates (text in the current culture, in
        /// either order), oldest first.
        /// </summary>
        public async Task<List<Visita>> BuscarVisitaFiltro(string dataInicial, string dataFinal)
        {
            // DateTime.Parse throws FormatException on text that the current culture cannot read.
            // Nothing in this method catches it.
            DateTime d1 = DateTime.Parse(dataInicial, CultureInfo.CurrentCulture);
            DateTime d2 = DateTime.Parse(dataFinal, CultureInfo.CurrentCulture);
            // When d1 is later than d2, inicio takes d2 and fim takes d1, so the caller may pass
            // the two texts in either order.
            DateTime inicio = d1 < d2 ? d1 : d2;
            DateTime fim = d1 < d2 ? d2 : d1;

            using (Data dados = new Data())
            {
                // The CASE shows the trade name when clie_ident_clie_nome is 0 and the legal name
                // otherwise. With no joined cliente row, the flag is null, the comparison is not
                // true, and the legal name is used.
                dados.Sql = @"SELECT visi_id, visi_cont_id, vich_data, vich_latitude, vich_longitude,
                              (CASE WHEN clie_ident_clie_nome = 0 THEN cont_nome_fantasia ELSE cont_razao_social END) AS cont_nome
                              FROM visita
                              INNER JOIN visita_check ON (vich_id = visi_vich_id_in)
                              INNER JOIN conta ON (cont_id = visi_cont_id)
                              LEFT JOIN public.cliente ON (clie_id = @clie_id)
                              WHERE visita.excluido = 0 AND vich_cola_id = @cola_id";
                dados.AddParameter("@clie_id", UserSession.CustomerID);
                dados.AddParameter("@cola_id", UserSession.UserID);
                var tabela = await dados.GetDataTable();
                // All of the user's visits are read, and the date range is applied here in memory.
                // A null latitude or longitude becomes 0. If the start text carries a time of day,
                // inicio keeps it, so earlier check-ins on that day are left out. The end bound is
                // midnight after fim's day, so a check-in at 23:59 on that day is included.
                return tabela.AsEnumerable()
                    .Select(l => new Visita
                    {
                        VisitaId = Convert.ToInt32(l["visi_id"]),
                        ClienteId = Convert.ToInt32(l["visi_cont_id"]),
                        NomeCliente = Convert.ToString(l["cont_nome"]),
                        DataVisita = Convert.ToDateTime(l["vich_data"]),
                        Latitude = l["vich_latitude"] is DBNull ? 0 : Convert.ToDouble(l["vich_latitude"]),
                        Longitude = l["vich_longitude"] is DBNull ? 0 : Convert.ToDouble(l["vich_longitude"])
                    })
                    .Where(v => v.DataVisita >= inicio && v.DataVisita < fim.Date.AddDays(1))   // the end day counts whole
                    .OrderBy(v => v.DataVisita)
                    .ToList();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Classes
{
    /// <summary>
    /// The signed-in user as a seller (colaborador of type PREPOSTO). A seller with rows in
    /// cliente_x_preposto sees only the customers assigned to him; one with rows in preposto_x_zona
    /// sees only the customers of his regions; the assignment wins when both exist.
    /// </summary>
    public static class Vendedor
    {
        /// <summary>Cached answer of SouVendedor; null means "ask the database again".</summary>
        public static bool? EuSouVendedor { get; set; }

        public static async Task<bool> SouVendedor()
        {
            if (EuSouVendedor == null)
            {
                using (Data dados = new Data())
                {
                    dados.Sql = "SELECT cola_tipo FROM colaborador WHERE cola_id=@cola_id";
                    dados.AddParameter("@cola_id", UserSession.UserID);
                    EuSouVendedor = await dados.GetString() == "PREPOSTO";
                }
            }
            return EuSouVendedor.Value;
        }

        public static async Task<bool> VejoApenasClientesAtribuidos()
        {
            return await Contar("SELECT COUNT(*) FROM cliente_x_preposto WHERE cxpr_cola_id=@cola_id") > 0;
        }

        public static async Task<bool> VejoApenasClientesDaRegiao()
        {
            return await Contar("SELECT COUNT(*) FROM preposto_x_zona WHERE pxzo_cola_id=@cola_id") > 0;
        }

        public static async Task<List<int>> ObterRegioesID()
        {
            using (Data dados = new Data())
            {
                dados.Sql = "SELECT pxzo_zona_id FROM preposto_x_zona WHERE pxzo_cola_id=@cola_id";
                dados.AddParameter("@cola_id", UserSession.UserID);
                var tabela = await dados.GetDataTable();
                return tabela.AsEnumerable().Select(l => Convert.ToInt32(l["pxzo_zona_id"])).ToList();
            }
        }

        /// <summary>Assigns a customer to the signed-in seller, inside the caller's transaction.</summary>
        public static async Task AssociaClienteVendedor(int idCliente, Data dados)
        {
            dados.Sql = "INSERT INTO cliente_x_preposto (cxpr_cont_id, cxpr_cola_id) VALUES (@cxpr_cont_id, @cxpr_cola_id)";
            dados.AddParameter("@cxpr_cont_id", idCliente);
            dados.AddParameter("@cxpr_cola_id", UserSession.UserID);
            await dados.ExecuteQuery();
        }

        /// <summary>
        /// The customer list query of the signed-in seller, with the given columns and order. It keeps
        /// "@cola_id" and "@clie_id" as text for the caller to fill, "conta.excluido=0" for the
        /// status filter and "{0}" for the grid's own filter. Empty when the seller may see no one.
        /// </summary>
        public static async Task<string> ObterSqlClientesDoVendedor(string campos, string ordem)
        {
            string filtro;
            if (await VejoApenasClientesAtribuidos())
                filtro = " AND cont_id IN (SELECT cxpr_cont_id FROM cliente_x_preposto WHERE cxpr_cola_id=@cola_id)";
            else if (await VejoApenasClientesDaRegiao())
                filtro = " AND cont_zona_id IN (SELECT pxzo_zona_id FROM preposto_x_zona WHERE pxzo_cola_id=@cola_id)";
            else
            {
                string ids = await User.GetIdsAllowed(26, 2);
                if (string.IsNullOrEmpty(ids))
                    return string.Empty;
                // The allowed ids are numbers; they are rebuilt from their values, not pasted as text.
                filtro = " AND conta.ys_cola_id IN (" + string.Join(",", ids.Split(',').Select(i => Convert.ToInt32(i.Trim()))) + ")";
            }

            return "SELECT " + campos + @" FROM conta
                    LEFT JOIN nordelio.cep_cidade ON (cida_id = cont_cida_id)
                    LEFT JOIN nordelio.cep_estado ON (esta_id = cida_esta_id)
                    LEFT JOIN public.cliente ON (clie_id = @clie_id)
                    WHERE cont_tipo='CLIENTE' AND conta.excluido=0" + filtro + " {0} ORDER BY " + ordem;
        }

        private static async Task<int> Contar(string sql)
        {
            using (Data dados = new Data())
            {
                dados.Sql = sql;
                dados.AddParameter("@cola_id", UserSession.UserID);
                return await dados.GetInteger();
            }
        }
    }
}

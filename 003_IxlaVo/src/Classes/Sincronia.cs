/*
 * Counts local records still waiting to be synchronized, meaning rows whose ys_sync column is not
 * null, across six tables. One Data instance is reused for all six queries by reassigning Sql
 * before each GetDataTable call. The row counts are summed into one total.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using DraroVio;
using DraroVio.Dados.SQLite;
using System.Data;

namespace IxlaVo.Classes
{
   public static class Sincronia
    {
        /// <summary>
        /// Example: 2 pending pedido rows, 3 pending conta rows and none elsewhere return 5.
        /// </summary>
        public static async Task<int> CheckUnsyncedData()
        {
            int contDados = 0;
            // If any query throws, the exception is swallowed and the sum gathered so far is
            // returned, so a failure midway yields a partial count instead of an error.
            try
            {
                using (Data dados = new Data())
                {
                    dados.Sql = $@"SELECT pedido.ys_sync
                                  FROM pedido
                                  WHERE pedido.ys_sync is not null";
                    DataTable lista = await dados.GetDataTable();
                    // Only the row count is used; the ys_sync values themselves are not read.
                    contDados = contDados + lista.Rows.Count;

                    dados.Sql = $@"SELECT conta.ys_sync
                                  FROM conta
                                  WHERE conta.ys_sync is not null";
                    lista = await dados.GetDataTable();
                    contDados = contDados + lista.Rows.Count;

                    dados.Sql = $@"SELECT colaborador.ys_sync
                                  FROM colaborador
                                  WHERE colaborador.ys_sync is not null";
                    lista = await dados.GetDataTable();
                    contDados = contDados + lista.Rows.Count;

                    dados.Sql = $@"SELECT produto.ys_sync
                                  FROM produto
                                  WHERE produto.ys_sync is not null";
                    lista = await dados.GetDataTable();
                    contDados = contDados + lista.Rows.Count;

                    dados.Sql = $@"SELECT agenda.ys_sync
                                  FROM agenda
                                  WHERE agenda.ys_sync is not null";
                    lista = await dados.GetDataTable();
                    contDados = contDados + lista.Rows.Count;

                    dados.Sql = $@"SELECT anexo.ys_sync
                                  FROM anexo
                                  WHERE anexo.ys_sync is not null";
                    lista = await dados.GetDataTable();
                    contDados = contDados + lista.Rows.Count;
                }
            }
            catch (Exception ex)
            {
            }

            return contDados;

        }
    }
        
}

/*
 * Reads and writes the prod_status column of one produto row in the local database; each call
 * opens and disposes its own Data instance.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using DraroVio;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Classes
{
    public class Produto
    {
        public string prod_status { get; set; }
        public Produto()
        {
        }
        public async Task<bool> AtualizarProduto(int prod_id, string status)
        {
            using (Data data = new Data())
            {
                data.Sql =
                $@"UPDATE produto 
                    SET prod_status = @prod_status 
                WHERE prod_id=@prod_id ";

                data.AddParameter("@prod_id", prod_id);
                data.AddParameter("@prod_status", status);

                // The result is whatever ExecuteQuery reports; an id that matches no row updates
                // nothing.
                return await data.ExecuteQuery();
            }
        }

        public async Task<bool> BuscarStatus(int prod_id)
        {
            using (Data data = new Data())
            {
                data.Sql =
                $@" SELECT prod_status FROM produto WHERE prod_id = @prod_id";

                data.AddParameter("@prod_id", prod_id);
                var dr = await data.GetFirstRow();
                // The value is kept in prod_status. A NULL column becomes an empty string through
                // DBNull.ToString, so NULL and empty both make the method return true.
                prod_status = dr["prod_status"].ToString();

                if (string.IsNullOrEmpty(prod_status))
                {
                    return true;
                }

                return false;


            }
        }
    }
}

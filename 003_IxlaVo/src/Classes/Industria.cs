/*
 * Looks up how many decimal places an account uses, either by account id or through a product's
 * account. Both methods write any exception to SystemLog and return 0.
 */
using System;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;

namespace IxlaVo.Classes
{
    public class Industria
    {
        public static async Task<int> GetCasasDecimais(int id)
        {
            try
            {
                using (Data dados = new Data())
                {
                    dados.Sql = @"SELECT cont_casas_decimais FROM conta WHERE cont_id=@cont_id";
                    dados.AddParameter("@cont_id", id);
                    // Converts the returned scalar to int. A result that cannot be converted
                    // throws, which the catch below turns into 0.
                    return Convert.ToInt32(await dados.GetObject());
                }
            }
            catch (Exception e)
            {
                SystemLog.Write(e);
                return 0;
            }
        }

        public static async Task<int> GetCasasDecimaisPeloProduto(int id)
        {
            try
            {
                using (Data dados = new Data())
                {
                    // Filtering on prod_id keeps only rows where the join matched, so the query
                    // yields the decimal places of that product's account.
                    dados.Sql = @"SELECT cont_casas_decimais FROM conta
                                  LEFT JOIN produto ON (cont_id = prod_cont_id)
                                  WHERE prod_id=@prod_id";
                    dados.AddParameter("@prod_id", id);
                    return Convert.ToInt32(await dados.GetObject());
                }
            }
            catch (Exception e)
            {
                SystemLog.Write(e);
                return 0;
            }
        }
    }
}

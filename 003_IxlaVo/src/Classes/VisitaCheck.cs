using System;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Classes
{
    /// <summary>
    /// One check-in (Check 0) or check-out (Check 1) of the signed-in user at a customer, with the
    /// time and the device position (table visita_check).
    /// </summary>
    public class VisitaCheck
    {
        public int VisitaCheckId { get; set; }
        public int Check { get; set; }
        public string DataCheck { get; set; }

        /// <summary>Loads the user's last check at the customer; false when there is none.</summary>
        public async Task<bool> UltimaVisitaCheck(int clienteId)
        {
            using (Data dados = new Data())
            {
                dados.Sql = @"SELECT vich_id, vich_check, vich_data FROM visita_check
                              WHERE vich_cont_id=@vich_cont_id AND vich_cola_id=@vich_cola_id
                              ORDER BY vich_id DESC LIMIT 1";
                dados.AddParameter("@vich_cont_id", clienteId);
                dados.AddParameter("@vich_cola_id", UserSession.UserID);
                var linha = await dados.GetFirstRow();
                if (linha == null)
                    return false;
                VisitaCheckId = Convert.ToInt32(linha["vich_id"]);
                Check = Convert.ToInt32(linha["vich_check"]);
                DataCheck = Convert.ToDateTime(linha["vich_data"]).ToString();
                return true;
            }
        }

        /// <summary>Records a check (0 in, 1 out) where the user stands and returns its id.</summary>
        public async Task<int> CriarVisitaCheck(int check, Usuario usuario, int clienteId)
        {
            using (Data dados = new Data())
            {
                dados.Sql = @"INSERT INTO visita_check (vich_cont_id, vich_cola_id, vich_check, vich_data, vich_latitude, vich_longitude)
                              VALUES (@vich_cont_id, @vich_cola_id, @vich_check, @vich_data, @vich_latitude, @vich_longitude);
                              SELECT last_insert_rowid();";
                dados.AddParameter("@vich_cont_id", clienteId);
                dados.AddParameter("@vich_cola_id", UserSession.UserID);
                dados.AddParameter("@vich_check", check);
                dados.AddParameter("@vich_data", DateTime.Now);
                dados.AddParameter("@vich_latitude", usuario?.Mylatitude ?? 0);
                dados.AddParameter("@vich_longitude", usuario?.Mylongitude ?? 0);
                return await dados.GetInteger();
            }
        }
    }
}

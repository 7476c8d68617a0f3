using System;
using System.Threading.Tasks;
using Plugin.Geolocator;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;

namespace IxlaVo.Classes
{
    /// <summary>
    /// The signed-in user (colaborador): the phone printed on documents and the device position used
    /// by check-ins.
    /// </summary>
    public class Usuario
    {
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public double Mylatitude { get; private set; }
        public double Mylongitude { get; private set; }

        /// <summary>
        /// Fills the user's data before returning; callers read it on the next line without waiting.
        /// </summary>
        public void CarregarDadosUusario()
        {
            using (Data dados = new Data())
            {
                dados.Sql = "SELECT cola_nome, cola_email, cola_telefone, cola_celular FROM colaborador WHERE cola_id=@cola_id";
                dados.AddParameter("@cola_id", UserSession.UserID);
                var linha = dados.GetFirstRow().GetAwaiter().GetResult();
                if (linha == null)
                    return;
                Nome = Convert.ToString(linha["cola_nome"]);
                Email = Convert.ToString(linha["cola_email"]);
                Telefone = linha["cola_telefone"] is DBNull || linha["cola_telefone"] == null ? Convert.ToString(linha["cola_celular"]) : Convert.ToString(linha["cola_telefone"]);
            }
        }

        /// <summary>Reads the device position; false when it cannot be had.</summary>
        public async Task<bool> MyLocalization()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
                Mylatitude = position.Latitude;
                Mylongitude = position.Longitude;
                return true;
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
                return false;
            }
        }
    }
}

/*
 * Handles the monthly fee: it finds the oldest unpaid charge, opens its payment page in the
 * browser, and reports days left and trial days. OpenPaymentPage and ExisteMensalidade run the
 * same query on fin_cobranca. DaysLeft works from the stored authentication expiry, and
 * TestingDays reads the customer record. OpenPaymentPage, DaysLeft and TestingDays log and absorb
 * errors, while ExisteMensalidade lets them reach the caller.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;
using DraroVio.UI;
using VALNOTRA.Security;

namespace IxlaVo.Classes
{
    public static class Payment
    {
       

        public static async Task OpenPaymentPage()
        {
            try
            {
                using (Data dados = new Data() )
                {
                    // cobr_pago=0 selects unpaid charges, and ordering by emission time with LIMIT
                    // 1 picks the oldest one. The branch below only proceeds for a positive id.
                    dados.Sql = "SELECT cobr_id FROM public.fin_cobranca WHERE cobr_pago=0 ORDER BY datetime(cobr_datahora_emissao) ASC LIMIT 1";

                    int cobr_id = await dados.GetInteger();

                    if (cobr_id > 0)
                    {
                        // The page receives the charge id encoded in base64, plus an
                        // MD5.CalculateMD5Hash value built from the session schema and the id, so
                        // the hash changes when either value changes.
                        var parameter = "(666#" + DraroVio.AccessControl.UserSession.Schema + "$#" + cobr_id.ToString() + "#$)";
                        parameter = MD5.CalculateMD5Hash(parameter);
                        var cob_id64 = DraroVio.Utilities.ParaBase64(cobr_id.ToString());

                        //Abrir no navegador padrão
                        await Browser.OpenAsync(new Uri("https://cobranca.example/EmitirCobranca.aspx?l=" + cob_id64 + "&a=" + parameter));
                    }
                    else
                    {
                        YsToast.Toast("Nenhuma mensalidade em aberto.");
                    }
                }
            }
            catch (Exception Ex)
            {
                SystemLog.Write(Ex);
                YsToast.Toast("Houve um erro ao processar sua mensalidade.");
            }
        }

        /// <summary>
        /// Retorna o número de dias restantes para o usuário pagar a mensalidade.
        /// Caso o retorno for 0, então o usuário está no último dia do pagamento.
        /// </summary>
        /// <returns></returns>
        public static int DaysLeft()
        {
            try
            {
                // Counts the days between now and the expiry and rounds them with Convert.ToInt32,
                // which rounds to the nearest integer with ties to even. For example, 2.6 days
                // gives 3, 2.5 gives 2, and an expiry in the past gives 0.
                double DateDifference = (double)((TimeSpan)(DraroVio.Reg.AuthInfo.ExpirationDate - DateTime.Now)).TotalDays;
                return DateDifference > 0 ? Convert.ToInt32(DateDifference) : 0;
            }
            catch (Exception Ex)
            {
                SystemLog.Write(Ex);
                return 0;
            }
        }

        public static async Task<int> TestingDays()
        {
            try
            {
                using (Data dados = new Data())
                {
                    dados.Sql = "SELECT clie_dias_teste_liberado FROM public.cliente WHERE clie_id=@clie_id";
                    dados.AddParameter("@clie_id", UserSession.CustomerID);
                    return await dados.GetInteger();
                }
            }
            catch (Exception Ex)
            {
                SystemLog.Write(Ex);
                // On failure, a fixed 14 is returned in place of the stored value.
                return 14;
            }
        }

        public static async Task<Boolean> ExisteMensalidade()
        {
            using (Data dados = new Data())
            {
                dados.Sql = "SELECT cobr_id FROM public.fin_cobranca WHERE cobr_pago=0 ORDER BY datetime(cobr_datahora_emissao) ASC LIMIT 1";
                var idFatura = await dados.GetInteger();

                // True only for a positive id, the same test that OpenPaymentPage uses.
                if (idFatura > 0)
                    return true;
                else
                    return false;
            }
        }


    }
}

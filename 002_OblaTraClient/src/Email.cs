/*
 * Fetches the SMTP settings for a numbered instance from the API, with an optional token, and tags
 * the request with the configured system name.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using OblaTra.Common;

namespace OblaTra.Client
{
    public static class Email
    {
        public static async Task<SmtpInfo> ObterInfoSmtp(int instancia, string token = null)
        {
            try
            {
                // Falls back to "NordeLio" when no config file defines SystemName.
                string systemName = Util.GetSystemName() ?? "NordeLio";

                using (var client = new YsHttpClient(Config.UrlBaseApi, token))
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation("sv-system", systemName);
                    client.DefaultRequestHeaders.TryAddWithoutValidation("sv-validate-expiration", "false");
                    var info = await client.GetAsync<SmtpInfo>(string.Format("api/email/{0}", instancia));
                    return info;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from GetSystemName, is rethrown with this message and
                // the original exception as InnerException.
                throw new Exception("Ocorreu um erro ao obter dados do Smtp pela API.", ex);
            }
        }
    }
}

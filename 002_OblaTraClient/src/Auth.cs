/*
 * Client-side authentication against the remote API: Authenticate sends credentials as URL-encoded
 * form data in an asynchronous POST, and GetInfo looks up an existing session synchronously by
 * sending its token and options as sv-* request headers. Both parse the JSON reply into AuthInfo
 * and share only the base address held in Config.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OblaTra.Common;

namespace OblaTra.Client
{
    public static class Auth
    {
        /// <summary>
        /// Retornar as informações do Usuário logado
        /// </summary>
        public async static Task<AuthInfo> Authenticate(string email, string password, string systemName, string schema = null, bool onlyActiveCustomers = false, DateTime? expiration = null)
        {
            using (var client = new YsHttpClient(Config.UrlBaseApi))
            {
                var formData = new Dictionary<string, string>();

                formData.Add("email", email);
                formData.Add("password", password);
                if (schema != null)
                    formData.Add("schema", schema);
                formData.Add("system", systemName);
                // bool.ToString sends "True" or "False"; schema and expiration are added only when
                // given, so the server sees them as absent rather than empty.
                formData.Add("onlyActiveCustomers", onlyActiveCustomers.ToString());
                if (expiration.HasValue)
                    formData.Add("expiration", expiration.Value.ToString("yyyy-MM-dd HH:mm:ss"));

                var content = new FormUrlEncodedContent(formData);

                // Set before the request is sent, allowing up to two minutes for the login call.
                client.Timeout = TimeSpan.FromMinutes(2);

                var response = await client.PostAsync("api/Auth", content);

                return JsonConvert.DeserializeObject<AuthInfo>(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// Synchronous counterpart that identifies the session by token; deviceId and systemName
        /// headers are sent only when non-null, while the expiration flag is always sent.
        /// </summary>
        public static AuthInfo GetInfo(string token, string deviceId = null, string systemName = null, bool validateExpiration = true)
        {
            using (var client = new YsWebClient())
            {
                client.Headers.Add("sv-token", token);
                if (deviceId != null)
                    client.Headers.Add("sv-device-id", deviceId);
                if (systemName != null)
                    client.Headers.Add("sv-system", systemName);
                client.Headers.Add("sv-validate-expiration", validateExpiration.ToString());
                return JsonConvert.DeserializeObject<AuthInfo>(client.DownloadString(Config.UrlBaseApi + "/api/Auth"));
            }
        }
    }
}

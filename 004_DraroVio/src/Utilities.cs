/*
 * Static helpers shared across the app. Three HTTP lookups (billing status, postal code, CNPJ)
 * block the caller by running the request on a pool thread. Each catches every exception, logs it
 * through `SystemLog` and returns an error dictionary or null instead of throwing. The lookups
 * read their base addresses from settable static properties at call time. `ValidarCNPJ` and
 * `ValidarCPF` share the modulo-11 routine `DigitoVerificador`. The remaining helpers handle text
 * (base64, removing accents) and the device (biometrics, vibration).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio.Logs;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace DraroVio
{
    /// <summary>
    /// Answer of the CNPJ lookup (ConsultarCnpj).
    /// </summary>
    public class ConsultaCnpj
    {
        /// <summary>
        /// `ToObject` in `ConsultarCnpj` fills these from the JSON fields of the same name. Fields
        /// in the answer with no matching property are dropped.
        /// </summary>
        public string cnpj { get; set; }
        public string nome { get; set; }
        public string fantasia { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public string email { get; set; }
        public string telefone { get; set; }
        public string municipio { get; set; }
        public string uf { get; set; }
    }

    public static class Utilities
    {
        /// <summary>
        /// This stays null until it is set, so the getter falls back to `UrlBaseApi` on every read.
        /// </summary>
        static string urlBaseStatusCliente;
        /// <summary>
        /// Base address of the billing-status service (api/cliente/status); a setting whose default
        /// is the company server's address (OblaTra.Client.Config.UrlBaseApi).
        /// </summary>
        public static string UrlBaseStatusCliente
        {
            get => urlBaseStatusCliente ?? OblaTra.Client.Config.UrlBaseApi;
            set => urlBaseStatusCliente = value;
        }
        /// <summary>Base address of the postal-code lookup ({cep}/json); a setting.</summary>
        public static string UrlConsultaCep { get; set; } = "https://cep.example/";
        /// <summary>Base address of the CNPJ lookup ({cnpj}); a setting.</summary>
        public static string UrlConsultaCnpj { get; set; } = "https://cnpj.example/";

        /// <summary>
        /// Asks the company server for the customer's billing status: a dictionary with "status"
        /// (NP = not paid, AT = active) and "proximoVencimento", or with "erro" when the server
        /// can't be asked.
        /// </summary>
        public static Dictionary<string, string> ConsultarStatusDoCliente()
        {
            try
            {
                // `Task.Run` plus `GetResult` blocks the calling thread for up to the 30-second
                // timeout. `GetAwaiter().GetResult()` rethrows the inner exception itself rather
                // than an `AggregateException`, so its own message reaches "erro".
                var json = Task.Run(async () =>
                {
                    using (var client = new HttpClient { BaseAddress = new Uri(UrlBaseStatusCliente), Timeout = TimeSpan.FromSeconds(30) })
                    {
                        client.DefaultRequestHeaders.TryAddWithoutValidation("sv-token", UserSession.Token);
                        client.DefaultRequestHeaders.TryAddWithoutValidation("sv-system", Reg.Sistema);
                        var response = await client.GetAsync("api/cliente/status");
                        // A non-success status throws here and ends up as "erro" with that
                        // exception's message.
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync();
                    }
                }).GetAwaiter().GetResult();

                var resultado = new Dictionary<string, string>();
                foreach (var p in JObject.Parse(json).Properties())
                    resultado[p.Name] = p.Value.Type == JTokenType.Null ? null : p.Value.ToString();
                // A reply without "status" still returns its fields, plus "erro" = "sem status".
                // Callers should therefore check "erro" before reading "status".
                if (!resultado.ContainsKey("status"))
                    resultado["erro"] = "sem status";
                return resultado;
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
                return new Dictionary<string, string> { { "erro", ex.Message } };
            }
        }

        /// <summary>
        /// True when the device offers a local (biometric) authentication.
        /// </summary>
        public static async Task<bool> LocalAuthenticationDisponivel()
        {
            try
            {
                // Any exception from the plugin counts as no local authentication.
                return await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks a postal code up: Endereco, Bairro, Cidade, UF; "erro" = "true" when unknown.
        /// </summary>
        public static Dictionary<string, string> ConsultarCep(string cep)
        {
            var digitos = new string((cep ?? "").Where(char.IsDigit).ToArray());
            try
            {
                var json = Task.Run(async () =>
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                        return await client.GetStringAsync(UrlConsultaCep.TrimEnd('/') + "/" + digitos + "/json");
                }).GetAwaiter().GetResult();

                var o = JObject.Parse(json);
                // Any "erro" field, whatever its value, means the code is unknown.
                if (o["erro"] != null)
                    return new Dictionary<string, string> { { "erro", "true" } };

                // The four keys are always present. A field missing from the answer gives a null
                // value.
                return new Dictionary<string, string>
                {
                    { "Endereco", (string)o["logradouro"] },
                    { "Bairro", (string)o["bairro"] },
                    { "Cidade", (string)o["localidade"] },
                    { "UF", (string)o["uf"] },
                };
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
                // Network, HTTP and parse failures give the same {"erro":"true"} as an unknown
                // code, so callers cannot tell them apart.
                return new Dictionary<string, string> { { "erro", "true" } };
            }
        }

        /// <summary>
        /// Looks a company up by CNPJ; null when the lookup fails.
        /// </summary>
        public static ConsultaCnpj ConsultarCnpj(string cnpj)
        {
            var digitos = new string((cnpj ?? "").Where(char.IsDigit).ToArray());
            try
            {
                var json = Task.Run(async () =>
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                        return await client.GetStringAsync(UrlConsultaCnpj.TrimEnd('/') + "/" + digitos);
                }).GetAwaiter().GetResult();

                var o = JObject.Parse(json);
                // Only a status of exactly "ERROR" gives null. Any other status, or none, is
                // mapped field by field.
                if ((string)o["status"] == "ERROR")
                    return null;
                return o.ToObject<ConsultaCnpj>();
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
                return null;
            }
        }

        public static bool ValidarCNPJ(string cnpj)
        {
            var d = (cnpj ?? "").Where(char.IsDigit).Select(c => c - '0').ToArray();
            // Punctuation is ignored, since only digits count. Strings of one repeated digit are
            // rejected: fourteen zeros give a sum of 0 and check digits 0, which would otherwise
            // pass.
            if (d.Length != 14 || d.All(x => x == d[0]))
                return false;

            int[] pesos1 = { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] pesos2 = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            // The first check digit is weighted over the first 12 digits. The second is weighted
            // over the first 13, which includes the first check digit.
            return d[12] == DigitoVerificador(d, pesos1) && d[13] == DigitoVerificador(d, pesos2);
        }

        public static bool ValidarCPF(string cpf)
        {
            var d = (cpf ?? "").Where(char.IsDigit).Select(c => c - '0').ToArray();
            // As for CNPJ, with 11 digits. Eleven zeros would otherwise pass with check digits 0
            // and 0.
            if (d.Length != 11 || d.All(x => x == d[0]))
                return false;

            int[] pesos1 = { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] pesos2 = { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            return d[9] == DigitoVerificador(d, pesos1) && d[10] == DigitoVerificador(d, pesos2);
        }

        /// <summary>
        /// This reads `pesos.Length` digits, so `digitos` must be at least that long; the callers'
        /// length checks ensure it.
        /// </summary>
        static int DigitoVerificador(int[] digitos, int[] pesos)
        {
            var soma = 0;
            for (var i = 0; i < pesos.Length; i++)
                soma += digitos[i] * pesos[i];
            var resto = soma % 11;
            // A remainder of 0 or 1 gives 0, otherwise 11 minus the remainder. Example: a sum of
            // 112 leaves 2, giving 9; a sum of 100 leaves 1, giving 0.
            return resto < 2 ? 0 : 11 - resto;
        }

        public static string ParaBase64(string texto)
        {
            // Null is encoded like the empty string and gives "".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(texto ?? ""));
        }

        public static string RemoveDiacritics(string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;

            var sb = new StringBuilder();
            // FormD splits "ã" into "a" plus a combining tilde. The marks are dropped and FormC
            // recomposes what is left, so "São" becomes "Sao". Null or empty input is returned
            // unchanged.
            foreach (var c in texto.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>A short vibration when a row is tapped; ignored where the device has none.</summary>
        public static void FeedbackDeImpacto()
        {
            try
            {
                Vibration.Vibrate(20);
            }
            catch
            {
            }
        }
    }
}

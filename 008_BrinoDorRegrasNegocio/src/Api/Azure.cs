/*
 * Reads two values from the drive API: a free-space integer and a string of valid file extensions.
 * Each public wrapper passes a fixed endpoint path to a general method. That method forces TLS
 * 1.2, issues a GET through a YsHttpClient built from UrlApi and the caller's token, and blocks on
 * the reply with AsyncHelper.RunSync. It then parses the JSON body as a dictionary and reads one
 * key. Any failure, including a missing key, is rethrown as a plain Exception that wraps the
 * original.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using OblaTra.Common;

namespace BrinoDor.RegrasNegocio.Api
{
    public class Azure
    {
        /// <summary>The drive API's address (a setting; the literal is the default).</summary>
        public static string UrlApi { get; set; } = "https://api.salesplatform.example/";

        /// <summary>
        /// Reads UrlApi on every call, so a changed setting applies to the next request.
        /// </summary>
        static string urlApi
        {
            get
            {
                return UrlApi;
            }
        }

        public static int GetEspacoGratuito(string token)
        {
            return GetEspacoAzure(token, "api/drive/espacoGratuito");
        }

        public static int GetEspacoAzure(string token, string endPoint)
        {
            try
            {
                // ServicePointManager settings are process-wide, so these lines also affect every
                // later connection the process opens.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var client = new YsHttpClient(urlApi, token))
                {
                    string result = AsyncHelper.RunSync(() => client.GetStringAsync(endPoint));
                    var resp = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
                    // A missing key throws KeyNotFoundException, and a number outside the int
                    // range throws OverflowException; the catch below wraps both.
                    int espacoUsado = Convert.ToInt32(resp["espacoGratuito"]);
                    return espacoUsado;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreu um erro ao solicitar espaço gratuito no Azure", ex);
            }
        }

        public static string GetExtensoesValidasSVDrive(string token)
        {
            return GetExtensoesValidas(token, "api/drive/extensoesValidas");
        }

        public static string GetExtensoesValidas(string token, string endPoint)
        {
            try
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var client = new YsHttpClient(urlApi, token))
                {
                    string result = AsyncHelper.RunSync(() => client.GetStringAsync(endPoint));
                    var resp = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
                    // Convert.ToString turns a JSON null into an empty string rather than null.
                    string extensoesValidas = Convert.ToString(resp["extensoesValidas"]);
                    return extensoesValidas;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreu um erro ao solicitar extensões validas no Azure", ex);
            }
        }
    }
}

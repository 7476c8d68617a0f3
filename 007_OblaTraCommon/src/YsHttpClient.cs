/*
 * Wraps HttpClient so each call either returns a result or throws one of two client exceptions.
 * Every constructor sets the base address, a timeout in seconds (30 unless given) and a JSON
 * Accept header, and adds an sv-token header when a token is passed. Each request method follows
 * the same steps: a success status returns the parsed body or the response, 400 Bad Request reads
 * the JSON body and throws YsHttpClientBadRequestException with its "error" value, any other
 * status throws YsHttpClientException with the reason phrase, and an HttpRequestException is
 * wrapped in YsHttpClientException.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace OblaTra.Common
{
    public class YsHttpClient : HttpClient
    {
        public YsHttpClient(string urlBaseApi, string token) : this(urlBaseApi, token, 30) { }
        public YsHttpClient(string urlBaseApi) : this(urlBaseApi, null, 30) { }

        public YsHttpClient(string urlBaseApi, string token, int timeout)
        {
            BaseAddress = new Uri(urlBaseApi);
            Timeout = TimeSpan.FromSeconds(timeout);
            if (token != null)
                DefaultRequestHeaders.TryAddWithoutValidation("sv-token", token);

            DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Has the same parameters as HttpClient.GetAsync(string) and hides it, so callers typed as
        /// YsHttpClient get a JObject, while base.GetAsync reaches the inherited request.
        /// </summary>
        public async Task<JObject> GetAsync(string url)
        {
            try
            {
                var response = await base.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    // ReadAsAsync comes from System.Net.Http.Formatting and deserializes the body
                    // with its default formatters.
                    var jMsg = await response.Content.ReadAsAsync<JObject>();
                    return jMsg;
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var errorInfo = await response.Content.ReadAsAsync<JObject>();
                    throw new YsHttpClientBadRequestException(errorInfo["error"].ToString());
                }
                else
                {
                    throw new YsHttpClientException(response.ReasonPhrase);
                }
            }
            catch (HttpRequestException ex)
            {
                throw new YsHttpClientException(ex);
            }
        }

        /// <summary>
        /// Same flow as the JObject version, but the body is deserialized into T.
        /// </summary>
        public async Task<T> GetAsync<T>(string url)
        {
            try
            {
                var response = await base.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var msg = await response.Content.ReadAsAsync<T>();
                    return msg;
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var errorInfo = await response.Content.ReadAsAsync<JObject>();
                    throw new YsHttpClientBadRequestException(errorInfo["error"].ToString());
                }
                else
                {
                    throw new YsHttpClientException(response.ReasonPhrase);
                }
            }
            catch (HttpRequestException ex)
            {
                throw new YsHttpClientException(ex);
            }
        }

        /// <summary>
        /// Hides HttpClient.PostAsync(string, HttpContent); a successful response is returned
        /// undisposed, so the caller owns it and its content.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(string url, HttpContent content)
        {
            try
            {
                var response = await base.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    return response;
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var errorInfo = await response.Content.ReadAsAsync<JObject>();
                    throw new YsHttpClientBadRequestException(errorInfo["error"].ToString());
                }
                else
                {
                    throw new YsHttpClientException(response.ReasonPhrase);
                }
            }
            catch (HttpRequestException ex)
            {
                throw new YsHttpClientException(ex);
            }
        }

        public async Task<HttpResponseMessage> PostAsJSonAsync<T>(string url, T obj)
        {
            try
            {
                // PostAsJsonAsync is the System.Net.Http.Formatting extension, which serializes
                // obj to JSON before sending.
                var response = await this.PostAsJsonAsync(url, obj);
                if (response.IsSuccessStatusCode)
                {
                    return response;
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var errorInfo = await response.Content.ReadAsAsync<JObject>();
                    throw new YsHttpClientBadRequestException(errorInfo["error"].ToString());
                }
                else
                {
                    throw new YsHttpClientException(response.ReasonPhrase);
                }
            }
            catch (HttpRequestException ex)
            {
                throw new YsHttpClientException(ex);
            }
        }
    }
}

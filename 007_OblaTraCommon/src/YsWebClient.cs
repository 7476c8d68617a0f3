/*
 * Extends WebClient with a per-request timeout, a keep-alive setting and UTF-8 text decoding, and
 * turns WebException failures into the program's client exceptions. The hiding methods call the
 * WebClient versions inside a try and pass any WebException to tratarException, and every path of
 * tratarException throws.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.IO;

namespace OblaTra.Common
{
    public class YsWebClient : WebClient
    {
        /// <summary>
        /// Milliseconds, as HttpWebRequest.Timeout expects: 1,000,000 ms is about 16.7 minutes.
        /// </summary>
        int timeout = 1000000;
        bool keepAlive = true;
        public YsWebClient()
        {
            Encoding = Encoding.UTF8;
        }

        public YsWebClient(int timeout, bool keepAlive = true) : this()
        {
            this.timeout = timeout;
            this.keepAlive = keepAlive;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            // WebClient asks this method for each request, so the stored timeout and keep-alive
            // reach every call; the cast requires an HTTP or HTTPS address.
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
            request.Timeout = timeout;
            request.KeepAlive = keepAlive;
            return request;
        }



        /// <summary>
        /// Declared with new, these replace the WebClient methods only when called through a
        /// YsWebClient reference.
        /// </summary>
        public new async Task<string> DownloadStringTaskAsync(string address)
        {
            try
            {
                string result = await base.DownloadStringTaskAsync(address);
                return result;
            }
            catch (WebException ex)
            {
                tratarException(ex);
                return null;
            }
        }
        public new async Task DownloadFileTaskAsync(string address, string fileName)
        {
            try
            {
                await base.DownloadFileTaskAsync(address, fileName);
            }
            catch (WebException ex)
            {
                tratarException(ex);
            }
        }

        public new async Task<byte[]> UploadFileTaskAsync(string address, string method, string fileName)
        {
            try
            {
                return await base.UploadFileTaskAsync(address, method, fileName);
            }
            catch (WebException ex)
            {
                tratarException(ex);
                return null;
            }
        }


        public new string DownloadString(string address)
        {
            try
            {
                return base.DownloadString(address);
            }
            catch (WebException ex)
            {
                tratarException(ex);
                return null;
            }
        }


        /// <summary>
        /// A 400 response throws YsHttpClientBadRequestException with the response body text, and
        /// other HTTP statuses wrap the exception. With no response, a timeout or failed connection
        /// throws only the status name, such as "Timeout".
        /// </summary>
        private void tratarException(WebException ex)
        {
            var resp = ex.Response as HttpWebResponse;
            if (resp != null)
            {
                if (resp.StatusCode == HttpStatusCode.BadRequest)
                {
                    using (var readerErr = new StreamReader(resp.GetResponseStream()))
                    {
                        throw new YsHttpClientBadRequestException(readerErr.ReadToEnd(), ex);
                    }
                }
                else
                {
                    throw new YsHttpClientException(ex);
                }
            }
            else if (ex.Status == WebExceptionStatus.Timeout || ex.Status == WebExceptionStatus.ConnectFailure)
            {
                throw new YsHttpClientException(ex.Status.ToString());
            }
            else
            {
                throw new YsHttpClientException(ex);
            }
        }
    }
}

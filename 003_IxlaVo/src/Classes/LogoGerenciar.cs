/*
 * Fetches a customer logo over HTTP, caches it per customer as base64 text and reads it back as an
 * image. BaixarLogo calls BaixarArquivo, which downloads the bytes, also saves a JPEG copy in the
 * image cache folder and returns base64. BaixarLogo writes that text to a file named after
 * UserSession.CustomerID. GetLogo and GetLogoStream read the same file, so they return null until
 * a download has been saved for the current customer.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using DraroVio.AccessControl;
using OblaTra.Common;

namespace IxlaVo.Classes
{
    public class LogoGerenciar
    {
        /// <summary>The logo downloaded when the customer has none of its own (a setting; the literal is the default).</summary>
        public static string UrlLogoPadrao { get; set; } = "https://brand.example/img/logo/logo-movel.jpg";

        public async Task<string> BaixarArquivo(string url)
        {
            try
            {
                byte[] stramAux;

                using (HttpClient httpClient = new HttpClient())
                {

                    // The request runs on a thread-pool task, and its Result is waited on
                    // synchronously before the body is read.
                    HttpResponseMessage response = 
                        Task.Run(() => httpClient.GetAsync(url)).Result;

                    stramAux = await response.Content.ReadAsByteArrayAsync();
                }

                using (YsWebClient wb = new YsWebClient())
                {

                    var novoNomeArquivo = String.Format("logo_{0}.jpg", DraroVio.AccessControl.UserSession.CustomerID);

                    var caminho_completo = DraroVio.Reg.DiretorioCacheImagens + "/" + novoNomeArquivo;

                    // The same URL is fetched a second time to write logo_<CustomerID>.jpg under
                    // the cache directory. The returned base64 comes from the first download.
                    await wb.DownloadFileTaskAsync(new Uri(url), caminho_completo);

                }

                var stringb64 = Convert.ToBase64String(stramAux);

                if (!string.IsNullOrWhiteSpace(stringb64))
                    return stringb64;

                return null;
            }
            catch (Exception)
            {
                // Any failure in either download or in the file write returns null, not an
                // exception.
                return null;
            }

        }

        public async Task<bool> BaixarLogo(string url)
        {
            string logoBaixada = await this.BaixarArquivo(url);

            if (!string.IsNullOrEmpty(logoBaixada))
            {
                await TextIO.SaveData(logoBaixada,  "logo" + DraroVio.AccessControl.UserSession.CustomerID.ToString() + ".txt");
                return true;
            }

            return false;
        }


        public ImageSource GetLogo()
        {
            var base64_logo = TextIO.ReadData("logo" + DraroVio.AccessControl.UserSession.CustomerID.ToString() + ".txt");

            // Each call of the stream factory decodes the stored text again into a new
            // MemoryStream.
            if (!string.IsNullOrEmpty(base64_logo))
                return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(base64_logo)));

            return null;
        }

        public Stream GetLogoStream()
        {
            var base64_logo = TextIO.ReadData("logo" + DraroVio.AccessControl.UserSession.CustomerID.ToString() + ".txt");

            if (!string.IsNullOrEmpty(base64_logo))
                return new MemoryStream(Convert.FromBase64String(base64_logo));

            return null;
        }



    }
}

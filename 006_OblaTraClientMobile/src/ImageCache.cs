/*
 * Keeps a local folder of downloaded images. Each image is stored under the SHA-512 hash of its
 * URL plus the URL's extension, so one URL always maps to one file name. GetCachedImagePath
 * returns that path and downloads the file first if it is absent. CacheImages reads image URL
 * columns named in grid and form metadata through Data, queues only files not yet on disk, removes
 * duplicates, downloads them one by one, and then sets Reg.CacheFotosCompleto. ClearImageCache
 * deletes every file in the folder. A failed download is swallowed per file, and any partial file
 * is removed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using DraroVio;
using DraroVio.Dados.SQLite;
using OblaTra.Common;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace OblaTra.Client.Mobile
{
    public class ImageCache
    {
        /// <summary>
        /// Replaced on each CacheImages run with the deduplicated queue. It is static and shared by
        /// all callers.
        /// </summary>
        public static List<ImageToDownload> ImagesToDownload { get; set; }

        public static async Task<string> GetCachedImagePath(string url, string imageCachePath)
        {
            string extension = Path.GetExtension(url);
            // For example, a URL ending in "foto.png" gives "<hash>.png". A URL without an
            // extension gives just the hash.
            string fileName = Utilities.ToSHA512Hash(url) + extension;
            string filePath = imageCachePath + "/" + fileName;

            if (File.Exists(filePath))
            {
                return filePath;
            }
            else
            {
                ImageToDownload downloadImagem = new ImageToDownload
                {
                    Path = filePath,
                    Url = url,
                    FileName = fileName
                };
                // The path is returned even if the download failed, because downloadImages
                // swallows errors. The file may therefore not exist.
                await downloadImages(new ImageToDownload[] { downloadImagem });
                return filePath;
            }
        }

        public static async Task ClearImageCache(string imageCachePath)
        {
            await Task.Run(() =>
            {
                // Runs on the thread pool and deletes files in parallel. Enumerating a missing
                // directory throws DirectoryNotFoundException.
                Parallel.ForEach(Directory.EnumerateFiles(imageCachePath), file =>
                {
                    File.Delete(file);
                });
            });
        }

        public static async Task CacheImages(string imageCachePath)
        {
            List<ImageToDownload> imagensParaDownload = new List<ImageToDownload>();

            using (Data dados = new Data())
            {
                // Finds each grid column configured as an image column, together with its grid's
                // query, skipping rows marked deleted in either table.
                dados.Sql = @"SELECT grco_campo,grad_sql_consulta FROM mobile.grade_coluna
                            INNER JOIN mobile.grade ON (grad_id=grco_grad_id)
                            WHERE grco_modo='ColunaFoto.ColunaImagem' AND mobile.grade_coluna.excluido=0
                            AND mobile.grade.excluido=0";

                using (DataTable tabImagens = await dados.GetDataTable())
                {
                    foreach (var row in tabImagens.AsEnumerable())
                    {
                        // Wraps the grid query as a subquery and keeps only non-null image values.
                        // For example, campo foto and query "SELECT * FROM x" give "SELECT foto
                        // FROM (SELECT * FROM x) WHERE foto IS NOT NULL".
                        dados.Sql = string.Format("SELECT {0} FROM ({1}) WHERE {2} IS NOT NULL", row["grco_campo"],
                           row["grad_sql_consulta"], row["grco_campo"]);

                        // Any literal "{0}" left in the stored grid query is replaced by empty
                        // text before the query runs.
                        dados.Sql = dados.Sql.Replace("{0}", "");
                        using (DataTable tab = await dados.GetDataTable())
                        {
                            var urls = tab.AsEnumerable().Select(x => x[row["grco_campo"].ToString()].ToString());
                            foreach (string url in urls)
                            {
                                // One value may hold several comma-separated URLs. For example,
                                // "a.png,b.jpg" queues two separate files.
                                var urlsArr = url.Split(',');
                                foreach (string current in urlsArr)
                                {
                                    string argExtension = Path.GetExtension(current);
                                    string argFilename = Utilities.ToSHA512Hash(current) + argExtension;
                                    string argFilepath = imageCachePath + "/" + argFilename;

                                    if (!File.Exists(argFilepath))
                                    {
                                        imagensParaDownload.Add(new ImageToDownload
                                        {
                                            Path = argFilepath,
                                            FileName = argFilename,
                                            Url = current
                                        });
                                    }
                                }
                            }
                        }
                    }
                }

                dados.Sql = @"SELECT foca_data_source FROM mobile.form_campo WHERE foca_tipo='CampoImagemAzure'
                            AND excluido=0";

                using (DataTable tabImagens = await dados.GetDataTable())
                {

                    foreach (var row in tabImagens.AsEnumerable())
                    {
                        // foca_data_source is JSON naming the referenced table and its URL column.
                        // A missing key gives a null token, and the ToString call then throws.
                        JObject objConfiguracaoObject = JObject.Parse(row["foca_data_source"].ToString());
                        string tabela = objConfiguracaoObject["tabelaReferenciada"].ToString();
                        string campoUrl = objConfiguracaoObject["campoUrl"].ToString();

                        dados.Sql = "SELECT " + campoUrl + " FROM " + tabela + " WHERE excluido=0";
                        using (DataTable tab = await dados.GetDataTable())
                        {
                            var urls = tab.AsEnumerable().Select(x => x[campoUrl].ToString());
                            foreach (string url in urls)
                            {
                                var urlsArr = url.Split(',');
                                foreach (string current in urlsArr)
                                {
                                    string extensao = Path.GetExtension(current);
                                    string nomeArquivo = Utilities.ToSHA512Hash(current) + extensao;
                                    string caminhoArquivo = imageCachePath + "/" + nomeArquivo;

                                    // Empty segments, such as those produced by a trailing comma,
                                    // are skipped here.
                                    if (!File.Exists(caminhoArquivo) && !string.IsNullOrEmpty(current))
                                    {
                                        imagensParaDownload.Add(new ImageToDownload
                                        {
                                            Path = caminhoArquivo,
                                            FileName = nomeArquivo,
                                            Url = current
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Duplicates are dropped by file name, which means by URL. A URL referenced by several
            // rows or grids is therefore downloaded once.
            ImagesToDownload = imagensParaDownload.Distinct(new ImageToDownloadEqualityComparer()).ToList();

            // An empty queue still marks the photo cache as complete.
            if (ImagesToDownload.Count == 0)
            {
                Reg.CacheFotosCompleto = true;
                return;
            }

            await downloadImages(ImagesToDownload.ToArray());

            Reg.CacheFotosCompleto = true;
        }

        /// <summary>
        /// Downloads run sequentially with one client, each awaited before the next starts.
        /// </summary>
        private static async Task downloadImages(ImageToDownload[] imagens)
        {
            using (YsWebClient wb = new YsWebClient())
            {
                foreach (ImageToDownload download in imagens)
                {
                    try
                    {
                        // Rechecks existence, so a file that appeared after queuing is not fetched
                        // again.
                        if (!File.Exists(download.Path))
                        {
                            await wb.DownloadFileTaskAsync(new Uri(download.Url), download.Path);
                        }
                    }
                    catch
                    {
                        // Removes any partial file so later File.Exists checks do not treat it as
                        // cached. An invalid URL throws in the Uri constructor and is caught here
                        // as well.
                        if (File.Exists(download.Path))
                            File.Delete(download.Path);
                        continue;
                    }
                }
            }
        }
    }
}

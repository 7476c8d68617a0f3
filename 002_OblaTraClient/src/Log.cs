/*
 * Sends log entries to the API without blocking the caller. The object overload serializes its
 * argument to indented JSON and posts it from a new thread. If that post throws, it appends the
 * entry's Exception text to a per-day file beside the assembly. The Exception overload flattens
 * the exception chain with ExceptionToString into an object whose Exception member that fallback
 * reads.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using OblaTra.Common;


namespace OblaTra.Client
{
    public static class Log
    {

        public static void Write(object obj, string token = null, string systemName = null)
        {
            try
            {
                // Resolved before the thread starts; if it throws, the empty catch below swallows
                // it and nothing is logged.
                if (systemName == null)
                    systemName = Util.GetSystemName() ?? "NordeLio";

                // The lambda is async, so the thread ends at the first await and the rest of the
                // post continues on the thread pool.
                var thread = new Thread(async () =>
                {
                    using (var client = new YsHttpClient(Config.UrlBaseApi, token))
                    {
                        client.DefaultRequestHeaders.TryAddWithoutValidation("sv-system", systemName);
                        client.DefaultRequestHeaders.TryAddWithoutValidation("sv-validate-expiration", "false");

                        try
                        {
                            var strContent = new StringContent(JsonConvert.SerializeObject(obj, Formatting.Indented), Encoding.UTF8);
                            await client.PostAsync("api/log", strContent);
                        }
                        catch
                        {
                            // The fallback target is the directory that holds this assembly.
                            string logPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(Log)).Location));

                            if (!Directory.Exists(logPath))
                                Directory.CreateDirectory(logPath);

                            int tentativa = 0;

                            // There are up to three attempts, with a 500 ms pause after each
                            // failure. The break inside using leaves the loop only after the
                            // writer is disposed and the text is flushed.
                            while (tentativa < 3)
                            {
                                try
                                {
                                    var sb = new StringBuilder();

                                    sb.AppendLine("[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "]");
                                    // Requires obj to expose an Exception member, as the Exception
                                    // overload supplies; otherwise the runtime binder throws and
                                    // the attempt counts as a failure.
                                    sb.AppendLine(((dynamic)obj).Exception);

                                    sb.AppendLine();
                                    sb.AppendLine();
                                    sb.AppendLine();

                                    using (StreamWriter sw = new StreamWriter(Path.Combine(logPath, DateTime.Now.ToString("yyyyMMdd") + ".log"), true, Encoding.UTF8))
                                    {
                                        sw.Write(sb.ToString());
                                        break;
                                    }
                                }
                                catch
                                {
                                    Thread.Sleep(500);
                                    tentativa++;
                                }
                            }
                        }
                    }
                });

                thread.Start();
            }
            catch (Exception)
            {

            }
        }

        public static void Write(Exception Ex, string token = null)
        {
            try
            {
                var obj = new
                {
                    Exception = ExceptionToString(Ex)
                };

                Write(obj, token);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Recurses down the InnerException chain into one shared builder, appending each level's
        /// ToString plus two blank lines, so an exception with one inner yields two blocks.
        /// </summary>
        public static string ExceptionToString(Exception ex, StringBuilder sb = null)
        {
            if (sb == null)
                sb = new StringBuilder();

            sb.AppendLine(ex.ToString());
            sb.AppendLine();
            sb.AppendLine();

            if (ex.InnerException != null)
                ExceptionToString(ex.InnerException, sb);

            return sb.ToString();
        }
    }
}

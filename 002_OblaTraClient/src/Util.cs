/*
 * Finds the SystemName app setting by scanning *.config files under the parent of the application
 * base directory, including its subfolders.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace OblaTra.Client
{
    public class Util
    {
        public static string GetSystemName()
        {
            string BasePath = AppDomain.CurrentDomain?.BaseDirectory ??
               Path.GetDirectoryName(typeof(Util).Assembly.Location);

            var configFiles = Directory.EnumerateFiles(Directory.GetParent(BasePath).FullName, "*.config", SearchOption.AllDirectories);
            var systemName = default(string);

            foreach (var config in configFiles)
            {
                // Skips any path containing "packages.", such as packages.config.
                if (config.Contains("packages."))
                    continue;

                try
                {
                    var doc = new XmlDocument();

                    doc.Load(config);

                    // A file with no appSettings element throws here, and the loop moves on to the
                    // next file.
                    var appSettings = doc.DocumentElement.SelectNodes("/configuration/appSettings")[0].ChildNodes;

                    systemName = appSettings.Cast<XmlNode>()
                        .Where(z => z.Attributes["key"] != null && z.Attributes["key"].Value == "SystemName")
                        .Select(z => z.Attributes["value"].Value)
                        .FirstOrDefault();

                    // Stops at the first file that parses and has appSettings, so the result is
                    // null if that file lacks a SystemName key.
                    break;
                }
                catch
                {
                    continue;
                }
            }

            return systemName;
        }
    }
}

/*
 * Keeps small text values in files under the user's documents folder, and removes files or
 * directories by full path. SaveData and ReadData pair on a file name: SaveData replaces the file
 * with one line and ReadData returns the last line. A value without line breaks therefore
 * round-trips unchanged. Every method catches all exceptions and fails quietly.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DraroVio;
using DraroVio.Logs;

namespace IxlaVo.Classes
{
    public static class TextIO
    {
        public static string ReadData(string ArquivoNome)
        {
            try
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ArquivoNome);

                // A missing file returns null, while an existing empty file returns an empty
                // string.
                if (path == null || !File.Exists(path))
                {
                    return null;
                }

                var Dados = string.Empty;
                // The true argument lets the reader detect the encoding from a byte order mark.
                using (var streamReader = new StreamReader(path, true))
                {
                    string Linha;
                    while ((Linha = streamReader.ReadLine()) != null)
                    {
                        Dados = Linha;
                    }
                }
                return Dados;
            }
            catch (Exception)
            {                
                return null;
            }
           
        }

        public async static Task SaveData(string Data, string NomeArquivo)
        {
            try
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), NomeArquivo);

                // CreateText creates the file or truncates an existing one, so earlier content is
                // lost.
                using (var writer = File.CreateText(path))
                {
                    await writer.WriteLineAsync(Data);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void DeleteFile(string Path)
        {
            try
            {
                if (File.Exists(Path))
                {
                    File.Delete(Path);
                }
            }
            catch (Exception)
            {
            }
        }
        public static void DeleteDirectory(string Path)
        {
            try
            {
                if (Directory.Exists(Path))
                {
                    // Passing true deletes the directory together with all its files and
                    // subdirectories.
                    Directory.Delete(Path, true);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

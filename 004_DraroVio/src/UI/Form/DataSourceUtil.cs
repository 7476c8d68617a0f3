using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;

namespace DraroVio.UI.Form
{
    /// <summary>
    /// Builds picker items from a SQL query prefixed "SQL=" or from a
    /// "description|id;description|id" text list.
    /// </summary>
    public class DataSourceUtil
    {
        /// <summary>
        /// Este método recebe um DataSource no formato string contendo dados para SfPicker ou ComboBox.
        /// Seu retorno é uma lista de CampoComboBoxItem que pode ser usado como DataSource.
        /// </summary>
        public static async Task<List<CampoComboBoxItem>> ObterDataSource(string dataSource, bool esconderNenhum = false, string nomeNenhum = "[NENHUM]")
        {
            // The check is case-sensitive; a lower-case "sql=" prefix falls through to the
            // text-list branch.
            if (dataSource.StartsWith("SQL="))
            {
                using (var dados = new Data())
                {
                    // Replace removes every "SQL=" in the string, including any inside the query
                    // text itself.
                    dados.Sql = dataSource.Replace("SQL=", "");

                    DataTable dt = await dados.GetDataTable();

                    //Linha do Nenhum
                    List<CampoComboBoxItem> lstRetorno = new List<CampoComboBoxItem>();

                    if (!esconderNenhum)
                        lstRetorno.Add(new CampoComboBoxItem { Id = nomeNenhum, Descricao = nomeNenhum, Default = true });

                    foreach (var linha in dt.AsEnumerable()
                       .Select(l => new CampoComboBoxItem { Id = l[0], Descricao = l[1].ToString(), Default = false })
                       .ToList())
                        lstRetorno.Add(linha);

                    return lstRetorno;
                }
            }
            else
            {
                //Linha do Nenhum
                List<CampoComboBoxItem> lstRetorno = new List<CampoComboBoxItem>();

                if (!esconderNenhum)
                    lstRetorno.Add(new CampoComboBoxItem { Id = "[NENHUM]", Descricao = "[NENHUM]", Default = true });

                foreach (CampoComboBoxItem linha in dataSource
                    .Split(';').Where(x => x.Contains("|")).Select(x =>
                    {
                        var r = new CampoComboBoxItem();
                        // Each item is "description|id"; items without '|', including empty ones,
                        // are skipped.
                        r.Id = x.Split('|')[1];
                        r.Descricao = x.Split('|')[0];
                        r.Default = false;
                        return r;
                    })
                    .ToList())
                    lstRetorno.Add(linha);

                return lstRetorno;
            }
        }
    }
}

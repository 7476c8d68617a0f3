using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace DraroVio.UI.Form
{
    /// <summary>
    /// One item of a multi-valued field: its column values.
    /// </summary>
    public class ObjetoMulti
    {
        public Dictionary<string, object> Valores { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// Field holding a list of child rows (e.g. the installments of an order). The rows added,
    /// changed and removed are kept in ListInsert, ListUpdate and ListDelete and written to the
    /// child table when the form saves. DataSource (JSON) names the child table:
    /// {"tabela": ..., "chavePrimaria": ..., "campoReferencia": ...}, the last being the column that
    /// points at the form's record.
    /// </summary>
    public class YsCampoMultiV2 : FormCampo
    {
        readonly Label lblResumo = new Label { FontSize = 13 };

        public int CasasDecimais { get; set; }
        public List<ObjetoMulti> FonteDeDados { get; set; } = new List<ObjetoMulti>();
        public List<Dictionary<string, object>> ListInsert { get; set; } = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> ListUpdate { get; set; } = new List<Dictionary<string, object>>();
        public List<int> ListDelete { get; set; } = new List<int>();
        /// <summary>The child rows read from the database for the record (null until read).</summary>
        public DataTable TodosDados { get; set; }
        public bool Populado { get; set; }
        public string DataSource { get; set; }

        public YsCampoMultiV2(int casasDecimais)
        {
            CasasDecimais = casasDecimais;
            AddControl(lblResumo);
            AtualizarResumo();
        }

        /// <summary>
        /// Reading gives the number of items loaded into FonteDeDados, so unlike the summary label
        /// it ignores pending inserts and deletes. Writing does nothing.
        /// </summary>
        public override object Valor
        {
            get => FonteDeDados.Count;
            set { }
        }

        void AtualizarResumo()
        {
            var qtde = (TodosDados?.Rows.Count ?? 0) + ListInsert.Count - ListDelete.Count;
            lblResumo.Text = qtde == 1 ? "1 item" : $"{qtde} itens";
        }

        (string tabela, string chave, string referencia) Destino()
        {
            // An empty DataSource yields no table, and both CarregarDados and Gravar then do
            // nothing.
            if (string.IsNullOrEmpty(DataSource))
                return (null, null, null);
            var json = JObject.Parse(DataSource);
            return ((string)json["tabela"], (string)json["chavePrimaria"], (string)json["campoReferencia"]);
        }

        /// <summary>Reads the child rows of the record.</summary>
        public async Task CarregarDados(int idRegistro)
        {
            var (tabela, chave, referencia) = Destino();
            if (tabela == null)
                return;
            using (var dados = new Data())
            {
                // Leaves out rows marked excluido=1, as Gravar marks them, and returns the rest in
                // key order.
                dados.Sql = $"SELECT * FROM {tabela} WHERE {referencia}=@id AND excluido=0 ORDER BY {chave}";
                dados.AddParameter("@id", idRegistro);
                TodosDados = await dados.GetDataTable();
            }
            FonteDeDados = TodosDados.AsEnumerable()
                .Select(r => new ObjetoMulti { Valores = TodosDados.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c]) })
                .ToList();
            AtualizarResumo();
        }

        public override async Task Salvar(Data dados, int idRegistro)
        {
            await Gravar(dados, idRegistro);
        }

        public override async Task Atualizar(Data dados, int idRegistro)
        {
            await Gravar(dados, idRegistro);
        }

        /// <summary>
        /// Runs on the caller's Data, so these writes share the form's transaction. The order is
        /// inserts, then updates, then deletes.
        /// </summary>
        async Task Gravar(Data dados, int idRegistro)
        {
            var (tabela, chave, referencia) = Destino();
            if (tabela == null)
                return;

            foreach (var linha in ListInsert)
            {
                // The key is left to the database and the reference column is bound to idRegistro,
                // so neither is taken from the row. For example, keys {id, pedido_id, valor} with
                // chave id and referencia pedido_id give the columns valor, pedido_id and
                // ys_cola_id.
                var colunas = linha.Keys.Where(k => k != chave && k != referencia).ToList();
                dados.Sql = $"INSERT INTO {tabela}({string.Join(",", colunas.Concat(new[] { referencia, "ys_cola_id" }))}) " +
                            $"VALUES({string.Join(",", colunas.Select(c => "@" + c).Concat(new[] { "@" + referencia, "@ys_cola_id" }))})";
                foreach (var c in colunas)
                    dados.AddParameter("@" + c, linha[c] ?? DBNull.Value);
                dados.AddParameter("@" + referencia, idRegistro);
                dados.AddParameter("@ys_cola_id", UserSession.UserID);
                await dados.ExecuteQuery();
            }

            foreach (var linha in ListUpdate)
            {
                var colunas = linha.Keys.Where(k => k != chave && k != referencia).ToList();
                dados.Sql = $"UPDATE {tabela} SET {string.Join(",", colunas.Select(c => c + "=@" + c))} WHERE {chave}=@{chave}";
                foreach (var c in colunas)
                    dados.AddParameter("@" + c, linha[c] ?? DBNull.Value);
                // Each pending update must hold the key column; otherwise the dictionary indexer
                // throws and the form's save fails.
                dados.AddParameter("@" + chave, linha[chave]);
                await dados.ExecuteQuery();
            }

            foreach (var id in ListDelete)
            {
                // Removal only marks the row excluido=1, and CarregarDados then filters it out.
                dados.Sql = $"UPDATE {tabela} SET excluido=1 WHERE {chave}=@{chave}";
                dados.AddParameter("@" + chave, id);
                await dados.ExecuteQuery();
            }

            // Reached only when every write succeeded. After an exception the pending lists stay
            // as they were.
            ListInsert = new List<Dictionary<string, object>>();
            ListUpdate = new List<Dictionary<string, object>>();
            ListDelete = new List<int>();
        }
    }
}

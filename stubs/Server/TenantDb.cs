// Part of the company server stand-in: one tenant's SQLite database, built from schema.sql and
// seed.sql, with the ys_ bookkeeping columns, lixeira__ tables, triggers and XSD derived from the schema and
// neo__sync_table; it packs the full sync and applies the incremental one.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using OblaTra.Common;

namespace IxlaVo.Server
{
    public sealed class TenantDb
    {
        const string ServerNow = "strftime('%Y-%m-%d %H:%M:%f','now')";
        const string PhoneNow = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        static readonly string[] TenantColumns = { "excluido INTEGER NOT NULL DEFAULT 0", "ys_cola_id INTEGER", "ys_sync TEXT", "ys_auto_save BOOLEAN",
            "ys_datahora DATETIME", "ys_datahora_insercao DATETIME", "ys_datahora_atualizacao DATETIME" };
        static readonly string[] SharedColumns = { "ys_sync TEXT", "ys_auto_save BOOLEAN", "ys_datahora_insercao DATETIME", "ys_datahora_atualizacao DATETIME" };
        // Columns the server keeps itself (the phone's install skips the same names).
        static readonly string[] NotWritten = { "ys_sync", "ys_auto_save", "ys_operacao_real", "ys_datahora_atualizacao", "ys_rotulo",
            "ys_offline_uid", "ys_integracao_codigo", "ys_operacao", "ys_origem", "ys_offline_operacao", "ys_mobile_sync_uid" };

        sealed class Table { public string Name, Pk; public bool Up, Down; public List<string> Columns; public List<string> Types; }
        sealed class Relation { public Table Parent, Child; public string Column; }

        readonly List<Table> tables = new List<Table>();
        readonly List<Relation> relations = new List<Relation>();
        readonly string dir;

        public string Schema { get; }
        public string DbPath { get; }
        public string XsdPath { get; }

        public TenantDb(string dir, string schema)
        {
            this.dir = dir;
            Schema = schema;
            DbPath = Path.Combine(dir, "db.db3");
            XsdPath = Path.Combine(dir, "db.xsd");
            Directory.CreateDirectory(dir);
            if (!File.Exists(DbPath))
                Create();
            using (var c = Sql.Open(DbPath))
                Load(c);
            WriteXsd();
        }

        public static string Stamp(DateTime utc) => utc.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        public int Execute(string sql, params (string, object)[] ps)
        {
            lock (ServerHost.Gate)
                using (var c = Sql.Open(DbPath))
                    return Sql.Exec(c, sql, ps);
        }

        public object Scalar(string sql, params (string, object)[] ps)
        {
            lock (ServerHost.Gate)
                using (var c = Sql.Open(DbPath))
                    return Sql.Scalar(c, sql, ps);
        }

        void Create()
        {
            var tmp = DbPath + ".tmp";
            File.Delete(tmp);
            using (var c = Sql.Open(tmp))
            {
                Sql.Exec(c, "BEGIN");
                Sql.Exec(c, Sql.Resource("schema.sql"));
                foreach (DataRow r in Sql.Query(c, "SELECT syta_schema, syta_table FROM neo__sync_table").Rows)
                {
                    var tenant = r[0].ToString() == "schemacliente";
                    var name = Physical(r[0].ToString(), r[1].ToString());
                    var have = Sql.Query(c, $"PRAGMA table_info({name})").AsEnumerable().Select(x => x["name"].ToString()).ToList();
                    var add = (tenant ? TenantColumns : SharedColumns).Concat(name.StartsWith("mobile__") ? new[] { "excluido INTEGER NOT NULL DEFAULT 0" } : new string[0]);
                    foreach (var col in add.Where(a => !have.Contains(a.Split(' ')[0])))
                        Sql.Exec(c, $"ALTER TABLE {name} ADD COLUMN {col}");
                }
                Sql.Exec(c, Sql.Resource("seed.sql"));
                Load(c);
                foreach (var t in tables.Where(t => t.Up))
                    Sql.Exec(c, $"CREATE TABLE lixeira__{t.Name} ({string.Join(", ", t.Columns.Select((n, i) => n + " " + t.Types[i]))})");
                // The server stamps every change, so the incremental sync can answer what changed since a time.
                foreach (var t in tables)
                {
                    Sql.Exec(c, $"CREATE TRIGGER {t.Name}_srv_insert AFTER INSERT ON {t.Name} WHEN NEW.ys_datahora_atualizacao IS NULL BEGIN " +
                        $"UPDATE {t.Name} SET ys_datahora_atualizacao={ServerNow} WHERE {t.Pk}=NEW.{t.Pk}; END");
                    Sql.Exec(c, $"CREATE TRIGGER {t.Name}_srv_update AFTER UPDATE ON {t.Name} WHEN NEW.ys_datahora_atualizacao IS OLD.ys_datahora_atualizacao BEGIN " +
                        $"UPDATE {t.Name} SET ys_datahora_atualizacao={ServerNow} WHERE {t.Pk}=NEW.{t.Pk}; END");
                    if (t.Up)
                        Sql.Exec(c, $"CREATE TRIGGER {t.Name}_srv_delete AFTER DELETE ON {t.Name} BEGIN " +
                            $"INSERT INTO lixeira__{t.Name} ({t.Pk}, ys_datahora_atualizacao) VALUES (OLD.{t.Pk}, {ServerNow}); END");
                }
                Sql.Exec(c, "COMMIT");
            }
            File.Move(tmp, DbPath);
        }

        static string Physical(string schema, string table) => schema == "schemacliente" ? table : schema + "__" + table;

        void Load(SqliteConnection c)
        {
            tables.Clear();
            relations.Clear();
            foreach (DataRow r in Sql.Query(c, "SELECT syta_schema, syta_table, syta_dir_client_server, syta_dir_server_client FROM neo__sync_table ORDER BY syta_sync_order").Rows)
            {
                var info = Sql.Query(c, $"PRAGMA table_info({Physical(r[0].ToString(), r[1].ToString())})").AsEnumerable().ToList();
                tables.Add(new Table
                {
                    Name = Physical(r[0].ToString(), r[1].ToString()),
                    Up = Convert.ToBoolean(r[2]),
                    Down = Convert.ToBoolean(r[3]),
                    Pk = info.First(x => Convert.ToInt32(x["pk"]) == 1)["name"].ToString(),
                    Columns = info.Select(x => x["name"].ToString()).ToList(),
                    Types = info.Select(x => x["type"].ToString()).ToList(),
                });
            }
            // A column "<prefix>_<parent pk>" points at the table whose primary key has that name (peit_pedi_id -> pedido).
            foreach (var child in tables)
                foreach (var col in child.Columns.Where(n => n != child.Pk && n.Contains('_')))
                {
                    var parent = tables.FirstOrDefault(p => p.Pk == col.Substring(col.IndexOf('_') + 1));
                    if (parent != null)
                        relations.Add(new Relation { Parent = parent, Child = child, Column = col });
                }
        }

        /// <summary>The XSD the phone reads: one typed table per synced table, pk columns captioned "pk", and the relations.</summary>
        void WriteXsd()
        {
            using (var ds = new DataSet())
            using (var c = Sql.Open(DbPath))
            {
                foreach (var t in tables)
                {
                    var dt = Sql.Query(c, $"SELECT * FROM {t.Name} WHERE 0");
                    dt.TableName = t.Name;
                    dt.Columns[t.Pk].Caption = "pk";
                    ds.Tables.Add(dt);
                }
                foreach (var r in relations)
                    ds.Relations.Add(new DataRelation($"{r.Parent.Name}_{r.Child.Name}_{r.Column}",
                        ds.Tables[r.Parent.Name].Columns[r.Parent.Pk], ds.Tables[r.Child.Name].Columns[r.Column], false));
                ds.WriteXmlSchema(XsdPath);
            }
        }

        /// <summary>
        /// The phone's triggers: an insert or update marks the row for upload (ys_sync), unless the write set ys_auto_save
        /// (the sync's own bookkeeping), which the trigger then clears; a delete keeps the row in lixeira__.
        /// </summary>
        string PhoneTriggers()
        {
            var sql = new System.Text.StringBuilder();
            foreach (var t in tables.Where(t => t.Up))
            {
                sql.AppendLine($"CREATE TRIGGER {t.Name}_ys_insert AFTER INSERT ON {t.Name} BEGIN UPDATE {t.Name} SET ys_sync='INSERT', ys_auto_save=NULL, " +
                    $"ys_datahora_insercao={PhoneNow}, ys_datahora_atualizacao={PhoneNow} WHERE {t.Pk}=NEW.{t.Pk}; END;");
                sql.AppendLine($"CREATE TRIGGER {t.Name}_ys_update AFTER UPDATE ON {t.Name} BEGIN UPDATE {t.Name} SET " +
                    "ys_sync=CASE WHEN NEW.ys_auto_save THEN NEW.ys_sync ELSE COALESCE(NEW.ys_sync,'UPDATE') END, ys_auto_save=NULL, " +
                    $"ys_datahora_atualizacao=CASE WHEN NEW.ys_auto_save THEN NEW.ys_datahora_atualizacao ELSE {PhoneNow} END WHERE {t.Pk}=NEW.{t.Pk}; END;");
                sql.AppendLine($"CREATE TRIGGER {t.Name}_ys_delete AFTER DELETE ON {t.Name} BEGIN INSERT INTO lixeira__{t.Name} ({string.Join(",", t.Columns)}) " +
                    $"VALUES ({string.Join(",", t.Columns.Select(n => n == "ys_datahora_atualizacao" ? PhoneNow : "OLD." + n))}); END;");
            }
            return sql.ToString();
        }

        /// <summary>The full sync's archive: db.db3 (the phone's triggers in place of the server's) and db.xsd, packed with LZ4Fast.</summary>
        public byte[] Pack(int syncId)
        {
            var work = Path.Combine(dir, "full", syncId.ToString());
            if (Directory.Exists(work))
                Directory.Delete(work, true);
            Directory.CreateDirectory(work);
            var db = Path.Combine(work, "db.db3");
            lock (ServerHost.Gate)
                using (var c = Sql.Open(DbPath))
                    Sql.Exec(c, "VACUUM INTO @f", ("@f", db));
            using (var c = Sql.Open(db))
            {
                var drop = Sql.Query(c, "SELECT name FROM sqlite_master WHERE type='trigger'").AsEnumerable().Select(r => $"DROP TRIGGER {r[0]};");
                Sql.Exec(c, "BEGIN;\n" + string.Join("\n", drop) + string.Join("\n", tables.Where(t => t.Up).Select(t => $"DELETE FROM lixeira__{t.Name};")) + PhoneTriggers() + "COMMIT;");
            }
            File.Copy(XsdPath, Path.Combine(work, "db.xsd"));
            Directory.CreateDirectory(Path.Combine(work, "sync"));
            Directory.CreateDirectory(Path.Combine(work, "imagens"));
            var archive = work + ".lz4";
            new LZ4Fast().CompressDirectory(work, archive);
            var bytes = File.ReadAllBytes(archive);
            Directory.Delete(work, true);
            File.Delete(archive);
            return bytes;
        }

        /// <summary>
        /// Applies the phone's upload (INSERT rows get new ids, reported in diferencaIds; child columns follow them), then
        /// answers every row changed on the server after <paramref name="since"/> up to the returned time.
        /// </summary>
        public DataSet Incremental(DataSet upload, DateTime since, out DateTime until)
        {
            var answer = new DataSet();
            var diff = new DataTable("diferencaIds");
            diff.Columns.Add("tabela", typeof(string));
            diff.Columns.Add("chavePrimaria", typeof(string));
            diff.Columns.Add("idAntigo", typeof(int));
            diff.Columns.Add("idNovo", typeof(int));
            lock (ServerHost.Gate)
                using (var c = Sql.Open(DbPath))
                {
                    Sql.Exec(c, "BEGIN");
                    var now = Stamp(DateTime.UtcNow);
                    var newIds = new Dictionary<(string, long), long>();
                    foreach (var t in tables.Where(t => t.Up && upload != null && upload.Tables.Contains(t.Name)))
                    {
                        var rows = upload.Tables[t.Name];
                        var cols = t.Columns.Where(n => n != t.Pk && rows.Columns.Contains(n) && !NotWritten.Contains(n)).ToList();
                        foreach (DataRow row in rows.Rows)
                        {
                            var ps = cols.Select(n => ("@" + n, row[n])).ToList();
                            foreach (var r in relations.Where(r => r.Child == t && rows.Columns.Contains(r.Column) && row[r.Column] != DBNull.Value))
                                if (newIds.TryGetValue((r.Parent.Pk, Convert.ToInt64(row[r.Column])), out var id))
                                    ps[cols.IndexOf(r.Column)] = ("@" + r.Column, id);
                            ps.Add(("@ys_now", now));
                            ps.Add(("@ys_pk", row[t.Pk]));
                            switch (row["ys_operacao_real"].ToString())
                            {
                                case "DELETE":
                                    Sql.Exec(c, $"DELETE FROM {t.Name} WHERE {t.Pk}=@ys_pk", ps.ToArray());
                                    break;
                                case "UPDATE":
                                    Sql.Exec(c, $"UPDATE {t.Name} SET {string.Join(",", cols.Select(n => n + "=@" + n))}, ys_datahora_atualizacao=@ys_now WHERE {t.Pk}=@ys_pk", ps.ToArray());
                                    break;
                                case "INSERT":
                                    Sql.Exec(c, $"INSERT INTO {t.Name} ({string.Join(",", cols)}, ys_datahora_atualizacao) VALUES ({string.Join(",", cols.Select(n => "@" + n))}, @ys_now)", ps.ToArray());
                                    var newId = Convert.ToInt64(Sql.Scalar(c, "SELECT last_insert_rowid()"));
                                    newIds[(t.Pk, Convert.ToInt64(row[t.Pk]))] = newId;
                                    diff.Rows.Add(t.Name, t.Pk, Convert.ToInt32(row[t.Pk]), (int)newId);
                                    break;
                            }
                        }
                    }
                    Sql.Exec(c, "COMMIT");

                    until = DateTime.UtcNow;
                    until = until.AddTicks(-(until.Ticks % TimeSpan.TicksPerMillisecond));
                    var range = new[] { ("@since", (object)Stamp(since)), ("@until", (object)Stamp(until)) };
                    foreach (var t in tables.Where(t => t.Down))
                    {
                        var dt = Sql.Query(c, $"SELECT *, 'INSERT' AS ys_operacao_real FROM {t.Name} WHERE ys_datahora_atualizacao > @since AND ys_datahora_atualizacao <= @until", range);
                        if (t.Up)
                            foreach (DataRow gone in Sql.Query(c, $"SELECT {t.Pk} FROM lixeira__{t.Name} WHERE ys_datahora_atualizacao > @since AND ys_datahora_atualizacao <= @until", range).Rows)
                            {
                                var r = dt.NewRow();
                                r[t.Pk] = gone[0];
                                r["ys_operacao_real"] = "DELETE";
                                dt.Rows.Add(r);
                            }
                        if (dt.Rows.Count > 0)
                        {
                            dt.TableName = t.Name;
                            answer.Tables.Add(dt);
                        }
                    }
                }
            if (diff.Rows.Count > 0)
                answer.Tables.Add(diff);
            return answer;
        }
    }
}

/*
 * Builds and applies incremental sync data against the local SQLite database, driven by the rows
 * of neo.sync_table. GetIncrementalDataSet reads locally changed rows plus trash rows of
 * client-to-server tables into one DataSet. The overload of ClearSyncData that takes a DataSet
 * then clears the change flags of exactly those rows and purges the trash, using the same cutoff
 * time. InstallIncrementalData writes server-to-client rows as deletes, then inserts, then
 * updates. The other overload of ClearSyncData resets every flag with triggers dropped, which
 * requires DisableTriggers and EnableTriggers to be paired around it through the shared
 * Config.TriggersSQL.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;
using OblaTra.Common;


namespace OblaTra.Client.Mobile
{
    class IncrementalSync
    {
        /// <summary>
        /// Returns null instead of an empty DataSet when nothing was collected. Otherwise each
        /// table is named like its dsSchema table and carries the schema columns plus
        /// ys_operacao_real.
        /// </summary>
        public static async Task<DataSet> GetIncrementalDataSet(DataSet dsSchema, Data dadosSincronia, AuthInfo authInfo, DateTime dataHoraSincroniaParcial)
        {
            var schema = authInfo.Schema;
            DataSet ds = new DataSet();

            // The system filter is added only when SystemId is positive. The parameter is bound
            // either way.
            dadosSincronia.Sql = "SELECT syta_schema,syta_table FROM neo.sync_table WHERE "
                            + (authInfo.SystemId > 0 ? "(syta_syst_id IS NULL OR syta_syst_id=@syta_syst_id) AND" : "")
                            + " syta_dir_client_server=TRUE ORDER BY syta_sync_order ASC";

            dadosSincronia.AddParameter("@syta_syst_id", authInfo.SystemId);

            // Runs one task per sync table concurrently. Each task opens its own Data, so the
            // shared dadosSincronia is not used across tasks.
            await Task.WhenAll((await dadosSincronia.GetDataTable()).AsEnumerable().Select(async tabelaSincronia => {
                // Maps the schema placeholder "schemacliente" to the user's schema. Example: the
                // user's schema with table t gives "t", while schema "neo" with table t gives
                // "neo__t".
                var schemaTabela = tabelaSincronia["syta_schema"].ToString() == "schemacliente" ? schema : tabelaSincronia["syta_schema"].ToString();
                var tableName = tabelaSincronia["syta_table"].ToString();
                var tabelaComSchema = schemaTabela == schema ? tableName : schemaTabela + "__" + tableName;


                // sem schema no xsd - ignora
                if (dsSchema.Tables.Contains(tabelaComSchema) == false) return;
                

                using (Data dadosParallel = new Data())
                {
                    var enviarLixeira = 1;

                    var dataTableFromSchema = dsSchema.Tables[tabelaComSchema];
                    var colsSchema = dataTableFromSchema.Columns;
                    // This pk list is not read later in this method.
                    var pks = dataTableFromSchema.Columns.Cast<DataColumn>().Where(z => z.Caption != null && z.Caption == "pk").Select(z => z.ColumnName).ToArray();

                    var sql = new StringBuilder();
                    sql.Append("SELECT ");
                    sql.Append(string.Join(",", colsSchema.Cast<DataColumn>().Select(z => z.ColumnName).ToArray()));
                    // The row's ys_sync value becomes ys_operacao_real, which the later steps
                    // compare against INSERT, UPDATE and DELETE.
                    sql.Append(",ys_sync AS ys_operacao_real " +
                                "FROM " + tabelaComSchema + "\n" +
                                "WHERE ys_sync IS NOT NULL");

                    // enviarLixeira is set to 1 just above, so the trash branch always runs here.
                    // For "neo__t" it reads lixeira__neo__t, and for a table in the user's schema
                    // it reads lixeira__t, tagging every row DELETE.
                    if(enviarLixeira == 1) 
                    {
                        sql.Append(" UNION SELECT ");
                        sql.Append(string.Join(",", colsSchema.Cast<DataColumn>().Select(z => z.ColumnName).ToArray()));
                        sql.Append(",'DELETE' AS ys_operacao_real " +
                            "FROM lixeira__" + (schemaTabela == schema ? "" : schemaTabela + "__") + tableName + "\n" +
                            "WHERE ys_datahora_atualizacao<@ys_datahora_atualizacao");
                    }

                    dadosParallel.Sql = sql.ToString();
                    // The parameter is bound only when the trash SELECT was appended, since only
                    // that part references it.
                    if (dadosParallel.Sql.Contains("ys_datahora_atualizacao")) 
                        dadosParallel.AddParameter("@ys_datahora_atualizacao", dataHoraSincroniaParcial);

                    using (var tabela = await dadosParallel.GetDataTable())
                    {
                        if (tabela.Rows.Count > 0)
                        {
                            // The name must match the dsSchema table so that
                            // InstallIncrementalData and ClearSyncData can find the table by name.
                            tabela.TableName = tabelaComSchema ?? "";
                            // DataTableCollection is not thread-safe, and the tasks add tables
                            // concurrently. A copy is stored because the using block disposes the
                            // original table.
                            lock (ds)
                            {
                                ds.Tables.Add(tabela.Copy());
                            }
                        }
                    }
                }
            }));

            // Caso nenhuma tabela foi escolhida para sincronia
            if (ds.Tables.Count == 0)
            {
                ds.Dispose();
                return null;
            }

            // Caso as tabelas estejam vazias
            if (ds.Tables.Cast<DataTable>().Select(t => t.Rows.Count).Sum() == 0)
            {
                ds.Dispose();
                return null;
            }

            return ds;
        }

        /// <summary>
        /// Always returns true when it completes. Any failure surfaces as an exception, and no
        /// transaction is opened here.
        /// </summary>
        public static async Task<bool> InstallIncrementalData(DataSet ds, DataSet dsSchema, Data dados, AuthInfo authInfo)
        {

            // Selects server-to-client tables in sync order, so tables are processed in the order
            // given by syta_sync_order.
            dados.Sql = "SELECT syta_schema,syta_table FROM neo.sync_table WHERE " 
                + (authInfo.SystemId > 0 ? "(syta_syst_id IS NULL OR syta_syst_id=@syta_syst_id) AND" : "") + " syta_dir_server_client ORDER BY syta_sync_order";

            dados.AddParameter("@syta_syst_id", authInfo.SystemId);

            // tabelas que receberão atualizações do servidor
            foreach (DataRow tabelaSincronia in (await dados.GetDataTable()).AsEnumerable())
            {
                // Unlike the other methods, the "schemacliente" name here is the bare table name.
                // Any other schema is prefixed, as in "neo__t".
                string nomeTabelaComSchema = tabelaSincronia["syta_schema"].ToString() == "schemacliente"
                    ? tabelaSincronia["syta_table"].ToString()
                    : $"{tabelaSincronia["syta_schema"]}{"__"}{tabelaSincronia["syta_table"]}";

                var tabela = ds.Tables.Cast<DataTable>().Where(t => t.TableName == nomeTabelaComSchema).FirstOrDefault();
                if (tabela != null)
                {
                    // Falls back to the received table's own columns when the XSD has no table of
                    // that name.
                    var dataTableFromSchema = dsSchema.Tables.Contains(nomeTabelaComSchema) ? dsSchema.Tables[nomeTabelaComSchema] : tabela;
                    // Item3 runs for DELETE rows, Item1 for INSERT rows and Item2 for UPDATE rows.
                    // Each receives one parameter per column of the received table.
                    var commandSql = DataTableExtension.GetSQLCommands(dataTableFromSchema, false, tabela);

                    var chavesPrimarias = dataTableFromSchema.Columns.Cast<DataColumn>().Where(z => z.Caption != null && z.Caption == "pk").Select(z => z.ColumnName).ToArray();

                    //deletar
                    foreach (DataRow linha in tabela.AsEnumerable().Where(x =>
                        x["ys_operacao_real"].ToString() == "DELETE"))
                    {
                        dados.Sql = commandSql.Item3;

                        foreach (DataColumn col in tabela.Columns)
                            dados.AddParameter("@" + col.ColumnName, linha[col.ColumnName]);

                        await dados.ExecuteQuery();
                    }

                    //inserir
                    foreach (DataRow linha in tabela.AsEnumerable().Where(x =>
                        x["ys_operacao_real"].ToString() == "INSERT"))
                    {
                        // verifica se o registro existe no cliente antes de inserir
                        if (chavesPrimarias != null && chavesPrimarias.Length > 0)
                        {
                            dados.Sql = "SELECT COUNT(*) FROM " + nomeTabelaComSchema + " WHERE ";
                            // With keys a and b this builds "a=@a AND b=@b".
                            dados.Sql += string.Join(" AND ", chavesPrimarias.Select(x => x + "=@" + x));
                            foreach (var chavePrimaria in chavesPrimarias)
                                dados.AddParameter("@" + chavePrimaria, linha[chavePrimaria]);
                            if ((await dados.GetInteger()) > 0)
                            {
                                linha["ys_operacao_real"] = "UPDATE";
                                continue;
                            }
                        }

                        dados.Sql = commandSql.Item1;

                        // The flags are cleared on the row before binding, so the locally written
                        // record does not look like a pending local change.
                        linha["ys_auto_save"] = DBNull.Value;
                        linha["ys_sync"] = DBNull.Value;

                        foreach (DataColumn col in tabela.Columns)
                            dados.AddParameter("@" + col.ColumnName, linha[col.ColumnName]);

                        await dados.ExecuteQuery();
                    }

                    //atualizar
                    foreach (DataRow linha in tabela.AsEnumerable().Where(x =>
                        x["ys_operacao_real"].ToString() == "UPDATE"))
                    {
                        dados.Sql = commandSql.Item2;
                        linha["ys_auto_save"] = DBNull.Value;
                        linha["ys_sync"] = DBNull.Value;
                        foreach (DataColumn col in tabela.Columns)
                            dados.AddParameter("@" + col.ColumnName, linha[col.ColumnName]);

                        await dados.ExecuteQuery();
                    }
                }

            }

            // if DataSet has "permissao" table, use this for fast control operations permissions
            if (ds.Tables.Contains("permissao"))
            {
                dados.Sql = "DELETE FROM permissao";
                await dados.ExecuteQuery();
                foreach (DataRow fkpemi in ds.Tables["permissao"].AsEnumerable())
                {
                    dados.Sql = "INSERT INTO permissao VALUES (@p0,@p1,@p2,@p3,@p4,@p5);";
                    dados.AddParameter("@p0", fkpemi[0]);
                    dados.AddParameter("@p1", fkpemi[1]);
                    dados.AddParameter("@p2", fkpemi[2]);
                    dados.AddParameter("@p3", fkpemi[3]);
                    dados.AddParameter("@p4", fkpemi[4]);
                    dados.AddParameter("@p5", fkpemi[5].ToString());
                    await dados.ExecuteQuery();
                }
            }
            return true;
        }

        /// <summary>
        /// Resets ys_sync on every client-to-server table that exists in the XSD at xsdPath. All
        /// the updates run in one exclusive transaction, with the matching triggers dropped for the
        /// duration.
        /// </summary>
        public static async Task ClearSyncData(AuthInfo authInfo, string xsdPath)
        {

            var schema = authInfo.Schema;
            using (var dsSchema = new DataSet())
            {
                dsSchema.ReadXmlSchema(xsdPath);

                using (Data dados = new Data())
                {
                    dados.Sql = "SELECT syta_schema,syta_table FROM neo.sync_table WHERE "
                            + (authInfo.SystemId > 0 ? "(syta_syst_id IS NULL OR syta_syst_id=@syta_syst_id) AND" : "")
                            + " syta_dir_client_server=TRUE ORDER BY syta_sync_order ASC";

                    dados.AddParameter("@syta_syst_id", authInfo.SystemId);

                    DataTable tabelasSincronia = await dados.GetDataTable();

                    try
                    {
                        // Triggers are dropped before the transaction starts. The finally block
                        // restores them whether the commit or the rollback ran.
                        await DisableTriggers(dados);
                        await dados.BeginExclusiveTransaction();

                        foreach (DataRow tabelaSincronia in tabelasSincronia.AsEnumerable())
                        {
                            var schemaTabela = tabelaSincronia["syta_schema"].ToString() == "schemacliente" ? schema : tabelaSincronia["syta_schema"].ToString();
                            var tableName = tabelaSincronia["syta_table"].ToString();
                            var tabelaComSchema = schemaTabela == schema ? tableName : schemaTabela + "__" + tableName;

                            // sem schema no xsd - ignora
                            if (dsSchema.Tables.Contains(tabelaComSchema) == false) continue;

                            //limpar flag controle alteraes sincronia incremental
                            dados.Sql = "UPDATE " + tabelaComSchema + " SET ys_sync=NULL";
                            await dados.ExecuteQuery();
                        }

                        await dados.CommitExclusiveTransaction();
                    }
                    catch
                    {
                        await dados.RollbackExclusiveTransaction();
                        // The exception is rethrown after the rollback, and the triggers are still
                        // recreated by the finally block.
                        throw;
                    }
                    finally
                    {
                        await EnableTriggers(dados);
                    }

                }
            }
        }

        /// <summary>
        /// Finds triggers whose SQL mentions _datahora_ or lixeira__. It stores their CREATE
        /// statements in Config.TriggersSQL and drops them all in one batch. When none match,
        /// Config.TriggersSQL is left as it was.
        /// </summary>
        public static async Task DisableTriggers(Data data) 
        {
            var sbSqlCreate = new StringBuilder();
            var sbSqlDrop = new StringBuilder();

            data.Sql = "SELECT name,sql FROM SQLite_Master WHERE Type = 'trigger' AND (sql LIKE '%_datahora_%' OR sql LIKE '%lixeira__%')";
            var tt = await data.GetDataTable();
            if (tt.Rows.Count > 0)
            {
                foreach (DataRow r in tt.AsEnumerable())
                {
                    // A semicolon is appended so the saved statements can later run as one script.
                    sbSqlCreate.AppendLine(r["sql"].ToString() + ";");
                    sbSqlDrop.AppendLine("DROP TRIGGER " + r["name"].ToString() + ";");
                }
                // save SQL to rebuild triggers latter
                Config.TriggersSQL = sbSqlCreate.ToString();
                
                data.Sql = sbSqlDrop.ToString();
                await data.ExecuteQuery();
            }
        }

        /// <summary>
        /// Replays the saved CREATE statements once, then nulls them, so a second call without a
        /// new DisableTriggers does nothing.
        /// </summary>
        public static async Task EnableTriggers(Data data) 
        {
            if(Config.TriggersSQL != null) 
            {
                data.Sql = Config.TriggersSQL;
                await data.ExecuteQuery();
                Config.TriggersSQL = null;
            }
        }

        /// <summary>
        /// Confirms a send built by GetIncrementalDataSet. For each returned table it clears
        /// ys_sync, and sets ys_auto_save when autoSave is true, on the INSERT and UPDATE rows
        /// matched by primary key. It then purges the trash, all in one exclusive transaction.
        /// </summary>
        public static async Task ClearSyncData(DataSet ds, DataSet dsSchema, DateTime dataHoraSincroniaParcial, Boolean autoSave = true)
        {
            if (ds != null)
            {
                using (Data dados = new Data())
                {
                    try
                    {
                        await dados.BeginExclusiveTransaction();

                        foreach (DataTable tabela in ds.Tables.Cast<DataTable>())
                        {
                            var nomeTabelaComSchema = tabela.TableName;

                            // Every table name in ds must exist in dsSchema. Otherwise
                            // tableFromSchema is null, the next line throws, and the transaction
                            // rolls back.
                            var tableFromSchema = dsSchema.Tables[nomeTabelaComSchema];

                            var colsSchema = tableFromSchema.Columns;
                            var pks = tableFromSchema.Columns.Cast<DataColumn>().Where(z => z.Caption != null && z.Caption == "pk").Select(z => z.ColumnName).ToArray();
                    
                            dados.Sql = "UPDATE " + nomeTabelaComSchema + " SET ys_sync=NULL" + (autoSave == true ? ", ys_auto_save=TRUE" : "") + " WHERE ";

                            // The WHERE clause is built only from the columns whose Caption is
                            // "pk". DELETE rows are not touched by this update.
                            dados.Sql += string.Join(" AND ", pks.Select(x => x + "=@" + x));

                            foreach (DataRow linha in tabela.AsEnumerable().Where(x =>
                                x["ys_operacao_real"].ToString() == "UPDATE" || x["ys_operacao_real"].ToString() == "INSERT"))
                            {
                                foreach (var chavePrimaria in pks)
                                    dados.AddParameter("@" + chavePrimaria, linha[chavePrimaria]);

                                await dados.ExecuteQuery();
                            }

                            // remover dados da lixeira antes da data-hora da sincronia
                            dados.Sql = "DELETE FROM lixeira__" + nomeTabelaComSchema + " WHERE ys_datahora_atualizacao<@ys_datahora_atualizacao";
                            dados.AddParameter("@ys_datahora_atualizacao", dataHoraSincroniaParcial);

                            await dados.ExecuteQuery();

                        }
                        await dados.CommitExclusiveTransaction();
                    }
                    catch
                    {
                        await dados.RollbackExclusiveTransaction();
                        throw;
                    }
                }
            }

        }
    }
}

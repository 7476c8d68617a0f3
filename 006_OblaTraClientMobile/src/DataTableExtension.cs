/*
 * Builds the text of parameterized INSERT, UPDATE and DELETE statements for the table named by
 * `table` and returns all three as a tuple. The columns used are those of `table` that also exist
 * by name in `dataTable`, minus a fixed set of control columns, kept in the order of
 * `table.Columns`. Each column appears as `name=@name` or `@name`, so callers must bind parameters
 * with matching names. A column whose Caption is "pk" is a key: it goes only into the WHERE
 * clauses, and every other column goes into SET.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace OblaTra.Client.Mobile
{
    public static class DataTableExtension
    {
        public static (string insertScript, string updateScript, string deleteScript) GetSQLCommands(this DataTable table, bool ignorePrimaryKey, DataTable dataTable)
        {
            // These columns are left out of all three statements, even when both tables have them.
            string[] columnDateToIgnore = new string[]{ "ys_rotulo", "ys_datahora", "ys_offline_uid", "ys_integracao_codigo",
                        "ys_operacao", "ys_origem", "ys_offline_operacao", "ys_operacao_real", "ys_mobile_sync_uid"};
            var tabela = table.TableName;
            List<DataColumn> dataColumns = new List<DataColumn>();
            foreach(DataColumn column in table.Columns)
            {
                if(!columnDateToIgnore.Contains(column.ColumnName) && dataTable.Columns.Contains(column.ColumnName))
                {
                    dataColumns.Add(column);
                }
            }
            StringBuilder insertSql = new StringBuilder();
            string[] parameters = null;
            // The ignorePrimaryKey flag affects only the INSERT. It drops AutoIncrement columns so
            // the database can assign them, while UPDATE and DELETE still use every selected
            // column.
            if(ignorePrimaryKey)
            {
                parameters = dataColumns.Where(l => !l.AutoIncrement)
                                .Select(l => l.ColumnName).ToArray();
            }
            else
            {
                parameters = dataColumns.Select(l => l.ColumnName).ToArray();
            }
            
            insertSql.Append("INSERT INTO " + tabela + "(");
            insertSql.Append(string.Join(",", parameters));
            // For example, columns id and nome on table t give "INSERT INTO t(id,nome) VALUES
            // (@id,@nome)".
            insertSql.Append(") VALUES (@");
            insertSql.Append(string.Join(",@", parameters));
            insertSql.Append(")");
            string insertTemplate = insertSql.ToString();

            StringBuilder updateSql = new StringBuilder();
            // parametersPk holds the non-key assignments used in SET, and parametersWhere holds
            // the key conditions.
            var parametersPk = dataColumns.Where(l => l.Caption == null || l.Caption != "pk").Select(l => l.ColumnName + "=@" + l.ColumnName).ToArray();
            var parametersWhere = dataColumns.Where(l => l.Caption != null && l.Caption == "pk").Select(l => l.ColumnName + "=@" + l.ColumnName).ToArray();
            updateSql.Append("UPDATE " + tabela + " SET ");
            updateSql.Append(string.Join(", ", parametersPk));
            updateSql.Append(" WHERE ");
            // With columns id (Caption "pk") and nome, this gives "UPDATE t SET nome=@nome WHERE
            // id=@id". With no "pk" column, nothing follows " WHERE ".
            updateSql.Append(string.Join(" AND ", parametersWhere));
            string updateTemplate = updateSql.ToString();

            StringBuilder deleteSql = new StringBuilder();
            // Uses the same key conditions as the UPDATE, e.g. "DELETE FROM t WHERE id=@id".
            deleteSql.Append("DELETE FROM " + tabela + " WHERE ");
            deleteSql.Append(string.Join(" AND ", parametersWhere));
            string deleteTemplate = deleteSql.ToString();
            return (insertTemplate, updateTemplate, deleteTemplate);
        }
    }
}

/*
 * Runs SQL against the signed-in user's SQLite file through Mono.Data.Sqlite and implements the
 * business-rule IData contract. A caller sets Sql, adds parameters, then calls one execute or Get
 * method. prepararComando opens the connection, builds a new command, rewrites schema prefixes and
 * moves the pending parameters onto it. Each method closes the connection afterwards unless a
 * transaction is running. BeginTransaction uses an ADO.NET transaction object, while
 * BeginExclusiveTransaction sends SQL text, and each must be ended by its own Commit or Rollback
 * method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using System.Linq;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio;
using OblaTra.BusinessRules;

namespace DraroVio.Dados.SQLite
{
    public class Data : OblaTra.BusinessRules.IData, IDisposable
    {
        public string Schema { get; set; }
        public string Sql { get; set; }
        /// <summary>
        /// While this is true, CloseConnection leaves the connection open, so every statement in a
        /// transaction runs on the same connection.
        /// </summary>
        public bool StartedTransaction { get; set; }
        public Mono.Data.Sqlite.SqliteConnection Connection { get; set; }
        public Mono.Data.Sqlite.SqliteCommand Command { get; set; }
        public Mono.Data.Sqlite.SqliteTransaction Transaction { get; set; }
        /// <summary>
        /// Row count of the last ExecuteQuery; the Get methods leave it unchanged.
        /// </summary>
        public int NumLinhasAfetadas { get; set; }
        public static string ConnectionString
        {
            get { return "Data Source=" + Reg.CaminhoBaseDados; }
        }

        public event EventHandler AoCommitTransaction;
        public int AffectedRows
        {
            get
            {
                return NumLinhasAfetadas;
            }
        }

        /// <summary>
        /// Pending parameters: prepararComando moves them to the next command and clears the list,
        /// so they apply to one execution only.
        /// </summary>
        public List<Mono.Data.Sqlite.SqliteParameter> Parameters { get; } = new List<Mono.Data.Sqlite.SqliteParameter>();

        public Data()
        {
            if (UserSession.Schema != null)
                Schema = UserSession.Schema;
        }

        public async Task OpenConnection()
        {
            // The connection object is kept per instance: it is created on first use and reopened
            // when an earlier call closed it.
            if (Connection == null)
            {
                Connection = new Mono.Data.Sqlite.SqliteConnection(ConnectionString);
                await Connection.OpenAsync();
                // Commands wait for a locked database with no practical time limit (Mono.Data.Sqlite gives up at once at 0).
                Connection.DefaultTimeout = int.MaxValue / 1000;
            }
            else
            {
                if (Connection.State != ConnectionState.Open)
                {
                    await Connection.OpenAsync();
                    // int.MaxValue / 1000 is 2147483, the same limit as after a fresh open.
                    Connection.DefaultTimeout = int.MaxValue / 1000;
                }
            }
        }

        public void CloseConnection()
        {
            // Skipped while a transaction runs, so the Get and execute methods can call it freely
            // without dropping the transaction's connection.
            if (!StartedTransaction)
                if (Connection != null)
                    if (Connection.State == ConnectionState.Open)
                        Connection.Close();
        }

        public async Task BeginTransaction()
        {
            await OpenConnection();
            // The flag lets prepararComando attach this Transaction to each following command.
            Transaction = Connection.BeginTransaction();
            StartedTransaction = true;
        }

        public async Task BeginExclusiveTransaction()
        {
            await OpenConnection();
            // The flag is set before BEGIN runs so that ExecuteQuery does not close the connection
            // afterwards; the open transaction would be lost with the connection.
            StartedTransaction = true;
            // No Transaction object is made here, so CommitTransaction and RollbackTransaction do
            // nothing for it; only CommitExclusiveTransaction or RollbackExclusiveTransaction end
            // it.
            Sql = @"BEGIN EXCLUSIVE TRANSACTION;";
            await ExecuteQuery();
        }

        public async Task CommitExclusiveTransaction()
        {
            if (StartedTransaction)
            {
                Sql = @"COMMIT TRANSACTION;";
                await ExecuteQuery();
                // Cleared only after COMMIT runs, so that statement still finds the connection
                // open; only then can the connection close.
                StartedTransaction = false;
                CloseConnection();
            }
        }

        public async Task RollbackExclusiveTransaction()
        {
            if (StartedTransaction)
            {
                Sql = @"ROLLBACK TRANSACTION;";
                await ExecuteQuery();
                StartedTransaction = false;
                CloseConnection();
            }
        }

        public void CommitTransaction()
        {
            if (Transaction != null)
            {
                if (StartedTransaction)
                {
                    // Commits, clears the flag so the close takes effect, then raises
                    // AoCommitTransaction with null event data. Handlers therefore see a committed
                    // database and a closed connection.
                    Transaction.Commit();
                    StartedTransaction = false;
                    CloseConnection();
                    Transaction = null;
                    if (AoCommitTransaction != null)                    
                        AoCommitTransaction(this, null);
                }
            }
        }

        public void RollbackTransaction()
        {
            if (Transaction != null)
            {
                if (StartedTransaction)
                {
                    // Unlike the commit, no event is raised here.
                    Transaction.Rollback();
                    StartedTransaction = false;
                    CloseConnection();
                    Transaction = null;
                }
            }
        }

        public void AddParameter(string name, object value)
        {
            Parameters.Add(new Mono.Data.Sqlite.SqliteParameter(name, value));
        }

        public async Task<bool> ExecuteQuery()
        {
            await prepararComando();
            NumLinhasAfetadas = await Command.ExecuteNonQueryAsync();
            Command.Dispose();
            CloseConnection();
            // Returns true only when at least one row was changed; e.g. an UPDATE matching no rows
            // gives false.
            return NumLinhasAfetadas > 0;
        }

        public async Task<object> GetObject()
        {
            await prepararComando();

            var result = await Command.ExecuteScalarAsync();

            Command.Dispose();
            CloseConnection();
            
            // ExecuteScalar gives null for no row, and DBNull becomes null here, so a NULL cell
            // and an empty result look the same.
            return result is DBNull ? null : result;
        }

        public async Task<string> GetString()
        {
            var result = await GetObject();
            return result == null ? null : result.ToString();
        }

        public async Task<int> GetInteger()
        {
            // Convert.ToInt32 turns null into 0, so no row or a NULL value gives 0. The
            // conversions below work the same way, giving 0m and false.
            return Convert.ToInt32(await GetObject());
        }

        public async Task<decimal> GetDecimal()
        {
            return Convert.ToDecimal(await GetObject());
        }

        public async Task<bool> GetBool()
        {
            return Convert.ToBoolean(await GetObject());
        }

        public async Task<DateTime> GetDateTime()
        {
            // Null becomes DateTime.MinValue; a text value that does not parse as a date makes
            // Convert throw FormatException.
            return Convert.ToDateTime(await GetObject());
        }

        public async Task<byte[]> GetBytes()
        {
            var result = await GetObject();
            // A non-null value that is not a byte array makes the cast throw InvalidCastException.
            return result == null ? null : (byte[])result;
        }

        public async Task<DataSet> GetDataSet()
        {
            await prepararComando();
            
            var result = new DataSet();

            using (var da = new Mono.Data.Sqlite.SqliteDataAdapter(Command))
            {
                // Fill adds one table per result set, so several SELECTs yield several tables; the
                // methods below read only Tables[0].
                da.Fill(result);
            }

            Command.Dispose();
            CloseConnection();


            return result;
        }

        public async Task<DataTable> GetDataTable()
        {
            return (await GetDataSet()).Tables[0];
        }

        public async Task<DataRow> GetDataRow()
        {
            // An empty result makes Rows[0] throw IndexOutOfRangeException rather than return
            // null.
            return (await GetDataSet()).Tables[0].Rows[0];
        }

        public async Task<List<Dictionary<string, object>>> GetList()
        {
            // The DataSet is disposed after conversion; the returned dictionaries hold the cell
            // values and stay usable.
            using (var ds = await GetDataSet())
            {
                return ds.Tables[0].ToList();
            }
        }

        public async Task<System.Collections.ObjectModel.ObservableCollection<YsDataRow>> GetObservableCollection()
        {
            using (var ds = await GetDataSet())
            {
                return ds.Tables[0].ToObservableCollection();
            }
        }

        public async Task<DataView> GetDataView()
        {
            return (await GetDataTable()).DefaultView;
        }

        public async Task<Dictionary<string, object>> GetFirstRow()
        {
            try
            {
                await prepararComando();
                // Reads one row with a synchronous reader; duplicate column names make
                // ToDictionary throw ArgumentException.
                using (var r = Command.ExecuteReader())
                    if (r.Read())
                        return Enumerable
                            .Range(0, r.FieldCount)
                            .ToDictionary(r.GetName, r.GetValue);
                    else
                        return null;
            }
            finally
            {
                // The finally block disposes the command and closes the connection even when the
                // query or the read throws.
                if (Command != null)
                    Command.Dispose();

                CloseConnection();
            }
        }

        public void Dispose()
        {
            if (Command != null)
                Command.Dispose();

            // An ADO.NET transaction still open at dispose time is rolled back, so nothing is
            // committed unless CommitTransaction was called.
            if (Transaction != null)
            {
                if (StartedTransaction)
                    Transaction.Rollback();

                Transaction.Dispose();
                Transaction = null;
            }

            if (Connection != null)
                Connection.Dispose();
        }

        private async Task prepararComando()
        {
            await OpenConnection();
            
            Command = new Mono.Data.Sqlite.SqliteCommand(Connection);

            if (StartedTransaction && Transaction != null)
                Command.Transaction = Transaction;

            // Schema-qualified names are flattened by plain text replacement over the whole
            // statement, e.g. mobile.x becomes mobile__x. A null Sql throws here.
            Sql = Sql.Replace("public.", "public__").Replace("mobile.", "mobile__").Replace("nordelio.", "nordelio__").Replace("neo.", "neo__");
            Command.CommandText = Sql;
            foreach (var p in Parameters)
            {
                Command.Parameters.Add(p);
            }

            // Clearing keeps one call's parameters from reaching the next statement run by this
            // instance.
            Parameters.Clear();
        }

        public void AddParameterIfNotNull(string key, object value)
        {
            // A null value adds nothing to the pending list.
            if (value != null)
                AddParameter(key, value);
        }

        public async Task<DataSet> GetDataSetAsync()
        {
            return await GetDataSet();
        }

        public async Task<bool> ExecuteQueryAsync()
        {
            return await ExecuteQuery();
        }

        public async Task<bool?> GetBoolAsync()
        {
            try
            {
                // Any exception, SQL errors included, becomes null, but a missing row still gives
                // false because GetBool converts null to false.
                var r = await GetBool();
                return r;
            }
            catch
            {
                return null;
            }
        }

        public async Task<byte[]> GetBytesAsync()
        {
            try
            {
                var r = await GetBytes();
                return r;
            }
            catch
            {
                return null;
            }
        }

        public async Task<DataRow> GetDataRowAsync()
        {
            try
            {
                // Null here means either no row or any failure in the query.
                var r = await GetDataRow();
                return r;
            }
            catch
            {
                return null;
            }
        }

        public async Task<DataTable> GetDataTableAsync()
        {
            return await GetDataTable();
        }

        public async Task<DataView> GetDataViewAsync()
        {
            return await GetDataView();
        }

        public async Task<DateTime?> GetDateTimeAsync()
        {
            try
            {
                var r = await GetDateTime();
                return r;
            }
            catch
            {
                return null;
            }
        }

        public async Task<decimal?> GetDecimalAsync()
        {
            try
            {
                var r = await GetDecimal();
                return r;
            }
            catch
            {
                return null;
            }
        }

        public async Task<Dictionary<string, object>> GetFirstRowAsync()
        {
            return await GetFirstRow();
        }

        public async Task<int?> GetIntegerAsync()
        {
            try
            {
                // As with the other nullable wrappers, null signals an exception; no row still
                // yields 0.
                var r = await GetInteger();
                return r;
            }
            catch
            {
                return null;
            }
        }

        public async Task<object> GetObjectAsync()
        {
            // This wrapper and the other non-nullable ones pass exceptions through unchanged.
            return await GetObject();
        }

        public async Task<string> GetStringAsync()
        {
            return await GetString();
        }
    }

}

/*
 * Contract for a SQL command object carrying the command text, a schema and named parameters, with
 * async methods that return the result as a data set, table, view, row, dictionary or a single
 * typed value.
 */
using System.Data;
using System.Threading.Tasks;

namespace OblaTra.BusinessRules
{
    public interface IData
    {
        string Sql { get; set; }
        /// <summary>
        /// The contract gives this no setter, so callers can only read it.
        /// </summary>
        int AffectedRows { get; }
        string Schema { get; set; }

        void AddParameter(string key, object value);
        void AddParameterIfNotNull(string key, object value);

        Task<DataSet> GetDataSetAsync();
        Task<bool> ExecuteQueryAsync();
        Task<bool?> GetBoolAsync();
        Task<byte[]> GetBytesAsync();
        Task<DataRow> GetDataRowAsync();
        Task<DataTable> GetDataTableAsync();
        Task<DataView> GetDataViewAsync();
        Task<System.DateTime?> GetDateTimeAsync();
        Task<decimal?> GetDecimalAsync();
        Task<System.Collections.Generic.Dictionary<string, object>> GetFirstRowAsync();
        Task<int?> GetIntegerAsync();
        Task<object> GetObjectAsync();
        Task<string> GetStringAsync();
    }
}

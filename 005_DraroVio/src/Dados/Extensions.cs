/*
 * Turns a DataTable's rows into per-row maps from column name to cell value, either as a plain
 * list or as an observable collection of YsDataRow. Database NULLs stay as DBNull.Value, and an
 * empty table gives an empty result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace DraroVio.Dados
{
    public static class Extensions
    {
        public static List<Dictionary<string, object>> ToList(this DataTable dataTable)
        {
            return dataTable.AsEnumerable()
                .Select(row => dataTable.Columns.Cast<DataColumn>()
                .ToDictionary(column => column.ColumnName, column => row[column]))
                .ToList();
        }

        public static ObservableCollection<YsDataRow> ToObservableCollection(this DataTable dataTable)
        {
            var list = dataTable.AsEnumerable().Select(row => dataTable.Columns.Cast<DataColumn>()
                .ToDictionary(column => column.ColumnName, column => row[column]));

            var result = new ObservableCollection<YsDataRow>();

            foreach (var item in list) {
                // Each key is copied in with Add, in column order.
                var row = new YsDataRow();
                foreach (var key in item.Keys)
                    row.Add(key, item[key]);
                result.Add(row);
            }

            return result;
        }
    }
}

/*
 * Compares DataRows only by the string form of their grco_campo column, hashing that same string
 * so rows that compare equal share a hash code.
 */
using System.Collections.Generic;
using System.Data;

namespace DraroVio.UI.GridViewFilters.Componentes
{
    public class GridViewFilterDataRowEqualityComparer : IEqualityComparer<DataRow>
    {
        #region IEqualityComparer<DataRow> Members

        public bool Equals(DataRow x, DataRow y)
        {
            return x["grco_campo"].ToString() == y["grco_campo"].ToString();
        }

        public int GetHashCode(DataRow obj)
        {
            return obj["grco_campo"].ToString().GetHashCode();
        }

        #endregion
    }
}

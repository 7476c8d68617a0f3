/*
 * Treats two DataRows as equal when their "reco_campo" values match as strings, with a matching
 * hash, so Distinct or a HashSet keeps one row per value.
 */
using System.Collections.Generic;
using System.Data;

namespace DraroVio.Relatorio.GridViewFilters.Componentes
{
    public class GridViewFilterDataRowEqualityComparer : IEqualityComparer<DataRow>
    {
        public bool Equals(DataRow x, DataRow y)
        {
            return x["reco_campo"].ToString() == y["reco_campo"].ToString();
        }

        public int GetHashCode(DataRow obj)
        {
            return obj["reco_campo"].ToString().GetHashCode();
        }
    }
}

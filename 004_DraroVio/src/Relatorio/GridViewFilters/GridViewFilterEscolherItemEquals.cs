/*
 * Compares filter choice items by content: two items count as equal when both Rotulo and Valor
 * match, and two nulls also count as equal.
 */
using System.Collections.Generic;

namespace DraroVio.Relatorio.GridViewFilters
{
    public class GridViewFilterEscolherItemEquals : EqualityComparer<GridViewFilterEscolherItem>
    {
        public override bool Equals(GridViewFilterEscolherItem b1, GridViewFilterEscolherItem b2)
        {
            if (b1 == null && b2 == null)
                return true;
            else if (b1 == null || b2 == null)
                return false;
            else
                return b1.Rotulo == b2.Rotulo && b1.Valor == b2.Valor;

        }

        public override int GetHashCode(GridViewFilterEscolherItem bx)
        {
            // Joining both fields gives equal strings for any items that Equals calls equal, so
            // their hash codes agree.
            string s = bx.Rotulo + "|" + bx.Valor;
            return s.GetHashCode();
        }
    }
}

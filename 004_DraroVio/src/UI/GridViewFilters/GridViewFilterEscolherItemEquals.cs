/*
 * Matches filter choice items by Rotulo and Valor together, with two nulls equal and one null
 * unequal.
 */
using System.Collections.Generic;

namespace DraroVio.UI.GridViewFilters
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
                return (b1.Rotulo == b2.Rotulo && b1.Valor == b2.Valor);
        }

        public override int GetHashCode(GridViewFilterEscolherItem bx)
        {
            // Equal items build the same Rotulo|Valor string, so they hash alike.
            var cal = (bx.Rotulo + "|" + bx.Valor).GetHashCode();

            return cal;
        }
    }
}

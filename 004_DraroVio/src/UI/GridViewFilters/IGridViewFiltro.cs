/*
 * Filter on a GridPage: it holds a field, a label and values, and it can apply or clear itself.
 */
using XF.Material.Forms.UI;

namespace DraroVio.UI.GridViewFilters
{
    public interface IGridViewFiltro
    {
        GridPage PaginaGrid { get; set; }

        string Campo { get; set; }

        string Rotulo { get; set; }
        object[] Valores { get; }

        void AplicarFiltro();
        void LimparFiltro();
    }
}

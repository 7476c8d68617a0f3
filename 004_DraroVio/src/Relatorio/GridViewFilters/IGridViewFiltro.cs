/*
 * Filter on a report grid: it is bound to a RelatorioGrid, a field and a label, and it applies or
 * clears itself.
 */
namespace DraroVio.Relatorio.GridViewFilters
{
    public interface IGridViewFiltro
    {
        RelatorioGrid PaginaGrid { get; set; }

        string Campo { get; set; }

        string Rotulo { get; set; }
        object[] Valores { get; }

        void AplicarFiltro();
        void LimparFiltro();
    }
}

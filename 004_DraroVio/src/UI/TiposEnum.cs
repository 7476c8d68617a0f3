namespace DraroVio.UI
{
    /// <summary>
    /// Layout used by a grid page to display each row.
    /// </summary>
    public enum GridPageModoExibicao
    {
        ColunaSimples,
        ColunaFoto,
        ColunaLadoALado
    }

    /// <summary>
    /// Sort direction of a grid column; INH is listed separately from ASC and DESC.
    /// </summary>
    public enum GridPageOrdemTipo
    {
        INH,
        ASC,
        DESC,
    }
}

namespace DraroVio.UI
{
    /// <summary>
    /// Layout used by a grid page to display each row.
    /// </summary>
    public enum GridPageModoExibicao
    {
        ColunaSimples,
        ColunaFoto,
        ColunaLadoALado,
        // Other names the callers use for the three above.
        Grid = ColunaSimples,
        Galeria = ColunaFoto,
        CardFlow = ColunaLadoALado
    }

    /// <summary>
    /// Sort direction of a grid column; INH is listed separately from ASC and DESC.
    /// </summary>
    public enum GridPageOrdemTipo
    {
        INH,
        ASC,
        DESC,
        // Other names the callers use for "no order".
        Nenhum = INH, SEM = INH
    }

    /// <summary>
    /// Action ids of the permission table that a grid checks.
    /// </summary>
    public enum NivelAcesso
    {
        Acessar = 1,
        Visualizar = 2,
        Inserir = 3,
        Alterar = 4,
        Excluir = 5
    }
}

namespace DraroVio.UI.Form
{
    /// <summary>
    /// Whether a form creates a new record or edits an existing one.
    /// </summary>
    public enum FormOperacao
    {
        Novo,
        Editar,
        // Other names the callers use for the same two operations.
        Inserir = Novo, INSERIR = Novo, Incluir = Novo, Insert = Novo, New = Novo,
        Alterar = Editar, ALTERAR = Editar, Alterando = Editar, AlterarRegistro = Editar, Edicao = Editar,
        Edit = Editar, Modificar = Editar, Update = Editar

    }
}

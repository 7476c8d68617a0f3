namespace DraroVio.UI.Form
{
    /// <summary>
    /// Whether a form creates a new record or edits an existing one.
    /// </summary>
    public enum FormOperacao
    {
        Novo,
        Editar

    }
}

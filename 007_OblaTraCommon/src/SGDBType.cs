namespace OblaTra.Common
{
    /// <summary>
    /// Database engines handled by the synchronisation.
    /// </summary>
    public enum SGDBType
    {
        PostgreSQL,
        SQLite
    }
}

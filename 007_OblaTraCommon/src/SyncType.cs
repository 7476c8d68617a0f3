namespace OblaTra.Common
{
    /// <summary>
    /// Full replaces everything; Incremental sends only the changes.
    /// </summary>
    public enum SyncType
    {
        Full,
        Incremental
    }
}

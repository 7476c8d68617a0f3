namespace DraroVio.UI
{
    /// <summary>
    /// Controls whether sync runs on its own, and whether that sync is mandatory.
    /// </summary>
    public enum AutoSyncMode
    {
        Disabled,
        AutoSync,
        AutoSyncMandatory,

    }
}

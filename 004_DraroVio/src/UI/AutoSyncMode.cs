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
        // Other names the callers use: off, or a sync when the form saves (and opens).
        Desativado = Disabled, None = Disabled,
        Incremental = AutoSync, OnSaveAndOnOpen = AutoSync, PULLANDPUSH = AutoSync,

    }
}

namespace IxlaVo.Classes
{
    /// <summary>
    /// The blob storage account of the "arquivo" container (a setting; the literal is the default).
    /// </summary>
    public static class StorageConfig
    {
        public static string ConnectionString { get; set; } = "DefaultEndpointsProtocol=https;AccountName=<STORAGE_ACCOUNT_NAME>;AccountKey=<STORAGE_ACCOUNT_KEY>";
    }
}

/*
 * Holds one pending image download: source URL, cache file name and full target path.
 */
namespace OblaTra.Client.Mobile
{
    public class ImageToDownload
    {
        public string FileName { get; set; }
        public string Path { get; set; }
        public string Url { get; set; }
    }
}

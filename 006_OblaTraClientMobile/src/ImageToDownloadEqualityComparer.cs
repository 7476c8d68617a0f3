/*
 * Treats two pending downloads as equal when their cache file names match. This is used to
 * deduplicate the download queue.
 */
using System.Collections.Generic;

namespace OblaTra.Client.Mobile
{
    public class ImageToDownloadEqualityComparer : IEqualityComparer<ImageToDownload>
    {
        public bool Equals(ImageToDownload x, ImageToDownload y)
        {
            return x.FileName == y.FileName;
        }

        public int GetHashCode(ImageToDownload obj)
        {
            // Within one cache folder, equal file names give equal paths, so items that are equal
            // also hash alike.
            return obj.Path.GetHashCode();
        }
    }
}

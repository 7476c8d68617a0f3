/*
 * Holds one archive entry's content and target path between reading it and writing it.
 */
using OblaTra.Common;

namespace OblaTra.Common
{
    public class DecompressedLZ4File
    {
        public byte[] Bytes { get; set; }

        public string filePath { get; set; }
    }
}

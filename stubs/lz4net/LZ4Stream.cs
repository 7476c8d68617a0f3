// Stand-in for lz4net's LZ4Stream (the package is not served): the members OblaTra.Common.LZ4Fast
// calls, handing the work on to K4os.Compression.LZ4.Streams' frame format.
using System;
using System.IO;
using K4os.Compression.LZ4;
using K4os.Compression.LZ4.Streams;

namespace LZ4
{
    public enum LZ4StreamMode { Compress, Decompress }

    [Flags]
    public enum LZ4StreamFlags { None = 0 }

    public class LZ4Stream : Stream
    {
        private readonly Stream inner;
        private readonly LZ4StreamMode mode;

        public LZ4Stream(Stream innerStream, LZ4StreamMode compressionMode, LZ4StreamFlags compressionFlags = LZ4StreamFlags.None, int blockSize = 1024 * 1024)
        {
            mode = compressionMode;
            // This stub uses the standard LZ4 frame format, which lz4net's own LZ4Stream does not
            // write, so data written by one cannot be read by the other. The compression flags are
            // ignored.
            inner = compressionMode == LZ4StreamMode.Compress
                ? Encode(innerStream, blockSize)
                : K4os.Compression.LZ4.Streams.LZ4Stream.Decode(innerStream, 0, false);
        }

        private static Stream Encode(Stream target, int blockSize)
        {
            var settings = new LZ4EncoderSettings { BlockSize = blockSize, CompressionLevel = LZ4Level.L00_FAST };
            return K4os.Compression.LZ4.Streams.LZ4Stream.Encode(target, settings, false);
        }

        public override bool CanRead => mode == LZ4StreamMode.Decompress;
        public override bool CanSeek => false;
        public override bool CanWrite => mode == LZ4StreamMode.Compress;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        /// <summary>Fills the count asked for while data remains, as lz4net's stream does.</summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int n = inner.Read(buffer, offset + total, count - total);
                if (n <= 0)
                    break;
                total += n;
            }
            return total;
        }

        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        public override void Flush() => inner.Flush();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

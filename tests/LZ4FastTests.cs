/*
 * Round-trips a folder tree through LZ4Fast's CompressDirectory and DecompressToDirectory, then
 * checks that an archive entry whose name climbs out of the target folder is refused. The second
 * test builds its archive by hand through LZ4Stream, writing one entry as a 4-byte name length,
 * the name as 2-byte chars, a 4-byte data length and the data.
 */
using System;
using System.IO;
using System.Text;
using LZ4;
using OblaTra.Common;
using Xunit;

namespace IxlaVo.Tests
{
    public class LZ4FastTests
    {
        [Fact]
        public void CompressDirectory_then_DecompressToDirectory_gives_back_files_and_folders()
        {
            var src = TestHost.TempFolder();
            var dst = TestHost.TempFolder();
            // The extra 123 bytes make the last block a partial one, so the tail after the full
            // blocks is checked too.
            var big = new byte[3 * 1024 * 1024 + 123];   // larger than one 1 MB block
            // Seed 7 gives the same bytes on every run.
            new Random(7).NextBytes(big);
            File.WriteAllBytes(Path.Combine(src, "db.db3"), big);
            Directory.CreateDirectory(Path.Combine(src, "sub", "deeper"));
            File.WriteAllText(Path.Combine(src, "sub", "deeper", "schema.xsd"), "<xs:schema/>");
            Directory.CreateDirectory(Path.Combine(src, "empty"));
            // The archive sits in its own temp folder so it is not inside src while src is being
            // compressed.
            var archive = Path.Combine(TestHost.TempFolder(), "full.lz4");

            var lz4 = new LZ4Fast();
            lz4.CompressDirectory(src, archive);
            lz4.DecompressToDirectory(archive, dst);

            Assert.Equal(big, File.ReadAllBytes(Path.Combine(dst, "db.db3")));
            Assert.Equal("<xs:schema/>", File.ReadAllText(Path.Combine(dst, "sub", "deeper", "schema.xsd")));
            Assert.True(Directory.Exists(Path.Combine(dst, "empty")));
            // No file with the .xyztemp extension may be left anywhere under dst once extraction
            // ends.
            Assert.Empty(Directory.GetFiles(dst, "*.xyztemp", SearchOption.AllDirectories));
        }

        [Fact]
        public void An_entry_whose_name_leaves_the_target_folder_is_refused()
        {
            var archive = Path.Combine(TestHost.TempFolder(), "evil.lz4");
            using (var file = File.Create(archive))
            using (var lz = new LZ4Stream(file, LZ4StreamMode.Compress, LZ4StreamFlags.None, 1024 * 1024))
            {
                // On Windows this gives "..\escaped.txt", elsewhere "../escaped.txt"; either way
                // it points at dst's parent.
                var name = Path.Combine("..", "escaped.txt");
                // name.Length counts chars, not bytes, so "../escaped.txt" writes 14 here and then
                // 28 bytes of chars.
                lz.Write(BitConverter.GetBytes(name.Length), 0, 4);
                foreach (var ch in name)
                    lz.Write(BitConverter.GetBytes(ch), 0, 2);
                var data = Encoding.UTF8.GetBytes("x");
                lz.Write(BitConverter.GetBytes(data.Length), 0, 4);
                lz.Write(data, 0, data.Length);
            }
            var dst = TestHost.TempFolder();

            Assert.Throws<InvalidDataException>(() => new LZ4Fast().DecompressToDirectory(archive, dst));
            // The escaped file would have landed beside dst, so its absence shows nothing was
            // written before the refusal.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(dst), "escaped.txt")));
        }
    }
}

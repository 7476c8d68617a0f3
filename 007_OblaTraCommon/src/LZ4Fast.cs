/*
 * Packs files into one LZ4-compressed stream and unpacks them again. Each entry is a 4-byte name
 * length in characters, the name as 2-byte characters, a 4-byte data length and the raw bytes,
 * with no header or index. Directory packing adds placeholder files so empty folders survive, and
 * unpacking reads every entry into the shared files list before writing any of them.
 */
using LZ4;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OblaTra.Common
{
    public class LZ4Fast {

        /// <summary>
        /// Set only while DecompressToDirectory runs; DecompressFile adds to it, so it must not be
        /// null when that method is called.
        /// </summary>
        private List<DecompressedLZ4File> files;

		public void CompressFile(string fileIn, string fileOut)
		{
			// Only the file name is stored, so this entry unpacks directly into the target
			// directory.
			var sDir = Path.GetDirectoryName(fileIn);
			var sRelativePath = Path.GetFileName(fileIn);
			using (FileStream fileStreamOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write, FileShare.None))
			using (var zipStream = new LZ4Stream(fileStreamOut, LZ4StreamMode.Compress, LZ4StreamFlags.None, 1024 * 1024))
				CompressFile(sDir, sRelativePath, zipStream);
		}

		private void CompressFile(string sDir, string sRelativePath, LZ4Stream zipStream)
		{
			// Example: "a.txt" with 3 bytes of data writes 4 + 5×2 + 4 + 3 = 21 bytes before
			// compression.
			char[] charArray = sRelativePath.ToCharArray();
			zipStream.Write(BitConverter.GetBytes(charArray.Length), 0, 4);
			foreach (char ch in charArray)
				zipStream.Write(BitConverter.GetBytes(ch), 0, 2);

			string str = Path.Combine(sDir, sRelativePath);
			byte[] buffer = File.ReadAllBytes(str);
			zipStream.Write(BitConverter.GetBytes(buffer.Length), 0, 4);
			zipStream.Write(buffer, 0, buffer.Length);
		}

		private bool DecompressFile(
		  string sDir,
		  LZ4Stream zipStream)
		{
			var input = new byte[4];
			// Fewer than four bytes here marks the end of the stream and stops the loop in
			// DecompressToDirectory.
			if (zipStream.Read(input, 0, 4) < 4)
				return false;
			int nameLength = BitConverter.ToInt32(input, 0);
			input = new byte[2];
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			for (int index = 0; index < nameLength; ++index)
			{
				zipStream.Read(input, 0, 2);
				char ch = BitConverter.ToChar(input, 0);
				builder.Append(ch);
			}
			string str1 = builder.ToString();
			input = new byte[4];
			zipStream.Read(input, 0, 4);
			int dataLength = BitConverter.ToInt32(input, 0);
			input = new byte[dataLength];
			zipStream.Read(input, 0, input.Length);
			string fileName = Path.Combine(sDir, str1);
			// Rejects names such as "..\x" or rooted paths; because file contents are written only
			// after every entry is read, a rejected archive writes no files.
			if (!IsInsideDirectory(sDir, fileName))
				throw new InvalidDataException("Archive entry path points outside the target directory: " + str1);
			string directoryName = Path.GetDirectoryName(fileName);
			if (!Directory.Exists(directoryName))
				Directory.CreateDirectory(directoryName);

			DecompressedLZ4File file = new DecompressedLZ4File();
			file.Bytes = input;
			file.filePath = fileName;
			files.Add(file);
			return true;
		}

		private static bool IsInsideDirectory(string sDir, string fileName)
		{
			string baseDir = Path.GetFullPath(string.IsNullOrEmpty(sDir) ? "." : sDir);
			// The trailing separator keeps "C:\data2\x" from passing as inside "C:\data".
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(fileName);
			return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

		public void CompressDirectory(string sInDir, string sOutFile)
		{
			IEnumerable<string> directories = Directory.EnumerateDirectories(sInDir, "*", SearchOption.AllDirectories);
			foreach (string path in directories)
			{
				// A folder with no files directly in it gets a one-character placeholder so its
				// path appears in the archive.
				if (Directory.EnumerateFiles(path, "*.*").Count() == 0)
					File.WriteAllText(Path.Combine(path, "empty.xyztemp"), "1");
			}
			string[] files1 = Directory.GetFiles(sInDir, "*.*", SearchOption.AllDirectories);
			// Example: "C:\data" has length 7, so 8 characters are cut and "C:\data\x\y.bin"
			// becomes "x\y.bin".
			int num = sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar ? sInDir.Length : sInDir.Length + 1;
			using (FileStream fileStreamOut = new FileStream(sOutFile, FileMode.Create, FileAccess.Write, FileShare.None))
			using (var zipStream = new LZ4Stream(fileStreamOut, LZ4StreamMode.Compress, LZ4StreamFlags.None, 1024 * 1024))
			{
				for (int index = 0; index < files1.Length; index++)
				{
					string sRelativePath = files1[index].Substring(num);
					CompressFile(sInDir, sRelativePath, zipStream);
				}
			}
			// Deletes every .xyztemp file under the input folder once the archive is closed,
			// placeholders included.
			IEnumerable<string> files2 = Directory.EnumerateFiles(sInDir, "*.xyztemp", SearchOption.AllDirectories);
			foreach (string path in files2)
				File.Delete(path);
		}

		public void DecompressToDirectory(string sCompressedFile, string sDir)
		{
			files = new List<DecompressedLZ4File>();
			using (FileStream fileStreamIn = new FileStream(sCompressedFile, FileMode.Open, FileAccess.Read, FileShare.None))
			using (var zipStream = new LZ4Stream(fileStreamIn, LZ4StreamMode.Decompress, LZ4StreamFlags.None, 1024 * 1024))
				while (DecompressFile(sDir, zipStream))
				{
				}

			// Every entry's bytes are already in memory, so the files can be written in parallel.
			Parallel.ForEach(files, currFile =>
			{
				using (FileStream fileStreamOut = new FileStream(currFile.filePath, FileMode.Create, FileAccess.Write, FileShare.None))
					fileStreamOut.Write(currFile.Bytes, 0, currFile.Bytes.Length);
			});

			files.Clear();
			files = null;

			// Deleting the placeholders leaves their folders in place but empty.
			IEnumerable<string> tempFiles = Directory.EnumerateFiles(sDir, "*.xyztemp", SearchOption.AllDirectories);
			foreach (string path in tempFiles)
				File.Delete(path);
		}
	}
}

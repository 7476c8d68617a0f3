using System;
using System.Text;
using System.Security.Cryptography;

namespace OblaTra.Common
{
    public static class Util
    {
        private static string ToSHA512Hash(this string input)
		{
			using (SHA512 shaM = new SHA512Managed())
			{
				byte[] hash = shaM.ComputeHash(Encoding.UTF8.GetBytes(input));
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < hash.Length; i++)
				{
					// Lower-case hex, two characters per byte: 64 hash bytes give a 128-character
					// string.
					sb.Append(hash[i].ToString("x2"));
				}
				input = sb.ToString();
				return input;
			}
		}

		/// <summary>
		/// Same token within the same second gives the same ID; the timestamp uses local time to
		/// one-second precision.
		/// </summary>
		public static string GenerateUniqueId(string token)
		{
			return ToSHA512Hash(token + "_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
		}
    }
}

using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace OblaTra.Client.Mobile
{
	public static class Utilities
	{
		public static string ToSHA512Hash(this string input)
		{
			using (var hash = new SHA512Managed())
			{
				var hashedInputBytes = hash.ComputeHash(Encoding.UTF8.GetBytes(input));

				// Convert to text
				// StringBuilder Capacity is 128, because 512 bits / 8 bits in byte * 2 symbols for byte 
				var hashedInputStringBuilder = new System.Text.StringBuilder(128);
				foreach (var b in hashedInputBytes)
					hashedInputStringBuilder.Append(b.ToString("x2"));

				input = hashedInputStringBuilder.ToString();
				return input;
			}
		}
	}
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace VALNOTRA.Security
{
    /// <summary>
    /// Encrypts text with AES (CBC, PKCS7) for the web portal's links, giving base64. Key and IV are
    /// settings.
    /// </summary>
    public static class RijndaelSimple
    {
        /// <summary>AES key (16, 24 or 32 bytes, as UTF-8 text); a setting.</summary>
        public static string Chave { get; set; } = "0123456789abcdef0123456789abcdef";
        /// <summary>AES initialisation vector (16 bytes, as UTF-8 text); a setting.</summary>
        public static string VetorInicial { get; set; } = "abcdef0123456789";

        public static string EncryptString(string texto)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(Chave);
                aes.IV = Encoding.UTF8.GetBytes(VetorInicial);
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var enc = aes.CreateEncryptor())
                {
                    var bytes = Encoding.UTF8.GetBytes(texto ?? "");
                    return Convert.ToBase64String(enc.TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
        }
    }

    /// <summary>MD5 of text as lower-case hex.</summary>
    public static class MD5
    {
        public static string CalculateMD5Hash(string texto)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(texto ?? ""));
                var sb = new StringBuilder();
                foreach (var b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}

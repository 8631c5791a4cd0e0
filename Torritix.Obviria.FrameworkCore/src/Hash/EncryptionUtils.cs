using System.Security.Cryptography;
using System.Text;

namespace Torritix.Obviria.Hash
{
    public static class EncryptionUtils
    {
        /// <summary>
        /// The SHA-256 of the text's UTF-8 bytes, in lowercase hex: the same text always gives the
        /// same value.
        /// </summary>
        public static string Hash(string text)
        {
            using (var sha256 = SHA256.Create())
            {
                var builder = new StringBuilder();
                foreach (byte value in sha256.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    builder.Append(value.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}

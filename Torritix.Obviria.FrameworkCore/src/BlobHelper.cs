using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

[assembly: InternalsVisibleTo("Torritix.Obviria.FrameworkCore.Tests")]

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Encrypts a secret (the BIOS password) with a user's key into a text blob that is valid for
    /// a limited time. The blob holds a salt, an IV, the AES-encrypted expiry and secret, and an
    /// HMAC that tells a wrong key from a damaged blob.
    /// </summary>
    public static class BlobHelper
    {
        private static readonly TimeSpan VALIDITY = TimeSpan.FromDays(30);
        private const int SALT_SIZE = 16;
        private const int MAC_SIZE = 32;
        private const int ITERATIONS = 10000;

        /// <summary>
        /// A key has at least six non-whitespace characters with an upper-case letter, a
        /// lower-case letter and a digit.
        /// </summary>
        public static bool ValidateKey(string key, out string message)
        {
            bool valid = key != null && key.Length >= 6 && !key.Any(char.IsWhiteSpace)
                         && key.Any(char.IsUpper) && key.Any(char.IsLower) && key.Any(char.IsDigit);
            message = valid ? null : "The encryption key must be at least six nonwhitespace characters and include an uppercase letter, a lowercase letter, and a digit.";
            return valid;
        }

        public static string CreateBlob(string plainText, string key)
        {
            return CreateBlob(plainText, key, DateTime.UtcNow);
        }

        internal static string CreateBlob(string plainText, string key, DateTime createdUtc)
        {
            byte[] salt = new byte[SALT_SIZE];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            byte[] payload = BitConverter.GetBytes((createdUtc + VALIDITY).Ticks).Concat(Encoding.UTF8.GetBytes(plainText)).ToArray();
            using (var keys = new Rfc2898DeriveBytes(key, salt, ITERATIONS))
            using (var aes = Aes.Create())
            {
                aes.Key = keys.GetBytes(32);
                byte[] macKey = keys.GetBytes(32);
                aes.GenerateIV();
                byte[] body;
                using (var encryptor = aes.CreateEncryptor())
                {
                    body = salt.Concat(aes.IV).Concat(encryptor.TransformFinalBlock(payload, 0, payload.Length)).ToArray();
                }
                using (var hmac = new HMACSHA256(macKey))
                {
                    return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
                }
            }
        }

        /// <summary>
        /// Returns the secret; throws DataMisMatchException for another key, DataExpiredException
        /// once the blob has expired and CryptographicException for a blob that is not one.
        /// </summary>
        public static string ConvertBlob(string blob, string key)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(blob ?? string.Empty);
            }
            catch (FormatException)
            {
                throw new CryptographicException("The encrypted password is not valid.");
            }
            if (data.Length < SALT_SIZE + 16 + 16 + MAC_SIZE)
            {
                throw new CryptographicException("The encrypted password is not valid.");
            }

            byte[] body = data.Take(data.Length - MAC_SIZE).ToArray();
            using (var keys = new Rfc2898DeriveBytes(key, body.Take(SALT_SIZE).ToArray(), ITERATIONS))
            using (var aes = Aes.Create())
            {
                aes.Key = keys.GetBytes(32);
                using (var hmac = new HMACSHA256(keys.GetBytes(32)))
                {
                    if (!hmac.ComputeHash(body).SequenceEqual(data.Skip(body.Length)))
                    {
                        throw new DataMisMatchException("The encryption key does not match the encrypted password.");
                    }
                }
                aes.IV = body.Skip(SALT_SIZE).Take(16).ToArray();
                byte[] payload;
                using (var decryptor = aes.CreateDecryptor())
                {
                    payload = decryptor.TransformFinalBlock(body, SALT_SIZE + 16, body.Length - SALT_SIZE - 16);
                }
                if (new DateTime(BitConverter.ToInt64(payload, 0), DateTimeKind.Utc) < DateTime.UtcNow)
                {
                    throw new DataExpiredException("The encrypted password has expired.");
                }
                return Encoding.UTF8.GetString(payload, 8, payload.Length - 8);
            }
        }
    }

    [Serializable]
    public class DataMisMatchException : Exception
    {
        public DataMisMatchException(string message) : base(message) { }
    }

    [Serializable]
    public class DataExpiredException : Exception
    {
        public DataExpiredException(string message) : base(message) { }
    }
}

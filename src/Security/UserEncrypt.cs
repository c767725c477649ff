using System;
using System.Security.Cryptography;
using System.Text;

namespace CQDelivery.Security
{
    /// <summary>
    /// Encrypts the credentials sent to the web API: AES with a key derived from the key text,
    /// the random IV before the cipher text, all written as hex so it fits in a query string.
    /// </summary>
    public static class UserEncrypt
    {
        public static string Encrypt(string text, string key)
        {
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return BitConverter.ToString(result).Replace("-", "");
            }
        }
    }
}

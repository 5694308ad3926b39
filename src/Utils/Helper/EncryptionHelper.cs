using System.Security.Cryptography;
using System.Text;

namespace syreren.Utils.Helper
{
    /// <summary>
    /// Encrypts values stored in encrypted custom fields: AES-256 with a random IV, returned as
    /// Base64 of IV + cipher text. The key is the SHA-256 of the ENCRYPTION_KEY environment variable.
    /// </summary>
    public static class EncryptionHelper
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.GetEnvironmentVariable("ENCRYPTION_KEY") ?? "syreren"));

        public static string Encrypt(string plainText)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }
    }
}

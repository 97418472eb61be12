// Stand-in for CylaLia's CryptorEngine: AES encryption with the framework's own cryptography, Base64 out.
// With useHashing the key is the SHA-256 hash of the given key, else the key's UTF-8 bytes. It checks no licence.
using System;
using System.Security.Cryptography;
using System.Text;

namespace CylaLia.License.Data.Tools
{
    public static class CryptorEngine
    {
        public static string Encrypt(string text, string key, bool useHashing)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = useHashing ? sha.ComputeHash(keyBytes) : keyBytes;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }
    }
}

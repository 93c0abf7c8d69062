using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace inPoint.Web.Secure
{
    /// <summary>
    /// Encrypts and decrypts texts and URL parameters with the secret given to the last constructed
    /// instance (the callers create one with their secret, then call the static methods). Texts are
    /// AES-encrypted with a key derived from the secret and a random IV, and written URL-safe Base64;
    /// without a secret they are only encoded.
    /// </summary>
    public class Crypto
    {
        public const string SecureParamsName = "sp";
        public const string ItemUriName = "du";

        private static byte[] key;

        public Crypto(string secret)
        {
            key = string.IsNullOrEmpty(secret) ? null : new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(secret));
        }

        public static string Encrypt(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            if (key == null)
                return ToUrlBase64(data);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        cs.Write(data, 0, data.Length);
                    return ToUrlBase64(output.ToArray());
                }
            }
        }

        public static string Decrypt(string text)
        {
            byte[] data = FromUrlBase64(text);
            if (key == null)
                return Encoding.UTF8.GetString(data);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>The query parameter "sp=…" that carries the secure parameters.</summary>
        public static string EncryptQuerySecureParams(SecureParams secureParams)
        {
            return SecureParamsName + "=" + Encrypt(JsonConvert.SerializeObject(secureParams));
        }

        /// <summary>The query parameter "du=…" that carries an item URI.</summary>
        public static string EncryptQueryItemUri(string itemUri)
        {
            return ItemUriName + "=" + Encrypt(itemUri);
        }

        private static string ToUrlBase64(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromUrlBase64(string text)
        {
            string s = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }
    }
}

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Cryptography
{
    /// <summary>
    /// Shared AES (Rijndael with a 128 bit block) text encryption for <see cref="Crypter"/> and
    /// <see cref="RijndaelSimple"/>: UTF-8 text, key and IV derived from a pass phrase and a salt
    /// (PBKDF2, 1000 rounds), result as Base64. The product's own key material is not known here, so
    /// values encrypted by an original installation cannot be read; values written by this build's
    /// encrypt methods round-trip.
    /// </summary>
    internal static class SymmetricText
    {
        internal static string Encrypt(string plainText, string passPhrase, string salt)
        {
            if (plainText == null)
                throw new ArgumentNullException(nameof(plainText));

            using (Rijndael algorithm = CreateAlgorithm(passPhrase, salt))
            using (ICryptoTransform encryptor = algorithm.CreateEncryptor())
            using (MemoryStream output = new MemoryStream())
            {
                using (CryptoStream crypto = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Throws FormatException for text that is not Base64 and CryptographicException for text
        /// that was not encrypted with the same pass phrase and salt.
        /// </summary>
        internal static string Decrypt(string cipherText, string passPhrase, string salt)
        {
            if (cipherText == null)
                throw new ArgumentNullException(nameof(cipherText));

            byte[] cipher = Convert.FromBase64String(cipherText.Trim());
            using (Rijndael algorithm = CreateAlgorithm(passPhrase, salt))
            using (ICryptoTransform decryptor = algorithm.CreateDecryptor())
            using (MemoryStream input = new MemoryStream(cipher))
            using (CryptoStream crypto = new CryptoStream(input, decryptor, CryptoStreamMode.Read))
            using (StreamReader reader = new StreamReader(crypto, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static Rijndael CreateAlgorithm(string passPhrase, string salt)
        {
            Rijndael algorithm = Rijndael.Create();
            algorithm.BlockSize = 128;
            algorithm.Mode = CipherMode.CBC;
            algorithm.Padding = PaddingMode.PKCS7;
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(passPhrase, Encoding.UTF8.GetBytes(salt), 1000))
            {
                algorithm.Key = derive.GetBytes(32);
                algorithm.IV = derive.GetBytes(16);
            }
            return algorithm;
        }
    }
}

namespace Cryptography
{
    /// <summary>
    /// Encrypts and decrypts configuration secrets (LDAP, report server and index passwords).
    /// Lower-case method names as the callers use them.
    /// </summary>
    public static partial class Crypter
    {
        private const string PassPhrase = "Cryptography.Crypter";
        private const string Salt = "Nornenia.Crypter.Salt";

        public static string encrypt(string plainText)
        {
            return SymmetricText.Encrypt(plainText, PassPhrase, Salt);
        }

        /// <summary>
        /// Throws for text that is not a value written by <see cref="encrypt"/>; callers let that
        /// reach the reader of the setting.
        /// </summary>
        public static string decrypt(string cipherText)
        {
            return SymmetricText.Decrypt(cipherText, PassPhrase, Salt);
        }
    }
}

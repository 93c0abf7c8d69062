namespace inPoint.Fulltext
{
    /// <summary>
    /// Decrypts the stored fulltext credentials (FullTextPassword, FullTextIndexSendCredsAs) before a Searcher is
    /// built (UnifyWcf, VersionCleanUpJob). The secrets are written by
    /// Cryptography.Crypter.encrypt.
    /// </summary>
    public class iPCrypter
    {
        /// <summary>The plain text of an encrypted setting; null or empty stays as it is.</summary>
        public string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }
            return Cryptography.Crypter.decrypt(cipherText);
        }

        /// <summary>The encrypted form of a setting, as Decrypt reads it back.</summary>
        public string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }
            return Cryptography.Crypter.encrypt(plainText);
        }
    }
}

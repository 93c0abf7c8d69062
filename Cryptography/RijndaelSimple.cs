namespace Cryptography
{
    /// <summary>
    /// Rijndael encryption with its own key, separate from <see cref="Crypter"/>; used for the
    /// root password and the archive database password of the loader.
    /// </summary>
    public static partial class RijndaelSimple
    {
        private const string PassPhrase = "Cryptography.RijndaelSimple";
        private const string Salt = "Nornenia.Rijndael.Salt";

        public static string Decrypt(string cipherText)
        {
            return SymmetricText.Decrypt(cipherText, PassPhrase, Salt);
        }
    }
}

using System.Data;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace wpcommon
{
    public partial class ConfigurationFileManager
    {
        /// <summary>
        /// Language that texts fall back to when none exists in the requested language: the
        /// language code of the default culture (<see cref="CultureDefaultLanguageCode"/>), e.g. "de"
        /// for "de-AT".
        /// </summary>
        public static string SystemLanguage
        {
            get { return CultureDefaultLanguageCode; }
        }

        /// <summary>
        /// Shares the caller's connection and transaction, or opens a new system archive connection
        /// without a transaction when <paramref name="externalConnection"/> is null.
        /// </summary>
        public static DBContext CreateOrShareConnection(NorneniaDBConnection externalConnection, IDbTransaction externalTransaction)
        {
            return CreateOrShareConnection(externalConnection, externalTransaction, false);
        }

        /// <summary>
        /// Logging variant of <see cref="CreateOrShareConnection(NorneniaDBConnection, IDbTransaction)"/>.
        /// </summary>
        public static DBContextLogger CreateOrShareConnectionLogger(DBConnectionLogger externalConnection, IDbTransaction externalTransaction)
        {
            return CreateOrShareConnectionLogger(externalConnection, externalTransaction, false);
        }
    }
}

using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace wpcommon
{
    // The one-argument overload that the user module's DataAccess.LoadUserTabInfos calls.
    public partial class ConfigurationFileManager
    {
        /// <summary>
        /// Shares the caller's connection (without a transaction), or opens a new system database
        /// connection when <paramref name="externalConnection"/> is null.
        /// </summary>
        public static DBContext CreateOrShareConnection(NorneniaDBConnection externalConnection)
        {
            return CreateOrShareConnection(externalConnection, null, false);
        }
    }
}

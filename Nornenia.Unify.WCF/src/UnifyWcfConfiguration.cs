using NorneniaConfig = wpcommon.ConfigurationFileManager;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// For now we are using the common configuration source for unify
    /// </summary>
    public partial class UnifyWcfConfiguration
    {
        public UnifyWcfConfiguration()
        {

        }

        #region ConfigurationSource

        /// <summary>
        /// Both settings are read from the shared configuration manager on each access, so this
        /// class holds no copy of its own.
        /// </summary>
        public Nornenia.DB.DBAccess.NorneniaDBConnection DbConnection => NorneniaConfig.NorneniaDbConnection;

        public string DbScheme => NorneniaConfig.NorneniaDbSchema;

        #endregion
    }
}

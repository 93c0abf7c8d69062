using System.Data;
using Nornenia.Unify.Common;
using static Nornenia.DB.DBAccess;

namespace HierarchyModule.Settings
{
    // Called by UnifyWcf.Setting_Get.
    public partial class SettingsDataAccess
    {
        /// <summary>
        /// The best matching row as <see cref="GetSetting(string,int,int,int,int,int,string,bool,NorneniaDBConnection,IDbTransaction)"/>;
        /// the user's own rows (user level) count only when <paramref name="userIsInTenant"/> (the user belongs to the tenant).
        /// </summary>
        public Setting GetSetting(string name, int tenantid, int hierarchyId, int siteid, int formatid, int userid, string itemUri, bool userIsInTenant,
            bool onlyEnabled = true, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            return GetSetting(name, tenantid, hierarchyId, siteid, formatid, userIsInTenant ? userid : 0, itemUri, onlyEnabled, dbConn, dbTran);
        }
    }
}

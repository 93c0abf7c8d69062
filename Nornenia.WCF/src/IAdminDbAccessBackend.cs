using System.Collections.Generic;
using Nornenia.Common.Admin;
using Nornenia.DB;

namespace Nornenia.WCF
{
    /// <summary>
    /// The database-specific half of <see cref="AdminDbAccess"/>: one implementation per database
    /// type (DTO.Admin.AdminDbAccessSqlServer, DTO.Admin.AdminDbAccessOracle).
    /// </summary>
    public partial interface IAdminDbAccessBackend
    {
        List<TableDetails> GetLookupCandidates();

        List<ColumnInfo> ListValidColumnTypes();

        List<Nornenia.API.UserGroupRef> GetUserGroupRef(int tenantId, int[] ids, bool onlyPublicGroups);

        List<Nornenia.API.GroupGroupRef> GetGroupGroupRef(int tenantId, int[] ids, bool onlyPublicGroups);
    }
}

using System.Collections.Generic;
using Nornenia.Common.Admin;
using Nornenia.DB;

namespace Nornenia.WCF
{
    /// <summary>
    /// Admin database access of the WCF service (lookup candidates, table columns, group
    /// references), implemented by <see cref="AdminDbAccess"/>.
    /// </summary>
    public partial interface IAdminDbAccess
    {
        List<TableDetails> GetLookupCandidates();

        List<ColumnInfo> GetTableColumns(string tableOwner, string tableName);

        void AddTableColumns(string tableOwner, string tableName, ColumnInfo[] columnsToAdd);

        void DropTableColumns(string tableOwner, string tableName, string[] columnsToDrop);

        List<ColumnInfo> ListValidColumnTypes();

        List<int> GetRepositoriesForTable(string owner, string tableName);

        List<Nornenia.API.UserGroupRef> GetUserGroupRef(int tenantId, int[] ids, bool onlyPublicGroups);

        List<Nornenia.API.GroupGroupRef> GetGroupGroupRef(int tenantId, int[] ids, bool onlyPublicGroups);
    }
}

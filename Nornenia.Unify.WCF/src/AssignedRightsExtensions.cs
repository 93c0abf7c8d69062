using Nornenia.Security;

namespace Nornenia.Unify.WCF
{
    /// <summary>Membership test of a group entry of an ACL (UnifyWcf.EnumerateAssignedRights).</summary>
    internal static class AssignedRightsExtensions
    {
        /// <summary>True when the user belongs to the group of this entry (IP_GROUPUSER; everybody is in the world group).</summary>
        internal static bool IsGroupMember(this AssignedRights rights, int userId)
        {
            if (rights == null || rights.GroupId <= 0)
            {
                return false;
            }
            using (var db = global::wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                return DataAccess.IsUserInGroup(db, null, userId, rights.GroupId);
            }
        }
    }
}

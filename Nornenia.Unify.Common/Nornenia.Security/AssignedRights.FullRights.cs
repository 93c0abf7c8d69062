using System.Collections.Generic;

namespace Nornenia.Security
{
    public partial class AssignedRights
    {
        /// <summary>
        /// One entry with full control on folders and documents for each of the given users and groups
        /// (either list may be null). Used to build the ACL of a new security rule that only the
        /// administrators may change (RepositoryDefineSecurityRuleParameters of the access control module).
        /// </summary>
        public static List<AssignedRights> GetPrincipalFullRightList(List<int> userIds, List<int> groupIds)
        {
            var result = new List<AssignedRights>();
            if (userIds != null)
            {
                foreach (int userId in userIds)
                {
                    result.Add(FullRights(userId, 0));
                }
            }
            if (groupIds != null)
            {
                foreach (int groupId in groupIds)
                {
                    result.Add(FullRights(0, groupId));
                }
            }
            return result;
        }

        private static AssignedRights FullRights(int userId, int groupId)
        {
            var rights = new AssignedRights { UserId = userId, GroupId = groupId };
            rights.FolderRights.Add(Security.FolderRights.FullControl);
            rights.DocumentRights.Add(Security.DocumentRights.FullControl);
            return rights;
        }
    }
}

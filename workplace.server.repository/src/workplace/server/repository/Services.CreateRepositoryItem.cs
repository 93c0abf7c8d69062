/*
 * Forwards a fifteen-argument repository creation call to the longer CreateRepositoryItem overload
 * and returns its int result.
 */
using HierarchyCommon;

namespace workplace.server.repository
{
    // Used by NorneniaWCF.AdminImportLookupRepository: the create call without
    // custom permission table, preprocessed permission structure and ancestor repository.
    public partial class Services
    {
        public int CreateRepositoryItem(string archive, int archiveId, string repositoryName, string repositoryDesc, string internalId, string componentId, string owner, string tableName,
            RepositoryObjectType repositoryObjectType, int archiveUnitID, bool showClassification, int masterRepositoryItem, int tenantId, RepositorySecurityMode securityMode, int defaultAclId)
        {
            // Arguments are passed in the longer overload's order; most are strings or ints, so
            // two swapped ones would still compile. The trailing null, null and 0 fill the three
            // extra parameters.
            return CreateRepositoryItem(archive, archiveId, repositoryName, repositoryDesc, internalId, componentId, owner, tableName, repositoryObjectType, archiveUnitID,
                showClassification, masterRepositoryItem, tenantId, securityMode, defaultAclId, null, null, 0);
        }
    }
}

/*
 * Builds a status snapshot for one site of a tenant by narrowing tenant-wide repository and
 * hierarchy lists to the site's component id, checking that the result has the expected shape, and
 * collecting an error text for each deviation. ToGsrRepository does all the filtering and
 * checking, then passes the states of the kept repositories, the kept hierarchies and its own
 * local state to GetOverallComponentState to get one rolled-up State. Error texts are reported but
 * never change State by themselves.
 */
using HierarchyCommon;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.Common.Admin
{
    [KnownType(typeof(FolderRepository))]
    [KnownType(typeof(DocumentRepository))]
    [DataContract]
    [DebuggerDisplay("GSR(meta)Repository {SiteName} for tenant {TenantId}")]
    public partial class GsrRepository
    {
        #region properties
        [DataMember]
        public string SiteName { get; set; }
        [DataMember]
        public int TenantId { get; set; }
        [DataMember]
        public ComponentStatus State { get; set; }
        [DataMember]
        public string ErrorMessage { get; set; }
        [DataMember]
        public HierarchyInfo[] HierarchyInfos { get; set; }
        [DataMember]
        public RepositoryDTO[] Repositories { get; set; }
        #endregion properties 

        public static GsrRepository ToGsrRepository(int tenantId, string siteName, List<HierarchyInfo> allTenantHierarchyInfos, List<RepositoryDTO> allTenantRepositories)
        {
            List<HierarchyInfo> thisSiteHierarchies;
            ComponentStatus state = ComponentStatus.OK;
            List<string> errors = new List<string>();
            SiteInfo siteInfo = new SiteInfo(tenantId, AreaCode.G, siteName, Nornenia.API.Loader.SystemComponentId.RepositoryFolder);

            // This id, built from the tenant, area G, the site name and the repository-folder
            // component, is the key both tenant lists are filtered on, compared
            // case-insensitively.
            string hierarchyComponentId = siteInfo.GetNewComponentId();

            RepositoryDTO[] allRepositories = allTenantRepositories.Where(r => string.Equals(hierarchyComponentId, r.ComponentId, StringComparison.InvariantCultureIgnoreCase)).ToArray();

            // With no matching repository only one error is added and the type checks are skipped.
            if (allRepositories.Length < 1)
            {
                errors.Add(CM.LD.M(17044));
            }
            else
            {
                // A complete site has one DocumentRepository and one FolderRepository. Two
                // repositories of the same type give a missing-type error, while three matches
                // holding both types give only the count error.
                if (!allRepositories.Any(a => a is DocumentRepository)) errors.Add(CM.LD.M(17089));
                if (!allRepositories.Any(a => a is FolderRepository)) errors.Add(CM.LD.M(17148));
                if (allRepositories.Length > 2) errors.Add(string.Format(CM.LD.M(17203), allRepositories.Length));
            }

            thisSiteHierarchies = allTenantHierarchyInfos.Where(h => string.Equals(hierarchyComponentId, h.componentID, StringComparison.InvariantCultureIgnoreCase)).ToList();
            var allRepositoryIds = allRepositories.Select(rep => rep.RepositoryId).ToArray();

            // Adopts hierarchies that are not yet kept (compared by hierarchyID) but reference one
            // of this site's repositories. For example, a hierarchy with another componentID whose
            // FolderRepositoryId equals a matched RepositoryId is picked up here.
            var FreeSiteHierarchies = allTenantHierarchyInfos.Where(h => (thisSiteHierarchies.FirstOrDefault(h2 => h2.hierarchyID == h.hierarchyID) == null) &&
                                                                                     ((allRepositoryIds.Contains(h.DocumentRepositoryId)) ||
                                                                                      (allRepositoryIds.Contains(h.FolderRepositoryId))
                                                                                      )).ToList();

            if (FreeSiteHierarchies != null)
            {
                if (FreeSiteHierarchies.Count > 0)
                {
                    thisSiteHierarchies.AddRange(FreeSiteHierarchies);
                    // The Incomplete local state joins the rolled-up states, so the whole site
                    // reports Incomplete whatever the other components say.
                    state = ComponentStatus.Incomplete;
                    errors.Add(CM.LD.M(17294) + siteName + CM.LD.M(17305));
                }
            }
            // Exactly one hierarchy is expected, so zero or several add a count error. State is
            // not changed here.
            if (thisSiteHierarchies.Count != 1) errors.Add(string.Format(CM.LD.M(17485), thisSiteHierarchies.Count));

            var allComponents = allRepositories.Select(rep => rep.State).Concat(thisSiteHierarchies.Select(h => h.State)).Concat(new[] { state });
            GsrRepository ComponentResult = new GsrRepository()
            {
                SiteName = siteName,
                TenantId = tenantId,
                ErrorMessage = string.Join(Environment.NewLine, errors),
                HierarchyInfos = thisSiteHierarchies.ToArray(),
                Repositories = allRepositories,
                State = GetOverallComponentState(allComponents.ToArray())
            };

            return ComponentResult;
        }

        /// <summary>
        /// Incomplete outranks Failed. For example, {OK, Failed, Incomplete} gives Incomplete, {OK,
        /// Failed} gives Failed, and an empty array gives OK.
        /// </summary>
        private static ComponentStatus GetOverallComponentState(ComponentStatus[] componentStates)
        {
            if (componentStates == null)
                throw new ArgumentNullException(CM.LD.M(17586));
            if (componentStates.Any<ComponentStatus>((ComponentStatus status) => status.Equals(ComponentStatus.Incomplete)))
                return ComponentStatus.Incomplete;
            if (componentStates.Any<ComponentStatus>((ComponentStatus status) => status.Equals(ComponentStatus.Failed)))
                return ComponentStatus.Failed;
            return ComponentStatus.OK;
        }
    }
}

/*
 * Synchronises users and groups from Active Directory into the Nornenia database as a scheduled
 * job. Run checks the XML settings, then calls UpdateADUsers either once for the job's own tenant
 * or once per row of the NORNENIA_MANDANT table, with the group name built from a tenant template.
 * UpdateADUsers creates an AdSynchronizer for that tenant, optionally updates deleted principals,
 * resolves the configured root groups and passes each one to SynchronizeGroup. SynchronizeGroup
 * imports or updates every AD user in the group and then removes database members that AD no
 * longer lists. The settings field and the counters are shared instance state, so Init must run
 * before Run, and the tenant loop rewrites settings.SyncGroupsMembersName on each pass.
 */
using System;
using wpcommon;
using Nornenia.API;
using Nornenia.Archive.Jobs;
using static Nornenia.NorneniaStopWatch;
using log4net;
using System.DirectoryServices.AccountManagement;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia;
using System.Collections.Generic;
using System.Diagnostics;

namespace workplace.server.usermodule.ADSynchronisation
{
    /// <summary>
    /// Registers the job with the job framework under a display name and a help page anchor.
    /// </summary>
    [JobInfo("inPoint AD-Synchronisation Job", "management-jobs.html#inpoint-ad-synchronisation-job", null)]
    public class AdSyncJob : Job
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AdSyncJob));
        /// <summary>
        /// Passed to every NorneniaStopWatch scope below, which times the whole run, each group and
        /// each single user.
        /// </summary>
        private static readonly SwLog sw = new SwLog(typeof(AdSyncJob));

        /// <summary>
        /// Set only by Init and used for all status, error and finish reports; Run uses it without
        /// a null check, so Init must come first.
        /// </summary>
        private IJobManagerForJob jobExecuter;
        /// <summary>
        /// Read again at the start of each Run. In tenant-group mode Run overwrites
        /// SyncGroupsMembersName before each tenant, so FindConfiguredGroups sees only that
        /// tenant's group.
        /// </summary>
        private AdSyncJobSettings settings;

        /// <summary>
        /// Running total for the groups already finished. clearCounters leaves it alone, so it
        /// keeps growing across groups and tenants; only the Processed setter assigns it directly.
        /// </summary>
        private int processedCount;
        /// <summary>
        /// This and the next three counters cover only the group currently being synced;
        /// clearCounters resets them before each group.
        /// </summary>
        private int Imported;
        private int Updated;
        private int RemovedFromGroup;
        private int UpdateFailed;

        public bool CanContinue { get; set; }
        public int ErrorCount { get; set; }
        public int Processed
        {
            // Adds the finished total to the current group's counts. Example: a first group with 3
            // imports and 2 updates leaves processedCount at 5; while a second group has updated 4
            // users so far, Processed reads 5 + 4 = 9.
            get { return processedCount + Imported + Updated + RemovedFromGroup + UpdateFailed; }
            set { processedCount = value; }
        }

        /// <summary>
        /// Stores the job description and the manager callback, which Run and every helper read.
        /// </summary>
        public void Init(JobDescription desc, IJobManagerForJob jobExecuter)
        {
            JobDesc = desc;
            this.jobExecuter = jobExecuter;
        }

        public JobDescription JobDesc { get; private set; }

        /// <summary>
        /// ErrorCount and processedCount are not reset here, so they keep counting over the whole
        /// lifetime of the instance.
        /// </summary>
        private void clearCounters()
        {
            Imported = 0;
            Updated = 0;
            RemovedFromGroup = 0;
            UpdateFailed = 0;
        }



        /// <summary>
        /// Returns true only when RunOnce is set; in that case it first marks the job finished and
        /// clears CanContinue. All other paths return false. An ArgumentException is reported as a
        /// configuration error and clears CanContinue. Any other exception is logged but leaves
        /// CanContinue unchanged.
        /// </summary>
        public bool Run()
        {
            try
            {
                using (new NorneniaStopWatch(sw, "Run for {0}", JobDesc.JobName))
                {
                    clearCounters();
                    // A null result means no settings are present, which counts as a configuration
                    // error.
                    settings = JobDesc.ReadSettingsXML<AdSyncJobSettings>(false);
                    if (settings == null)
                        throw new ArgumentException("No configuration present for AD-Synchronisation-Job");

                    // A non-empty TenantGroup switches to syncing every tenant. The template needs
                    // at least one token, the group lists and ImportIntoGroup must be empty,
                    // IncludeAllKnownGroups must be off and the job itself must belong to tenant
                    // 0.
                    if (!string.IsNullOrEmpty(settings.TenantGroup))
                    {
                        // must be SyncAllTenants
                        if (!settings.TenantGroup.Contains(TenantGroupTemplate.TenantIdToken) && !settings.TenantGroup.Contains(TenantGroupTemplate.TenantNameToken))
                            throw new ArgumentException("TenantGroup must contain %TENANT_ID% or %TENANT_NAME%");
                        // For a null array the lifted comparison is false, so only a non-empty
                        // array is rejected; the same holds for the name array below.
                        if (settings.SyncGroupsMembersGuid?.Length > 0)
                            throw new ArgumentException("SyncGroupsMembersGuid will be ignored if TenantGroup is set for syncing all tenants");
                        if (settings.SyncGroupsMembersName?.Length > 0)
                            throw new ArgumentException("SyncGroupsMembersName will be ignored if TenantGroup is set for syncing all tenants");
                        if (settings.IncludeAllKnownGroups)
                            throw new ArgumentException("IncludeAllKnownGroups will be ignored if TenantGroup is set for syncing all tenants");
                        if (!string.IsNullOrEmpty(settings.ImportIntoGroup))
                            throw new ArgumentException("ImportIntoGroup will be ignored if TenantGroup is set for syncing all tenants");
                        if (JobDesc.Tenant != 0)
                            throw new ArgumentException("Tenant should be 0 if TenantGroup is set for syncing all tenants");
                    }
                    else
                    {
                        // Without a template, the job syncs only its own tenant, so that tenant
                        // must not be 0.
                        if (JobDesc.Tenant == 0)
                            throw new ArgumentException("Tenant is 0, but TenantGroup is not set");
                    }

                    // Checked first so the domain list is not walked when debug output is off.
                    if (logger.IsDebugEnabled)
                    {
                        foreach (var domain in ConfigurationFileManager.LdapDomainList)
                        {
                            logger.Debug($"Found in INI-Config LdapDomains: {domain}");
                        }
                    }

                    bool anySuccess = false;
                    if (string.IsNullOrEmpty(settings.TenantGroup))
                    {
                        anySuccess = UpdateADUsers(JobDesc.Tenant);
                    }
                    else
                    {
                        // The whole tenant list is read, and the reader and connection are
                        // disposed, before any syncing starts.
                        List<TenantGroupTemplate> mandantenList = new List<TenantGroupTemplate>();

                        using (var con = GetNorneniaDBConnection())
                        {
                            // The schema prefix from the configuration is put directly in front of
                            // the table name.
                            using (var dr = con.ExecuteSelect(null, "select ID, NAME from " + ConfigurationFileManager.NorneniaDbSchema + "NORNENIA_MANDANT"))
                            {
                                while (dr.Read())
                                {
                                    var tenant = new TenantGroupTemplate { TenantId = DBAccess.ConvertValue<int>(dr, 0, 0), GroupName = DBAccess.ConvertValue<string>(dr, 1, "") };
                                    // Rows with an ID of 0 or less, or with an empty NAME, are
                                    // skipped.
                                    if (tenant.TenantId > 0 && !string.IsNullOrEmpty(tenant.GroupName))
                                    {
                                        mandantenList.Add(tenant);
                                    }
                                }
                            }
                        }

                        foreach (var mandant in mandantenList)
                        {
                            // Narrows the group search to this one tenant. Example: TenantGroup
                            // "AD_%TENANT_ID%_Users" and tenant 7 give the single name
                            // "AD_7_Users".
                            settings.SyncGroupsMembersName = new string[] { mandant.ExpandGroupName(settings.TenantGroup) };
                            var doit = UpdateADUsers(mandant.TenantId);
                        }
                    }

                    // A one-shot job is marked finished only after every tenant has been
                    // processed.
                    if (settings.RunOnce)
                    {
                        jobExecuter.SetToFinished(JobDesc.JobId);
                        CanContinue = false;
                        return true;
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // A configuration error stops later runs, because the group loops check
                // CanContinue.
                CanContinue = false;
                var error = "::::." + ex.Message;
                logger.Error(error);
                jobExecuter.LogError(JobDesc.JobId, ErrorCount, Processed, string.Empty, "Error on reading configuration", error);
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, goes to both the log and the
                // job manager.
                var err = string.Format("::::.{0}", e);
                logger.Error(err);
                jobExecuter.LogError(JobDesc.JobId, ErrorCount, Processed, string.Empty, "Error on intializing Tenant", err);
            }

            return false;
        }

        /// <summary>
        /// Syncs one tenant; the synchronizer is disposed when the using block ends. Failures in
        /// the deleted-principal step and in single groups are logged, and the work goes on. Only
        /// failures outside those blocks reach the outer catch. Returns true only when no
        /// configured group was found.
        /// </summary>
        private bool UpdateADUsers(int TenantToHandle)
        {
            try
            {
                using (var synchronizer = GetAdSynchronizer(TenantToHandle))
                {

                    // Remove Users/Groups from inPoint which no longer present in AD
                    if (settings.SyncSetting.HasFlag(AdSynchronizeSetting.UpdateDeletedPrincipals))
                    {
                        try
                        {
                            // Has its own try block so that a failure here still lets group
                            // syncing run.
                            synchronizer.UpdateDeletedUsers();
                        }
                        catch (Exception ex)
                        {
                            var err = string.Format("::::.Update removed user on tenant:{0}:{1}", TenantToHandle, ex);
                            logger.Error(err);
                            jobExecuter.LogError(JobDesc.JobId, ErrorCount, Processed, string.Empty, "Error on update removed user", err);
                        }
                    }

                    // Reads the GUID, name and include-all settings; in tenant mode the name list
                    // holds only the expanded tenant group.
                    var rootGroups = FindConfiguredGroups(synchronizer);
                    if (rootGroups.Count == 0)
                    {
                        // Reported with error count 1 and processed count 0, not with the running
                        // counters.
                        jobExecuter.LogError(JobDesc.JobId, 1, 0, null, "Unable to find configured Groups", string.Format("None of the configured Groups found in AD. TentantId:{0}", TenantToHandle));
                        // With no groups found, the job is finished unless IncludeAllKnownGroups
                        // or TenantGroup is set.
                        if (!settings.IncludeAllKnownGroups && string.IsNullOrEmpty(settings.TenantGroup))
                            jobExecuter.SetToFinished(JobDesc.JobId);
                        // Returns before ImportIntoGroup is applied or any group is synced.
                        return true;
                    }

                    // Set once before the loop, so it applies to every group of this tenant.
                    if (!string.IsNullOrEmpty(settings.ImportIntoGroup))
                        synchronizer.AutoImportUsersToGroup = new string[] { settings.ImportIntoGroup };

                    foreach (var group in rootGroups)
                    {
                        // The timer starts before the CanContinue check and covers only this
                        // group.
                        var syncGroupStop = Stopwatch.StartNew();
                        if (!CanContinue)
                            break;
                        // Resets the counters so that each group's report shows only its own
                        // numbers.
                        clearCounters();
                        try
                        {
                            SynchronizeGroup(synchronizer, group);
                            // Adds this group's counts to the running total.
                            processedCount += Imported + Updated + RemovedFromGroup + UpdateFailed;
                            var elapsed = syncGroupStop.Elapsed;
                            // The success summary is also sent through LogError. The duration is
                            // in whole minutes plus the remaining seconds, so 125 seconds shows as
                            // "2min 5sec".
                            jobExecuter.LogError(JobDesc.JobId, ErrorCount, Processed, string.Empty,
                                "Update User:{0}", string.Format("User:{0} updated:{1} imported:{2} removed:{3} delFailed:{4} duration:{5}min {6}sec",
                                group.SamAccountName, Updated, Imported, RemovedFromGroup, UpdateFailed, (int)syncGroupStop.Elapsed.TotalMinutes, elapsed.Seconds));
                        }
                        catch (Exception exx)
                        {
                            // A failure in one group is logged, and the loop moves on to the next
                            // group.
                            var elapsed = syncGroupStop.Elapsed;
                            logger.ErrorFormat(string.Format("User:{0} updated:{1} imported:{2} removed:{3} delFailed:{4} duration:{5}min {6}sec\n{7}",
                                group.SamAccountName, Imported, Updated, RemovedFromGroup, UpdateFailed, (int)syncGroupStop.Elapsed.TotalMinutes, elapsed.Seconds, exx.ToString()));
                            jobExecuter.LogError(JobDesc.JobId, ErrorCount, Processed, string.Empty,
                                "Error on updateAD", string.Format("User:{0} [{1}min {2}sec]:{3}", group.SamAccountName, Imported, Updated, RemovedFromGroup, UpdateFailed, (int)syncGroupStop.Elapsed.TotalMinutes, elapsed.Seconds, exx.ToString()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the inner try blocks, such as creating the
                // synchronizer or finding the groups.
                jobExecuter.LogError(JobDesc.JobId, ErrorCount, Processed, string.Empty, "Error permanent on updateAD",
                    string.Format("Tenant:{0}\n{1}", TenantToHandle, ex));
            }

            return false;
        }

        /// <summary>
        /// Walks the group tree depth-first. It imports or updates each group with the full
        /// SyncSetting, then calls SyncSubGroupsGroupHighMemberLevel for it once its subgroups are
        /// done, so children are handled before their parent. groupNames holds the distinguished
        /// names already visited, which stops cycles in nested AD groups from recursing forever.
        /// </summary>
        private void UpdateMemberShipOfSubgroups(ref HashSet<string> groupNames, AdSynchronizer synchronizer, GroupPrincipal group)
        {
            if (groupNames.Contains(group.DistinguishedName)) return;

            bool groupIsNew;
            int groupid = synchronizer.ImportOrUpdateGroup(null, group, settings.SyncSetting, out groupIsNew);
            // Added before the children are walked, so a child that lists this group again returns
            // at once.
            groupNames.Add(group.DistinguishedName);

            // Only GroupPrincipal members are followed; users are ignored. An exception while
            // reading one member is logged, and the walk continues with the next member.
            var subMembers = group.GetMembers().GetEnumerator();
            while (subMembers.MoveNext())
            {
                try
                {
                    // SubGroups
                    var subGroup = subMembers.Current as GroupPrincipal;
                    if (subGroup != null)
                    {
                        UpdateMemberShipOfSubgroups(ref groupNames, synchronizer, subGroup);
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Error on getting MemberInfos of {0}: {1}", group.DistinguishedName, ex);
                }
            }

            synchronizer.SyncSubGroupsGroupHighMemberLevel(groupid);
        }
        /// <summary>
        /// Does the same depth-first walk as UpdateMemberShipOfSubgroups, but with only the
        /// ImportGroup flag and no final call. This first pass creates every group in the tree
        /// before the second pass applies the full settings.
        /// </summary>
        private void UpdateADSubgroups(AdSynchronizer synchronizer, GroupPrincipal group, ref HashSet<string> groupNames)
        {
            if (groupNames.Contains(group.DistinguishedName)) return;

            // Only need the flag that this group is configured in AD to manipulate changed members
            var flags = AdSynchronizeSetting.ImportGroup;

            bool groupIsNew;
            synchronizer.ImportOrUpdateGroup(null, group, flags, out groupIsNew);

            groupNames.Add(group.DistinguishedName);

            var subMembers = group.GetMembers().GetEnumerator();
            while (subMembers.MoveNext())
            {
                try
                {
                    // SubGroups
                    var subGroup = subMembers.Current as GroupPrincipal;
                    if (subGroup != null)
                    {
                        UpdateADSubgroups(synchronizer, subGroup, ref groupNames);
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Error on getting MemberInfos of {0}: {1}", group.DistinguishedName, ex);
                }
            }
        }

        /// <summary>
        /// Starts from the group's database members plus the members of the auto-import group. Each
        /// user found in AD is crossed off by the database id that ImportOrUpdateUser returns, and
        /// whatever is left is removed from the group. Example: the database lists ids 1, 2 and 3,
        /// and AD yields users that map to 1 and 3, so only id 2 is removed. A stop request returns
        /// before the removal step.
        /// </summary>
        private void SynchronizeGroup(AdSynchronizer synchronizer, GroupPrincipal group)
        {
            string name = group.Name;
            using (new NorneniaStopWatch(sw, "SynchronizeGroup for {0} with groupName {1}", JobDesc.JobName, name))
            {
                using (var con = GetNorneniaDBConnection())
                {
                    var members = synchronizer.ListMembersDB(con, null, group, false);

                    // Also get users for auto import who have never been synced by this job.
                    var allImportedUsers = synchronizer.ListMemberOfAutoImportGroup(con, null);
                    if (allImportedUsers != null)
                    {
                        foreach (var item in allImportedUsers)
                        {
                            // The lists are merged by NorneniaId so a user present in both is listed
                            // once and later removed at most once.
                            var pos = members.FindIndex(t => t.NorneniaId == item.NorneniaId);
                            if (pos < 0)
                                members.Add(item);
                        }
                    }

                    // Workaround for problematic group synchronisation
                    if (settings.ImportGroups)
                    {
                        logger.Debug("Workaround for problematic group synchronisation!");
                        // Each pass gets its own visited set, so the second pass walks the full
                        // tree again.
                        var groupNames = new HashSet<string>();
                        UpdateADSubgroups(synchronizer, group, ref groupNames);

                        var groupNames2 = new HashSet<string>();
                        UpdateMemberShipOfSubgroups(ref groupNames2, synchronizer, group);
                    }

                    // settings.Recursive decides whether users of nested groups are returned too.
                    var results = group.GetMembers(settings.Recursive);
                    var users = results.GetEnumerator();
                    while (users.MoveNext())
                    {
                        Principal principal = null;
                        try
                        {
                            // Reading Current can throw for a single member. The error is logged
                            // and principal becomes null, so that member is skipped without ending
                            // the enumeration.
                            principal = users.Current;
                        }
                        catch (Exception ex)
                        {
                            logger.ErrorFormat("GetEnumerator-Exception: {0}", ex.ToString());
                            principal = null;
                        }
                        var adUser = principal as UserPrincipal;
                        if (adUser != null)
                        {
                            // Starts as the distinguished name so the error message has a value if
                            // the refetch fails; it is replaced by the SAM account name once the
                            // user is found.
                            string samAccountName = adUser.DistinguishedName;
                            try
                            {
                                // Legacy setup of groups returns users with wrong directoryentries, try to fetch the user with DN
                                var fullAdUser = UserPrincipal.FindByIdentity(group.Context, IdentityType.DistinguishedName, adUser.DistinguishedName);
                                if (fullAdUser == null)
                                {
                                    fullAdUser = synchronizer.ActiveDirectoryAccess.FindUserByName(adUser.UserPrincipalName);
                                    if (fullAdUser == null)
                                    {
                                        fullAdUser = synchronizer.ActiveDirectoryAccess.FindUserByDistinguishedName(adUser.DistinguishedName);
                                    }
                                }
                                if (fullAdUser == null)
                                    throw new Exception(string.Format("adUser could not be refetched with DistinguisdName: {0}", samAccountName));
                                samAccountName = fullAdUser.SamAccountName;

                                using (new NorneniaStopWatch(sw, "SynchronizeGroup for {0} with groupName {1} fullUserName {2}", JobDesc.JobName, name, samAccountName))
                                {
                                    // userIsNew decides which counter goes up; the returned id is
                                    // matched against the database member list.
                                    int inPointId = synchronizer.ImportOrUpdateUser(null, fullAdUser, settings.SyncSetting, out bool userIsNew);
                                    if (userIsNew)
                                        Imported++;
                                    else
                                        Updated++;

                                    // Removes every list entry with that id, so a user listed
                                    // twice is crossed off completely.
                                    members.RemoveAll(p => p.NorneniaId == inPointId);
                                }
                                logger.InfoFormat("{0} imported/updated user {1} for {2}", JobDesc.JobName, name, samAccountName);
                            }
                            catch (Exception ex)
                            {
                                // Failures are counted once in the job-wide ErrorCount and once in
                                // this group's UpdateFailed.
                                ErrorCount++;
                                UpdateFailed++;
                                logger.ErrorFormat("{0} import error for user {1} for {2} message {3}", new object[] { JobDesc.JobName, name, samAccountName, ex.ToString() });
                                jobExecuter.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Unable to import user", string.Format("{0}: {1}; {2}", name, adUser.DistinguishedName, ex.Message));
                            }
                        }

                        // Stopping here skips the removal pass, so users not yet read from AD are
                        // never removed from the group.
                        if (!CanContinue)
                            return;
                    }

                    // Remove left over members
                    foreach (var member in members)
                    {
                        // Every entry still in the list was not matched to any AD user read above.
                        synchronizer.UpdateUserRemoveFromGroup(member, settings.SyncSetting);
                        logger.InfoFormat("{0} removed user {1} from {2}", JobDesc.JobName, name, member.Name);
                        RemovedFromGroup++;

                        if (!CanContinue)
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Collects root groups from three sources in this order: GUIDs, names, and, when
        /// IncludeAllKnownGroups is set, every group the synchronizer lists, fetched again from AD
        /// by GUID. Groups that are not found are logged and skipped. The list is not deduplicated,
        /// so a group given both by GUID and by name appears twice.
        /// </summary>
        private List<GroupPrincipal> FindConfiguredGroups(AdSynchronizer synchronizer)
        {
            var rootGroups = new List<GroupPrincipal>();

            if (settings.SyncGroupsMembersGuid != null)
            {
                foreach (var searchGuid in settings.SyncGroupsMembersGuid)
                {
                    logger.Debug(string.Format("Searching for GUID {0}", searchGuid));
                    var group = synchronizer.ActiveDirectoryAccess.FindGroupByGUID(searchGuid);
                    if (group == null)
                    {
                        logger.Error(string.Format("Group with GUID: {0} not found in AD", searchGuid));
                        continue;
                    }
                    rootGroups.Add(group);
                }
            }

            if (settings.SyncGroupsMembersName != null)
            {
                foreach (var searchName in settings.SyncGroupsMembersName)
                {
                    logger.Debug(string.Format("Searching for GROUPNAME {0}", searchName));
                    var group = synchronizer.ActiveDirectoryAccess.FindGroupByName(searchName);
                    if (group == null)
                    {
                        logger.Error(string.Format("Group with GROUPNAME: {0} not found in AD", searchName));
                        continue;
                    }
                    rootGroups.Add(group);
                }
            }

            if (settings.IncludeAllKnownGroups)
            {
                foreach (var group in synchronizer.ListAllGroups())
                {
                    logger.Debug($"Including group {group.Name} with GUID: {group.Guid}");
                    var gp = synchronizer.ActiveDirectoryAccess.FindGroupByGUID(group.Guid);
                    if (gp == null)
                    {
                        logger.Error(string.Format("Group with GUID: {0} not found in AD", group.Guid));
                        continue;
                    }
                    rootGroups.Add(gp);
                }
            }

            return rootGroups;
        }

        /// <summary>
        /// Creates a synchronizer bound to one tenant, using the LDAP domains, the credentials and
        /// the database schema from the configuration.
        /// </summary>
        private AdSynchronizer GetAdSynchronizer(int targetTenant)
        {
            var baseDir = JobDesc.AppBase;
            // Removes a trailing "\bin" in any letter case, which is 4 characters: "C:\App\BIN"
            // becomes "C:\App".
            if (baseDir.EndsWith(@"\bin", StringComparison.InvariantCultureIgnoreCase))
            {
                baseDir = baseDir.Substring(0, baseDir.Length - 4);
            }
            // GetNorneniaDBConnection is passed as a delegate, so the synchronizer gets its
            // connections through the same accessor as this class.
            var synchronizer = new AdSynchronizer(GetNorneniaDBConnection, ConfigurationFileManager.NorneniaDbSchema, baseDir, ConfigurationFileManager.LdapDomainList, ConfigurationFileManager.LdapUser, ConfigurationFileManager.LdapPassword, targetTenant);
            return synchronizer;
        }

        private NorneniaDBConnection GetNorneniaDBConnection()
        {
            return ConfigurationFileManager.NorneniaDbConnection;
        }

        /// <summary>
        /// Holds one tenant row and fills the TenantGroup template with that row's values.
        /// </summary>
        private class TenantGroupTemplate
        {
            public string GroupName;
            public int TenantId;
            public const string TenantIdToken = "%TENANT_ID%";
            public const string TenantNameToken = "%TENANT_NAME%";

            /// <summary>
            /// Replaces the name token first and then the id token. "G_%TENANT_NAME%_%TENANT_ID%"
            /// with name "Sales" and id 4 becomes "G_Sales_4". A tenant name that itself contains
            /// %TENANT_ID% is also given the id.
            /// </summary>
            public string ExpandGroupName(string source)
            {
                source = source.Replace(TenantNameToken, GroupName);
                source = source.Replace(TenantIdToken, TenantId.ToString());
                return source;
            }
        }
    }
}

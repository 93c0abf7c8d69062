/*
 * Trims old document versions for one tenant or for all tenants, driven by keep-version settings.
 * Run loads the stored progress, and for each tenant CleanupForTenant builds a CleanupPlan from
 * the keep-type and keep-count settings, picks a resume date through CleanupForTenant_DateFrom,
 * and pages through a per-tenant full-text Searcher for documents in order of modification date.
 * Each hit is matched to a plan entry by FindEntry, and CleanupForTenant_HandleIFolderVersions
 * works out which version numbers survive and asks the archive to remove the rest. The last
 * modification date reached is stored per tenant, so the next run continues from there unless the
 * settings changed. Init must be called before Run, and the static workplace modules must be set
 * before either runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Nornenia.Archive.Jobs;
using log4net;
using Nornenia.Archive;
using System.Xml.Serialization;
using inPoint.Fulltext;
using System.Collections.Concurrent;
using HierarchyModule.Settings;
using Nornenia.Unify.Common.Search;
using Nornenia.Unify.CommonItemURI;
using Nornenia.Unify.Common;
using workplace.server.usermodule;
using Nornenia; using static Nornenia.NorneniaStopWatch;
using System.Data;
using System.Diagnostics;
using Nornenia.WCF;
using wpcommon;

namespace inPoint.Jobs
{
	[JobInfo("inPoint Version CleanUp Job", "management-jobs.html#inpoint-version-cleanup-job")]
	public class VersionCleanUpJob : Job
    {
        #region Local Vars
        const string CLASSNAME = "inPoint.Jobs.VersionCleanUpJob";

        /// <summary>
        /// Job manager handed over in Init; used to load and save the job settings and to report
        /// per-document errors and the per-tenant end summary.
        /// </summary>
        private IJobManagerForJob m_JobObj;
        private JobDescription m_RunningJob;
        /// <summary>
        /// Both the paging loop and the per-result loop in CleanupForTenant run only while this is
        /// true. It starts false and changes only through CanContinue, so the caller must set it
        /// before Run or no document is processed.
        /// </summary>
        private bool m_CanContinue;
        /// <summary>
        /// Both counters are seeded from the JobDescription in Init, so they carry on from earlier
        /// values, and both are passed to every LogError call.
        /// </summary>
        private int m_ErrorCount = 0;
        private int m_Processed = 0;

        /// <summary>
        /// Per-tenant searchers built lazily by GetTenantSearcher; the dictionary is recreated at
        /// the start of each Run, so cached index settings last for one run only.
        /// </summary>
        private ConcurrentDictionary<int, Searcher> m_SearcherDictionary;
        /// <summary>
        /// Settings store used for the index configuration and for the cleanup settings; it is
        /// assigned in Run, so GetTenantSearcher and GetKeepVersionSettings must not be called
        /// before Run has set it.
        /// </summary>
        private SettingsDataAccess m_Settings;
        private const string MODIFIED = "Geaendert_am";
        private const string IFOLDER_DATES_ORG_DOT_MODIFIED = "datesOrg.Geaendert_am";

        /// <summary>
        /// Replaced in Init by a logger whose name carries the job name, so each configured job
        /// logs under its own name.
        /// </summary>
        private log4net.ILog logger = LogManager.GetLogger(inPoint.Jobs.Properties.Resources.Logging_LoggerModule + CLASSNAME);
        private Nornenia.NorneniaStopWatch.SwLog swLog = new Nornenia.NorneniaStopWatch.SwLog(inPoint.Jobs.Properties.Resources.Logging_LoggerModule + CLASSNAME);
        private ItemUriNormalizer m_UriNorm = new ItemUriNormalizer();
        #endregion

        #region Public Variables
        public JobDescription JobDesc
        {
            get { return m_RunningJob; }
            private set { m_RunningJob = value; }
        }
        public bool CanContinue
        {
            get { return m_CanContinue; }
            set { m_CanContinue = value; }
        }
        public int ErrorCount
        {
            get { return m_ErrorCount; }
            set { m_ErrorCount = value; }
        }
        public int Processed
        {
            get { return m_Processed; }
            set { m_Processed = value; }
        }
        #endregion

        #region Extern
        /// <summary>
        /// Static, so every instance shares it. Run takes UserMod from it and throws
        /// ArgumentNullException when that is null; GetTenantSearcher and
        /// CleanupForTenant_GetTenantArea use its HierarchyMod.
        /// </summary>
        private static WorkplaceModules m_ExternalModules = new WorkplaceModules();

        /// <summary>
        /// Replaces the shared modules for all instances; this has to happen before Run.
        /// </summary>
        public static void SetWorkplaceModules(WorkplaceModules wpExternalModules)
        {
            m_ExternalModules = wpExternalModules;
        }
        #endregion

        #region Constructor
        public VersionCleanUpJob()
        {
        }
        #endregion

        #region Init Job
        /// <summary>
        /// Stores the job description and manager and resumes the error and processed counters from
        /// the description. Run reads JobDesc and m_JobObj, so this must be called first.
        /// </summary>
        public void Init(JobDescription desc, IJobManagerForJob jobExecuter)
        {
            this.m_RunningJob = desc;
            this.m_JobObj = jobExecuter;

            this.m_ErrorCount = desc.CurErrors;
            this.m_Processed = desc.Processed;

            logger = LogManager.GetLogger("inPoint.Jobs.VersionCleanUpJob." + desc.JobName);
            swLog = new Nornenia.NorneniaStopWatch.SwLog("inPoint.Jobs.VersionCleanUpJob." + desc.JobName);
        }
        #endregion

        #region Searcher Cache
        /// <summary>
        /// Returns the tenant's Searcher, building it at most once per run entry from tenant-level
        /// settings read on a fresh database connection that is disposed afterwards. Each index
        /// mapping has the tenant's TestLive hierarchies removed from its hierarchy ids, and the
        /// remaining ids are collected. The function handed to the Searcher yields an empty list
        /// for Main sites and the collected ids for every other site type. When the mapping
        /// deserializes to null, the collected list stays empty and the Searcher gets null
        /// mappings.
        /// </summary>
        private Searcher GetTenantSearcher(int tenant)
        {
            return m_SearcherDictionary
                        .GetOrAdd(tenant, (t) =>
                        {
                            using (var con = ConfigurationFileManager.NorneniaDbConnection)
                            {
                                var indexPath = m_Settings.GetSetting(SettingsName.SearchIndexPath.ToString(), tenant, 0, 0, 0, 0, null, true, con, null)?.Value;
                                var luceneVersion = m_Settings.GetSetting(SettingsName.SearchLuceneVersion.ToString(), tenant, 0, 0, 0, 0, null, true, con, null)?.Value;
                                var indexSendCredsAs = m_Settings.GetSetting(SettingsName.FullTextIndexSendCredsAs.ToString(), tenant, 0, 0, 0, 0, null, true, con, null)?.Value;

                                var searchIndexMapping = m_Settings.GetSetting(SettingsName.SearchIndexMapping.ToString(), tenant, 0, 0, 0, 0, null, true, con, null)?.Value;
                                var mapping = SerializationHelper.FromJSON<IndexMapping>(searchIndexMapping);
                                var allMappedHierarchyIds = new List<int>();
                                if (mapping != null)
                                {
                                    var allHierarchies = m_ExternalModules.HierarchyMod.GetTenantHierarchies(t, HierarchyCommon.HierarchyType.TestLive);
                                    foreach (var m in mapping.Mappings)
                                    {
                                        foreach (var h in allHierarchies)
                                        {
                                            // The removal changes the mapping object itself, which
                                            // is then passed to the Searcher, so TestLive
                                            // hierarchies are absent from the mappings it
                                            // receives.
                                            m.HierarchIds.Remove(h.hierarchyID);
                                        }
                                        allMappedHierarchyIds.AddRange(m.HierarchIds);
                                    }
                                }
                                Func<HierarchySiteType, List<int>> notMappedIndexAction = (hType) => hType == HierarchySiteType.Main ? new List<int>() : allMappedHierarchyIds;


                                // The stored credential setting is decrypted before it is passed
                                // on.
                                return new Searcher(luceneVersion, indexPath, new iPCrypter().Decrypt(indexSendCredsAs), mapping?.Mappings, null, null, notMappedIndexAction);
                            }
                        });
        }
        #endregion

        #region Get Setting Helper
        /// <summary>
        /// True when two settings have the same scope: level, tenant, site, hierarchy, format and
        /// item URI compared ordinally. GetKeepVersionSettings uses it to pair a keep-type setting
        /// with the keep-count setting of exactly the same scope.
        /// </summary>
        private static bool SettingCompare(Setting a, Setting b)
        {
            if (a.Level != b.Level) return false;
            if (a.TenantId != b.TenantId) return false;
            if (a.SiteId != b.SiteId) return false;
            if (a.HierarchyId != b.HierarchyId) return false;
            if (a.FormatId != b.FormatId) return false;
            if (!string.Equals(a.ItemUri, b.ItemUri)) return false;

            return true;
        }
        #endregion

        #region Reading Settings
        /// <summary>
        /// Holds a tenant's cleanup rules: one tenant- or site-wide PrimaryEntry that serves as
        /// fallback, plus narrower item, format and folder entries kept in Entries.
        /// </summary>
        private class CleanupPlan
        {
            public CleanupEntry PrimaryEntry;
            public List<CleanupEntry> Entries = new List<CleanupEntry>();

            public bool IsEmpty()
            {
                if (PrimaryEntry != null)
                {
                    return false;
                }
                if (Entries.Count > 0) return false;
                return true;
            }

            private static DateTime Max(DateTime a, DateTime b)
            {
                return a > b ? a : b;
            }
            /// <summary>
            /// Collects the ids of both settings behind every entry, without duplicates, and the
            /// newest Modified among them; lastModified is null when the plan has no entry.
            /// CleanupForTenant_DateFrom compares both with the stored progress to detect changed
            /// settings.
            /// </summary>
            public List<int> GetSettingIds(out DateTime? lastModified)
            {
                var res = new List<int>();
                DateTime resMod = DateTime.MinValue;
                if (PrimaryEntry != null)
                {
                    res.Add(PrimaryEntry.CurrentSetting.Id);
                    res.Add(PrimaryEntry.ItemSetting.Id);
                    resMod = Max(resMod, PrimaryEntry.CurrentSetting.Modified);
                    resMod = Max(resMod, PrimaryEntry.ItemSetting.Modified);
                }
                foreach (var siteSetting in Entries)
                {
                    CleanupEntry setting = siteSetting;
                    res.Add(setting.CurrentSetting.Id);
                    res.Add(setting.ItemSetting.Id);
                    resMod = Max(resMod, setting.CurrentSetting.Modified);
                    resMod = Max(resMod, setting.ItemSetting.Modified);
                }
                lastModified = resMod == DateTime.MinValue ? default(DateTime?) : resMod;
                return res.Distinct().ToList();
            }

            /// <summary>
            /// Picks the rule for a document: starts from PrimaryEntry, then walks the sorted
            /// entries and lets every match replace the current pick, so the last match in sort
            /// order wins, while an exact URL equality returns at once. Example: if entries for
            /// "h/1" and "h/1/a" appear in that order, a document "h/1/a/b" matches both and gets
            /// the "h/1/a" entry. Returns null only when there is no primary entry and nothing
            /// matches.
            /// </summary>
            public CleanupEntry FindEntry(int formatId, string itemUri)
            {
                var found = PrimaryEntry;
                foreach (var s in Entries)
                {
                    // Format entries carry no SimpleUrl and item or folder entries carry FormatId
                    // int.MinValue, so each entry is in practice matched on one criterion only.
                    if (s.FormatId == formatId)
                    {
                        found = s;
                    }
                    else if (s.SimpleUrl != null)
                    {
                        if (itemUri.StartsWith(s.SimpleUrl))
                        {
                            if (s.SimpleUrl.Equals(itemUri))
                            {
                                return s;
                            }
                            found = s;
                        }
                    }
                }
                return found;
            }

            /// <summary>
            /// Orders entries by the level of their source setting, lowest first, and
            /// FolderOrDocument entries by SimpleUrl length, shorter first, so FindEntry, where
            /// later matches win, prefers the deeper folder. Entries with the same source setting
            /// or case-insensitively equal URLs compare equal, and List.Sort is not stable, so such
            /// ties keep no fixed order.
            /// </summary>
            public void SortEntries()
            {
                if (Entries != null)
                {
                    Entries.Sort((a, b) =>
                    {
                        SettingsLevel levela = a.SourceSetting.Level;
                        SettingsLevel levelb = b.SourceSetting.Level;
                        if (levela > levelb) return 1;
                        if (levela < levelb) return -1;
                        if (a.SourceSetting.Id == b.SourceSetting.Id) return 0;
                        else if (levela == SettingsLevel.FolderOrDocument)
                        {
                            if (String.Equals(a.SimpleUrl, b.SimpleUrl, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return 0;
                            }
                            int klenfirst = a.SimpleUrl.Length;
                            return  klenfirst.CompareTo(b.SimpleUrl.Length);
                        }
                        return 0;
                    });
                }
            }
        }

        /// <summary>
        /// One cleanup rule: ItemSetting holds the keep-type setting, CurrentSetting the keep-count
        /// setting, and SourceSetting whichever of the two created the entry; its level drives
        /// sorting and the primary choice. FormatId int.MinValue means any format.
        /// </summary>
        private class CleanupEntry
        {
            public Setting ItemSetting;
            public Setting CurrentSetting;
            public Setting SourceSetting;
            public string SimpleUrl;
            public int FormatId;
            public CleanupKeepVersionType KeepType;
            public int KeepCount;

            public override string ToString()
            {
                // int.MinValue is the any-format marker that AddSettingToSettings sets for item
                // and folder entries.
                string format = FormatId == int.MinValue ? inPoint.Jobs.Properties.Resources.CleanupEntry_AnyFormat : FormatId.ToString();
                return string.Format(inPoint.Jobs.Properties.Resources.CleanupEntry_ToString,
                    new object[] { KeepType, KeepCount, format, SimpleUrl, ItemSetting?.Id, CurrentSetting?.Id });
            }
        }

        /// <summary>
        /// Builds the tenant's CleanupPlan from two setting kinds read across all scopes:
        /// CleanupKeepVersions holds the keep type, CleanupKeepVersionsFolder the keep count. Each
        /// type setting is paired with the count setting of its own scope; count settings left
        /// unpaired then get their type through GetSetting for their scope. An unparsable type or
        /// an unsupported level throws, and since CleanupForTenant calls this outside its try
        /// block, the exception leaves Run before the job settings are saved.
        /// </summary>
        private CleanupPlan GetKeepVersionSettings(TenantConfig tenantDesc)
        {
            var tenantSettings = m_Settings.GetSettingAll(SettingsName.CleanupKeepVersions.ToString(), tenantDesc.Id, -1, -1, -1, -1, inPoint.Jobs.Properties.Resources.SqlIF_Settings, true, null, null);
            var folderSettings = m_Settings.GetSettingAll(SettingsName.CleanupKeepVersionsFolder.ToString(), tenantDesc.Id, -1, -1, -1, -1, inPoint.Jobs.Properties.Resources.SqlIF_Settings, true, null, null);

            CleanupPlan sp = new CleanupPlan();

            foreach (var tenantSetting in tenantSettings)
            {
                // Parsing ignores case; a value that does not parse throws instead of skipping the
                // setting.
                if (!Enum.TryParse(tenantSetting.Value, true, out CleanupKeepVersionType cleanupKeepVersionType))
                {
                    throw new ArgumentOutOfRangeException(string.Format(inPoint.Jobs.Properties.Resources.Exception_InvalidCleanupKeepVersionType,
                        new object[] { tenantSetting.Id, tenantSetting.Value, tenantSetting.ToString() }));
                }
                CleanupEntry sc = new CleanupEntry()
                {
                    KeepType = cleanupKeepVersionType,
                    ItemSetting = tenantSetting,
                    SourceSetting = tenantSetting,
                };
                // The matched count setting is removed from the list, so the second loop sees only
                // count settings without a type setting of the same scope.
                int folderSettingIndex = folderSettings.FindIndex(f => SettingCompare(f, tenantSetting));
                if (folderSettingIndex >= 0)
                {
                    sc.CurrentSetting = folderSettings[folderSettingIndex];
                    sc.KeepCount = Convert.ToInt32(sc.CurrentSetting.Value);
                    folderSettings.RemoveAt(folderSettingIndex);
                }
                else
                {
                    // No count setting at this scope: the count is fetched through GetSetting with
                    // the type setting's tenant, hierarchy, site, format and item URI.
                    var ret = m_Settings.GetSetting(SettingsName.CleanupKeepVersionsFolder.ToString(), tenantSetting.TenantId, tenantSetting.HierarchyId, tenantSetting.SiteId, tenantSetting.FormatId, 0, tenantSetting.ItemUri);
                    sc.CurrentSetting = ret;
                    sc.KeepCount = Convert.ToInt32(sc.CurrentSetting.Value);
                }
                AddSettingToSettings(sp, tenantSetting, sc);
            }

            // Count settings without a type setting of their own scope; the type is fetched
            // through GetSetting with the count setting's scope values, and the entry is filed
            // under the count setting's level.
            foreach (var folderSetting in folderSettings)
            {
                var tenantSetting = m_Settings.GetSetting(SettingsName.CleanupKeepVersions.ToString(), folderSetting.TenantId, folderSetting.HierarchyId, folderSetting.SiteId, folderSetting.FormatId, 0, folderSetting.ItemUri);
                if (!Enum.TryParse(tenantSetting.Value, true, out CleanupKeepVersionType cleanupKeepVersionType))
                {
                    throw new ArgumentOutOfRangeException(string.Format(inPoint.Jobs.Properties.Resources.Exception_InvalidCleanupKeepVersionType,
                        new object[] { tenantSetting.Id, tenantSetting.Value, tenantSetting.ToString() }));
                }
                CleanupEntry sc = new CleanupEntry()
                {
                    KeepType = cleanupKeepVersionType,
                    ItemSetting = tenantSetting,
                    CurrentSetting = folderSetting,
                    SourceSetting = folderSetting,
                    KeepCount = Convert.ToInt32(folderSetting.Value),
                };
                AddSettingToSettings(sp, folderSetting, sc);
            }

            // FindEntry relies on this order, where later entries are more specific, so sorting
            // must happen before the plan is used.
            sp.SortEntries();
            return sp;
        }
        /// <summary>
        /// Files an entry by the level of the given setting. Tenant, Site and SiteHelp entries
        /// compete for PrimaryEntry: a new one replaces the current primary unless that primary's
        /// source level is higher, so among equal levels the later one wins. Item entries match by
        /// the URL of the hierarchy with the site id as first item, format entries by FormatId
        /// alone, folder or document entries by the setting's own item URI. Any other level throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void AddSettingToSettings(CleanupPlan plan, Setting tenantSetting, CleanupEntry sc)
        {
            if (tenantSetting.Level == SettingsLevel.Tenant || tenantSetting.Level == SettingsLevel.Site || tenantSetting.Level == SettingsLevel.SiteHelp)
            {
                if (plan.PrimaryEntry != null && plan.PrimaryEntry.SourceSetting.Level > tenantSetting.Level)
                {
                    return;
                }
                plan.PrimaryEntry = sc;
            }
            else if (tenantSetting.Level == SettingsLevel.Item)
            {
                ItemURI uri = new ItemURI(tenantSetting.HierarchyId);
                uri.AddItem(0, tenantSetting.SiteId.ToString());
                sc.SimpleUrl = uri.SimpleUrl;
                sc.FormatId = int.MinValue;
                plan.Entries.Add(sc);
            }
            else if (tenantSetting.Level == SettingsLevel.Format)
            {
                ItemURI uri = new ItemURI(tenantSetting.HierarchyId);
                uri.AddItem(0, tenantSetting.SiteId.ToString());
                sc.FormatId = tenantSetting.FormatId;
                plan.Entries.Add(sc);
            }
            else if (tenantSetting.Level == SettingsLevel.FolderOrDocument)
            {
                ItemURI uri = new ItemURI(tenantSetting.ItemUri);
                sc.SimpleUrl = uri.SimpleUrl;
                sc.FormatId = int.MinValue;
                plan.Entries.Add(sc);
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format(inPoint.Jobs.Properties.Resources.Exception_TenantSetting_InvalidSettingsLevel,
                    new object[] { tenantSetting.Id, tenantSetting.Level, tenantSetting.ToString() }));
            }
        }
        #endregion

        #region IJob implement

        /// <summary>
        /// Loads the stored progress, cleans the job's tenant or, when the job's tenant is 0, every
        /// tenant with a positive id, then writes the progress back. A new searcher cache and
        /// settings access are created for each run. Returns false on every path that completes.
        /// </summary>
        public bool Run()
        {
            var jobSettingsBin = m_JobObj.LoadJobSettings(JobDesc.JobId);
            JobDesc.Settings = jobSettingsBin;
            // When nothing can be read, a default settings object is used, so the run starts with
            // default progress for every tenant.
            VersionCleanUpJobSettings jobSettings = JobDesc.ReadSettingsXML<VersionCleanUpJobSettings>(true);
            if (jobSettings == null)
                jobSettings = new VersionCleanUpJobSettings();

            m_SearcherDictionary = new ConcurrentDictionary<int, Searcher>();
            m_Settings = new SettingsDataAccess();
            m_UriNorm = new ItemUriNormalizer();

            var um = m_ExternalModules.UserMod;
            if (um == null) throw new ArgumentNullException(Jobs.Properties.Resources.Exception_IdmUserModuleIsNUll);
            var man = um.manager();
            if (man == null) throw new ArgumentNullException(Jobs.Properties.Resources.Exception_IdmUserModuleManagerIsNUll);
            if (JobDesc.Tenant == 0)
            {
                foreach (var tenantDesc in man.ListTenantConfig(false).Where((c) => c.Id > 0))
                {
                    var progress = jobSettings.GetForTenant(tenantDesc.Id);
                    CleanupForTenant(tenantDesc, progress);
                }
            }
            else
            {
                var tenantDesc = man.GetTenantConfig(JobDesc.Tenant);
                var progress = jobSettings.GetForTenant(tenantDesc.Id);
                CleanupForTenant(tenantDesc, progress);
            }
            // Progress is saved only after all tenants are done; an exception escaping
            // CleanupForTenant skips the save.
            JobDesc.WriteSettingsXML(jobSettings);
            m_JobObj.SaveJobSettings(JobDesc.JobId, JobDesc.Settings);
            return false;
        }

        /// <summary>
        /// Cleans one tenant and records in tenantProgress the modification date of the last
        /// document it reached. With no plan entries only the progress is updated. Otherwise
        /// documents modified after the start are fetched in pages of 1000, oldest first; each is
        /// matched to a rule and its versions trimmed, and the lower date bound moves to the last
        /// document seen before the next page. A per-document error is logged and counted without
        /// stopping the loop; any other error ends the tenant, but the date reached is still
        /// stored.
        /// </summary>
        private void CleanupForTenant(TenantConfig tenantDesc, VersionCleanUpJobSettings.SettingProgress tenantProgress)
        {
            if (tenantDesc == null || tenantDesc.Id == 0) return;
            var settingCollection = GetKeepVersionSettings(tenantDesc);
            // Null means the settings changed or no progress exists; the scan then starts at
            // 2000-01-01 UTC.
            DateTime? start = CleanupForTenant_DateFrom(settingCollection, tenantProgress);
            if (!start.HasValue || start == DateTime.MinValue)
            {
                start = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }
            DateTime tenantDateTimeCurrentStart = start.Value;



            if (settingCollection.IsEmpty())
            {
                logger.Debug(() => string.Format(inPoint.Jobs.Properties.Resources.CleanupForTenant_TenantIsNotCheckedBecauseNoSettingIsSet, tenantDesc.Name, tenantDesc.Id));

                tenantProgress.Continue = tenantDateTimeCurrentStart;
                return;
            }
            // The area list is cut down below to hierarchies the searcher has mapped, and the
            // search runs over that list.
            var tenantAreaId = CleanupForTenant_GetTenantArea(tenantDesc.Id);
            // Counts for the end summary: documents without an applicable rule, documents whose
            // versions were cleaned, and documents where nothing was removed.
            long noSettingsFound = 0;
            long cleanedVersions = 0;
            long currentYouDontTouch = 0;
            try
            {
                var idxForTenant = GetTenantSearcher(tenantDesc.Id);

                SearchQuery query = CleanupForTenant_SetupQuery(tenantDesc.Id, start.Value, settingCollection, out SearchParam datesParam);

                // The archive connection is opened for the tenant administrator, so version
                // listing and removal run under that user.
                var tenantAdmin = Manager.GetUserById(tenantDesc.TenantAdminUser, null, null);
                var arch = NorneniaArchiveHelper.ConnectForUser(tenantAdmin, Environment.MachineName);

                tenantAreaId.RemoveAll(h => !idxForTenant.IsHierarchyIdMapped(h));
                while (CanContinue)
                {
                    // Page stays 0 in every request; paging works by raising the Modified lower
                    // bound in datesParam after each page.
                    List<List<NameValue>> searchResult = idxForTenant.SearchFreeText(0, null, tenantAreaId, query, new List<string> { ItemLuceneNames.ItemUri, ItemLuceneNames.Modified, ItemLuceneNames.Format, ItemLuceneNames.FullTextCommonnamesNew});
                    var results = searchResult;


                    foreach (var r in results)
                    {
                        if (!CanContinue) break;
                        var trid = "";
                        DateTime docModified = DateTime.MinValue;
                        try
                        {
                            string docUri = null;
                            int docFormatId = 0;
                            foreach (var nameValue in r)
                            {
                                if (string.Equals(nameValue.Name, ItemLuceneNames.ItemUri))
                                {
                                    docUri = nameValue.Value as string;
                                }
                                else if (string.Equals(nameValue.Name, ItemLuceneNames.Modified))
                                {
                                    docModified = Convert.ToDateTime(nameValue.Value);
                                }
                                else if (string.Equals(nameValue.Name, ItemLuceneNames.Format))
                                {
                                    docFormatId = Convert.ToInt32(nameValue.Value);
                                }
                            }
                            // A hit without URI or modification date throws into the per-result
                            // catch and counts as an error.
                            if (docUri == null || docModified == DateTime.MinValue)
                            {
                                throw new Exception(inPoint.Jobs.Properties.Resources.Exception_InvalidSearchResult + r.ToStringJoin(inPoint.Jobs.Properties.Resources.ValueSeparator) + inPoint.Jobs.Properties.Resources.Period);
                            }
                            Nornenia.API.ItemURI itemUri = new Nornenia.API.ItemURI(docUri);

                            var setting = settingCollection.FindEntry(docFormatId, itemUri.SimpleItemUrl);
                            // A KeepCount of -1 or a NoSetting type skips the document in the same
                            // way as a missing rule.
                            if (setting == null || setting.KeepType == CleanupKeepVersionType.NoSetting || setting.KeepCount == -1)
                            {
                                noSettingsFound++;
                                if (setting == null)
                                {
                                    logger.Debug(() => string.Format(inPoint.Jobs.Properties.Resources.CleanupForTenant_DocumentUriIsNotCleaned_BECAUSE_NoSettingsFound, tenantDesc.Name, tenantDesc.Id, docUri));
                                }
                                else
                                {
                                    logger.Debug(() => string.Format(inPoint.Jobs.Properties.Resources.CleanupForTenant_DocumentUriIsNotCleaned_BECAUSE_Setting, tenantDesc.Name, tenantDesc.Id, docUri, setting.KeepCount, setting.KeepType));
                                }
                            }
                            else
                            {
                                // The document id is kept so the error report can name it if the
                                // cleanup throws.
                                trid = itemUri.Eid?.DocID;
                                if (CleanupForTenant_HandleIFolderVersions(arch, itemUri, docModified, setting.KeepType, setting.KeepCount)) cleanedVersions++;
                                else currentYouDontTouch++;
                            }
                            
                            // Advances the resume point for the next page and for the stored
                            // progress; with ascending order this is the newest date handled so
                            // far.
                            tenantDateTimeCurrentStart = docModified;
                            Processed++;
                        }
                        catch (Exception ex)
                        {
                            // The resume point moves past a failing document too, so later runs do
                            // not retry it unless the settings change and the progress is reset.
                            if (docModified != DateTime.MinValue) tenantDateTimeCurrentStart = docModified;
                            ErrorCount++;
                            string log = string.Format(inPoint.Jobs.Properties.Resources.CleanupForTenant_Exception, new object[] { tenantDesc.Name, tenantDesc.Id, r[0].Value, ex.Message });
                            logger.Error(log, ex);
                            m_JobObj.LogError(JobDesc.JobId, ErrorCount, this.Processed, trid, inPoint.Jobs.Properties.Resources.JobError_Exception, log);
                        }

                    }
                    // A short page means the results are exhausted; only a full page of 1000 leads
                    // to another query.
                    if (results.Count < query.PageSize)
                    {
                        break;
                    }
                    // The operator is GreaterThan, so the next page starts strictly after this
                    // date.
                    datesParam.Values = tenantDateTimeCurrentStart;
                }
            }
            catch (Exception ex)
            {
                ErrorCount++;
                string log = String.Format(inPoint.Jobs.Properties.Resources.CleanupForTenant_Exception2, tenantDesc.Name, tenantDesc.Id, ex.Message);
                logger.Error(log, ex);

                m_JobObj.LogError(JobDesc.JobId, ErrorCount, this.Processed, null, inPoint.Jobs.Properties.Resources.JobError_Exception, log);
            }

            // The summary goes through LogError only when at least one of the three counters is
            // non-zero.
            if (cleanedVersions != 0 || noSettingsFound != 0 || currentYouDontTouch != 0)
            {
                string log = string.Format(inPoint.Jobs.Properties.Resources.CleanupForTenant_END, new object[] { tenantDesc.Name, tenantDesc.Id,
                    noSettingsFound, cleanedVersions, currentYouDontTouch,
                });
                m_JobObj.LogError(JobDesc.JobId, ErrorCount, this.Processed, null, inPoint.Jobs.Properties.Resources.JobError_Exception, log);
            }
            // Runs both after success and after a caught tenant-level error.
            tenantProgress.Continue = tenantDateTimeCurrentStart;
        }

        /// <summary>
        /// Decides where to resume. If the plan's setting ids are not equal to the stored ones, or
        /// either modification date is missing, the progress is reset and the new ids and date are
        /// stored; if only the newest modification date changed, the progress and date are reset
        /// while the ids stay. Otherwise the stored Continue date is returned, and null makes the
        /// tenant scan start from the beginning.
        /// </summary>
        private DateTime? CleanupForTenant_DateFrom(CleanupPlan settingCollection, VersionCleanUpJobSettings.SettingProgress tenantProgress)
        {
            var ids = settingCollection.GetSettingIds(out var lastModified);

            if (!CommonHelper.ArrayEquals(ids, tenantProgress.SettingsIds, true) || !lastModified.HasValue || !tenantProgress.SettingsLastModified.HasValue)
            {
                tenantProgress.Continue = default(DateTime?);
                tenantProgress.SettingsLastModified = lastModified;
                tenantProgress.SettingsIds = ids.ToArray();
                return null;
            }
            if (lastModified.Value != tenantProgress.SettingsLastModified.Value)
            {
                tenantProgress.Continue = default(DateTime?);
                tenantProgress.SettingsLastModified = lastModified;
            }
            return tenantProgress.Continue;
        }

        /// <summary>
        /// Builds the tenant-wide search for existing documents modified after from, excluding the
        /// JobVirtualDocument format, sorted by Modified ascending with 1000 hits per page. The
        /// Modified parameter is handed back through dateParam so the caller can move its bound
        /// between pages.
        /// </summary>
        private SearchQuery CleanupForTenant_SetupQuery(int tenant, DateTime from, CleanupPlan collection, out SearchParam dateParam)
        {
            var query = new SearchQuery()
            {
                Scope = SearchScope.WHOLE_TENANT,
                DelStatus = DeletedStatus.Exist,
                PageSize = 1000,
                Page = 0,
                NonBrowsable = true,
            };

            dateParam = new SearchParam()
            {
                NodeType = SearchNodeType.Item,
                CommonName = ItemLuceneNames.Modified,
                Occurance = SearchOccurance.MUST,
                ValType = Nornenia.Unify.Common.Search.ValueType.ValAndSortDateTime,
                Operator = SearchOperator.GreaterThan,
                Values = from,
            };
            query.AddSearchParam(dateParam);
            query.AddSearchParam(new SearchParam()
            {
                CommonName = ItemLuceneNames.FullTextCommonnamesNew,
                Occurance = SearchOccurance.MUST,
                ValType = Nornenia.Unify.Common.Search.ValueType.ValAndExactString,
                Operator = SearchOperator.EqualCaseInsensitive,
                Values = ItemType.Document,
            });
            query.AddSearchParam(new SearchParam
            {
                CommonName = ItemLuceneNames.Format,
                Occurance = SearchOccurance.MUST,
                ValType = Nornenia.Unify.Common.Search.ValueType.ValAndNumeric,
                Operator = SearchOperator.NotEquals,
                Values = (int)ItemFormatList.JobVirtualDocument,
            });

            query.Parameters.Add(new SearchParam()
            {
                NodeType = SearchNodeType.Item,
                Occurance = SearchOccurance.MUST,
                ValType = Nornenia.Unify.Common.Search.ValueType.ValAndNumeric,
                Operator = SearchOperator.QueryMatchAll,
                Values = 1,
            });


            // Narrowing is added only when there is no active primary rule; with one, every
            // document has a fallback rule, so the query stays unrestricted.
            if (collection != null && (collection.PrimaryEntry == null || collection.PrimaryEntry.KeepType == CleanupKeepVersionType.NoSetting))
            {
                List<int> formats = new List<int>();
                List<string> items = new List<string>();

                // Collects format ids and URLs only from entries whose type is not NoSetting.
                foreach (var setting in collection.Entries)
                {
                    if (setting.KeepType != CleanupKeepVersionType.NoSetting)
                    {
                        if (setting.FormatId != int.MinValue)
                        {
                            formats.Add(setting.FormatId);
                        }
                        if (setting.SimpleUrl != null)
                        {
                            items.Add(setting.SimpleUrl);
                        }
                    }
                }
                if (formats.Count > 0 || items.Count > 0)
                {
					if (formats.Count > 0)
					{
						query.Parameters.Add(CleanupForTenant_GetFormatNotFormatId(formats, SearchOccurance.SHOULD));
					}
					if (items.Count > 0)
					{
						query.Parameters.Add(CleanupForTenant_GetFormatNotItemUris(items, SearchOccurance.SHOULD));
					}
					query.Parameters.Add(new SearchParam
					{
						Occurance = SearchOccurance.MUST,
						Operator = SearchOperator.StartBrackets,
						CommonName = ItemLuceneNames.UriDel
					});
					query.Parameters.Add(new SearchParam
					{
						Occurance = SearchOccurance.MUST,
						Operator = SearchOperator.CloseBrackets,
						CommonName = ItemLuceneNames.UriDel
					});
				}
            }

            // The ascending Modified order is what lets the caller resume from the last date it
            // saw.
            query.Sorting = new List<SearchSort>()
            {
                new SearchSort() { NodeType = SearchNodeType.Item, CommonName = ItemLuceneNames.Modified, FieldType = TypeEnum.DateTime, Direction = ListSortDirection.Ascending },
            };
            return query;
        }

        /// <summary>
        /// Builds an exact, case-insensitive ItemUri parameter for the site-level URI of the given
        /// hierarchy and site, normalized by Searcher.ItemUriNormalize.
        /// </summary>
        private SearchParam CleanupForTenant_GetFormatIdAndItemUri(int hierarchyId, int siteId)
        {
            var found = new ItemURI(hierarchyId);
            found.AddItem(0, siteId.ToString());
            return new SearchParam()
            {
                CommonName = ItemLuceneNames.ItemUri,
                Occurance = SearchOccurance.MUST,
                ValType = Nornenia.Unify.Common.Search.ValueType.ValAndExactString,
                Operator = SearchOperator.EqualCaseInsensitive,
                Values = Searcher.ItemUriNormalize(found),

            };
        }
        /// <summary>
        /// ItemUri parameter with operator NotEquals over the normalized form of each given URL;
        /// the occurrence defaults to MUST.
        /// </summary>
        private SearchParam CleanupForTenant_GetFormatNotItemUris(List<string> items, SearchOccurance bracketsOccurance = SearchOccurance.MUST)
        {
            return new SearchParam
            {
                CommonName = ItemLuceneNames.ItemUri,
                Occurance = bracketsOccurance,
                ValType = Nornenia.Unify.Common.Search.ValueType.ValAndExactString,
                Operator = SearchOperator.NotEquals,
                Values = items.Select(s => {
                    return Searcher.ItemUriNormalize(new ItemURI(s));
                }).ToArray(),
            };
        }
        /// <summary>
        /// Format parameter with operator NotEquals over all given format ids; the occurrence
        /// defaults to MUST.
        /// </summary>
        private SearchParam CleanupForTenant_GetFormatNotFormatId(List<int> formatId, SearchOccurance bracketsOccurance = SearchOccurance.MUST)
        {
            return new SearchParam
            {
                CommonName = ItemLuceneNames.Format,
                Occurance = bracketsOccurance,
                ValType = Nornenia.Unify.Common.Search.ValueType.ValAndNumeric,
                Operator = SearchOperator.NotEquals,
                Values = formatId,
            };
        }
        /// <summary>
        /// Ids of the tenant's area hierarchies, leaving out those whose site type is NotType.
        /// </summary>
        private List<int> CleanupForTenant_GetTenantArea(int tenantId)
        {
            var ret = new List<int>();
            foreach (var v in m_ExternalModules.HierarchyMod.GetTenantHierarchies(tenantId, HierarchyCommon.HierarchyType.Area))
            {
                if (v.siteType != HierarchySiteType.NotType)
                {
                    ret.Add(v.hierarchyID);
                }
            }
            return ret;
        }

        /// <summary>
        /// Appends i to the list stored under key and drops the oldest element once the list holds
        /// more than size, so each key keeps its last size values. Example with size 2 and values
        /// 1, 2, 3 for one key: [1], then [1, 2], then [1, 2, 3] trimmed to [2, 3]. With size 0
        /// every list ends empty.
        /// </summary>
        private void CleanupForTenant_AddToSettings<T>(Dictionary<T, List<int>> sett, T key, int i, int size)
        {
            if (!sett.TryGetValue(key, out var vals))
            {
                vals = new List<int>(size + 1);
                sett.Add(key, vals);
            }
            vals.Add(i);
            if (vals.Count > size) vals.RemoveAt(0);
        }

        /// <summary>
        /// Concatenates all per-key lists; a value present under several keys appears several
        /// times.
        /// </summary>
        private List<int> CleanupForTenant_ManySettingsToList<T>(Dictionary<T, List<int>> sett)
        {
            var res = new List<int>();
            foreach (var v in sett.Values)
            {
                res.AddRange(v);
            }
            return res;

        }

        /// <summary>
        /// Works out which version numbers of one document survive and lets the archive remove the
        /// rest; returns true only when CleanVersion was called. The keep list holds 0 and the
        /// oldest version number plus the versions the rule selects. Nothing is removed when the
        /// document has no more versions than versionsToKeep or when every version is already in
        /// the keep list.
        /// </summary>
        private bool CleanupForTenant_HandleIFolderVersions(INorneniaArchive archive, Nornenia.API.ItemURI item, DateTime valuesModified, CleanupKeepVersionType type, int versionsToKeep)
        {
            logger.Debug(() => string.Format(inPoint.Jobs.Properties.Resources.CleanupForTenant_HandleIFolderVersions_DetailTrace,
                type, versionsToKeep, valuesModified, item
                ));
            IList<IDocumentDescription> versions = archive.VersionListDesc(item.Eid);


            if (versions.Count <= versionsToKeep)
            { // not enough versions, not much to do here!
                logger.Debug(() => string.Format(inPoint.Jobs.Properties.Resources.CleanupForTenant_NotToBeCleaned,
                    type, versionsToKeep, valuesModified, item, versions.Count
                    ));
                return false;
            }
            // Ascending order matters: the first element is the oldest version, and the per-key
            // trimming keeps the last, newest values.
            versions = versions.OrderBy((v) => v.Version).ToList();
            int idFirst = versions.First().Version;
            // Version 0 and the oldest version are kept for every rule type.
            var keepVersions = new List<int>(versionsToKeep) { 0, idFirst };

            if (type == CleanupKeepVersionType.KeepLastVersions)
            {
                // Adds the versionsToKeep - 1 newest versions. Example: versions 1 to 10, keep 3:
                // minIndex is 7, i runs over 9 and 8, adding 10 and 9; with 0 and 1 the keep list
                // is 0, 1, 9, 10 and versions 2 to 8 are removed.
                int minIndex = versions.Count - versionsToKeep;
                for (int i = versions.Count - 1; i > minIndex; i--)
                {
                    keepVersions.Add(versions[i].Version);
                }

            }
            else if (type == CleanupKeepVersionType.KeepDaysVersions)
            {

                // Groups by the calendar date of LastModifiedDate and keeps up to versionsToKeep
                // newest versions per day. Example: versions 1 and 2 on one day, 3, 4 and 5 on the
                // next, keep 2: lists [1, 2] and [4, 5], so only version 3 is removed.
                var sett = new Dictionary<DateTime, List<int>>();
                foreach (var versdesc in versions)
                {
                    CleanupForTenant_AddToSettings(sett, versdesc.LastModifiedDate.Date, versdesc.Version, versionsToKeep);
                }
                keepVersions.AddRange(CleanupForTenant_ManySettingsToList(sett));

            }
            else if (type == CleanupKeepVersionType.KeepUserVersions)
            {
                // Same per-key trimming keyed by LastModifiedUser: each user's newest
                // versionsToKeep versions stay.
                var sett = new Dictionary<string, List<int>>();
                foreach (var d in versions)
                {
                    CleanupForTenant_AddToSettings(sett, d.LastModifiedUser, d.Version, versionsToKeep);
                }
                keepVersions.AddRange(CleanupForTenant_ManySettingsToList(sett));
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format(inPoint.Jobs.Properties.Resources.Exception_CleanupForTenant_HandleIFolderVersions_InvalidType,
                    new object[] { type }
                    ));
            }

            // The debug listing labels the newest version as kept even when the keep list does not
            // contain it.
            if (logger.IsDebugEnabled)
            {
                StringBuilder logStr = new StringBuilder();
                var last = versions.Last();
                foreach (var desc in versions)
                {
                    var comp = keepVersions.Contains(desc.Version) || desc == last ? inPoint.Jobs.Properties.Resources.CleanupForTenant_TheVersionIsKept :
                    inPoint.Jobs.Properties.Resources.CleanupForTenant_TheVersionIsNotKept;
                    logStr.AppendFormat(inPoint.Jobs.Properties.Resources.CleanupForTenant_Stats, new object[] { desc.Version, desc.LastModifiedUser, desc.LastModifiedDate, comp, });
                }
                logger.Debug(logStr);
            }

            // Counts versions whose number is in the keep list; when that covers all versions, the
            // archive call is skipped.
            if (versions.Count(v => keepVersions.Contains(v.Version)) >= versions.Count)
            {
                logger.Debug(() => string.Format(inPoint.Jobs.Properties.Resources.CleanupForTenant_NotToBeCleaned, type, versionsToKeep, valuesModified, item, versions.Count
                    ));
                return false; // not enough versions are removed
            }

            // The keep list is passed as built, including 0 and any duplicates, so the archive
            // receives the versions to keep.
            archive.CleanVersion(item.Eid, keepVersions);
            return true;
        }

        #endregion
    }
}

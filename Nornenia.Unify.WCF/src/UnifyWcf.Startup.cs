/*
 * Part of the UnifyWcf service: it rebuilds the fulltext search queue for a tenant, sets up the
 * shared static state the service relies on, and answers small lookup and listing calls.
 * SearchRequestReIndex checks that the caller is a tenant admin. It then gathers one list of
 * insert actions per hierarchy inside a single transaction and hands each list to dataAccess;
 * ReadIndexActions turns query rows into those actions. InitializeStatics must run before anything
 * that reads configuration, the managers, settingsProviders or archiveConfig. OnConfigChanged
 * keeps archiveConfig current after the watched config file changes, and settings providers are
 * cached per tenant in a static concurrent dictionary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using HierarchyCommon;
using inPoint.Fulltext.API;
using Newtonsoft.Json;
using Nornenia.API;
using Nornenia.Config;
using Nornenia.DB;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using Nornenia; using static Nornenia.NorneniaStopWatch;
using workplace.AccessControlCommon;
using workplace.server.usermodule;
using UserManager = workplace.server.usermodule.Manager;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        public int SearchRequestReIndex(bool clearFulltextTables, List<int> hierarchyIds = null)
        {
            // The stopwatch scope encloses both catch blocks, so failed and unauthorized calls are
            // timed as well.
            using (new NorneniaStopWatch(stopWatchLog, "SearchReIndex", clearFulltextTables, hierarchyIds.ToStringJoin()))
            {
                int insertedCount = 0;
                try
                {
                    NorneniaUser norneniaUser = norneniaWcf.CurrentNorneniaUser;

                    // The admin check comes before any database work, so a refused caller opens no
                    // connection or transaction.
                    if (!UserManager.IsTenantAdmin(norneniaUser)) throw inPointFault.CreateFault(inPointStatus.UNAUTHORIZED, "Only tenant admin user can request a search reindex", "SearchReIndex");

                    List<HierarchyInfo> hierarchies = GetHierarchyInfos(norneniaUser.TenantId, hierarchyIds);

                    var connection = configuration.DbConnection;
                    // The outer try/finally owns the connection and the inner one owns the
                    // transaction; the return sits between them, so the transaction is disposed
                    // before the connection.
                    try
                    {
                        var transaction = connection.BeginTransaction();
                        try
                        {
                            if (clearFulltextTables)
                            {
                                // A null or empty hierarchyIds clears the queue for the whole
                                // tenant in one call; otherwise only the resolved hierarchies are
                                // cleared, one call each.
                                if (hierarchyIds == null || hierarchyIds.Count == 0)
                                {
                                    dataAccess.SearchDeleteQueueAll(connection, transaction, norneniaUser.TenantId);
                                }
                                else
                                {
                                    hierarchies.ForEach(h => dataAccess.SearchDeleteQueueByHierarchyId(connection, transaction, h.hierarchyID, norneniaUser.TenantId));
                                }
                            }

                            // The type test uses hierarchyType, but the fallback lookup matches on
                            // siteType across every hierarchy the module returns. First throws if
                            // no such hierarchy exists, and the general catch below turns that
                            // into a fault.
                            bool hasTenantAdministrationHierarchies = hierarchies.Any(h => h.hierarchyType == HierarchyType.TenantAdministration);
                            HierarchyInfo taHierarchy = !hasTenantAdministrationHierarchies ? HierarchyModule.HierarchyModule.GetServices().GetHierarchies().First(h => h.siteType == HierarchySiteType.TenantAdministration) : null;
                            HierarchyModule.Services moduleServices = HierarchyModule.HierarchyModule.GetServices();

                            foreach (HierarchyInfo hierarchyInfo in hierarchies)
                            {
                                List<Tuple<string, IndexAction, string>> insertList = new List<Tuple<string, IndexAction, string>>();
                                string sqlTablename = moduleServices.GetRootHierarchyLevel(hierarchyInfo.hierarchyID).FolderLevel.FullTableName;

                                // Non-DMS hierarchies index their own root rows directly, while
                                // DMS hierarchies index only the rows that fn_GetFiledFolderUri
                                // maps to filed folder URIs.
                                if (hierarchyInfo.hierarchyType != HierarchyType.DMS)
                                {
                                    //Load all Items from DB
                                    string sql = "select STARTFOLDERID from " + sqlTablename;
                                    // PaperArchive keeps every root row; other site types drop
                                    // rows flagged SHAREISDOCUMENT = 0 so that only folders are
                                    // indexed.
                                    if (hierarchyInfo.siteType != HierarchySiteType.PaperArchive) sql += " where SHAREISDOCUMENT = 0";
                                    using (IDataReader reader = connection.ExecuteSelect(transaction, sql))
                                    {
                                        while (reader.Read())
                                        {
                                            Nornenia.API.ItemURI itemUri = new Nornenia.API.ItemURI(hierarchyInfo.hierarchyID);
                                            // Each URI carries the hierarchy ID and the start
                                            // folder ID as key 0, with 0 passed as the fallback
                                            // argument. These actions carry null data, unlike the
                                            // ones ReadIndexActions builds.
                                            itemUri.AddItem(0, DBAccess.ConvertValue<int>(reader, 0, 0).ToString());

                                            insertList.Add(new Tuple<string, IndexAction, string>(itemUri.ShortItemUrl, IndexAction.Insert, null));
                                        }
                                    }

                                    // Tenant administration rows are added to every non-DMS
                                    // hierarchy's list only when the request did not already
                                    // include a tenant administration hierarchy.
                                    if (!hasTenantAdministrationHierarchies)
                                    {
                                        //Add a tenant administration item for each directory hierarchy
                                        string taTablename = moduleServices.GetRootHierarchyLevel(taHierarchy.hierarchyID).FolderLevel.FullTableName;
                                        // For hierarchy 7 this gives "1.0/7/shareID:1", and rows
                                        // whose SHAREUID equals it are left out.
                                        string itemUri = string.Format("1.0/{0}/shareID:1", hierarchyInfo.hierarchyID);

                                        using (DBAccess.NorneniaDBCommand cmd = connection.CreateCommand(transaction))
                                        {
                                            // Both values go through AddParameterIn, and whatever
                                            // it returns is placed where {1} and {2} stand. The
                                            // UtcNow bound limits the rows to those changed no
                                            // later than this moment.
                                            cmd.CommandText = string.Format("select dbo.fn_GetFiledFolderUri({0}.STARTFOLDERID),STARTFOLDERNAME, SHAREISDOCUMENT from {0} where SHAREUID<>{1} and TIMESTAMPCHANGED <= {2}", taTablename, cmd.AddParameterIn("@psUri", DbType.String, itemUri, 900), cmd.AddParameterIn("@pdDate", DbType.DateTime, DateTime.UtcNow));
                                            using (IDataReader reader = cmd.ExecuteReader())
                                            {
                                                ReadIndexActions(reader, insertList);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //Load all "virtual" items (Items that should be searchable, but are not physically in the database
                                    using (DBAccess.NorneniaDBCommand cmd = connection.CreateCommand(transaction))
                                    {
                                        cmd.CommandText = string.Format("select dbo.fn_GetFiledFolderUri({0}.STARTFOLDERID,SHAREUID),STARTFOLDERNAME, SHAREISDOCUMENT from {0} where TIMESTAMPCHANGED <= {1}", sqlTablename, cmd.AddParameterIn("@pdDate", DbType.DateTime, DateTime.UtcNow));
                                        using (IDataReader reader = cmd.ExecuteReader())
                                        {
                                            ReadIndexActions(reader, insertList);
                                        }
                                    }
                                }
                                // Each hierarchy's list is inserted separately and the counts are
                                // summed. The final argument is true only when the clear step
                                // above was skipped.
                                insertedCount += dataAccess.SearchInsertIndex(connection, transaction, norneniaUser.TenantId, insertList, !clearFulltextTables);
                            }
                            // Commit comes after all hierarchies are done, so an exception in any
                            // of them skips it and nothing from this call is committed here.
                            transaction.Commit();
                        }
                        finally
                        {
                            transaction?.Dispose();
                        }
                        return insertedCount;
                    }
                    finally
                    {
                        connection?.Dispose();
                    }
                }
                catch (FaultException<inPointFault> ex)
                {
                    // A null list is logged as "all". An empty list is joined as given, although
                    // the clear step above also treats it as all hierarchies.
                    string hierarchIdsText = hierarchyIds == null ? "all" : hierarchyIds.ToStringJoin();
                    log.Error($"SearchRequestReIndex failed for {hierarchIdsText}(clear {clearFulltextTables}): {ex.Message}", ex);
                    // Faults already in the service's fault type are logged and rethrown
                    // unchanged. Every other exception is wrapped by CreateAndLogFault below.
                    throw ex;
                }
                catch (Exception ex)
                {
                    string hierarchIdsText = hierarchyIds == null ? "all" : hierarchyIds.ToStringJoin();
                    throw norneniaWcf.CreateAndLogFault(ex, $"SearchRequestReIndex failed for {hierarchIdsText}(clear {clearFulltextTables})", nameof(SearchRequestReIndex));
                }
            }
        }

        /// <summary>
        /// Column 0 must hold an item URI whose first primary key converts to an int, column 1
        /// holds the share name and column 2 holds the document flag. For each row an insert action
        /// is added with the short URL and the JSON of IndexActionData.
        /// </summary>
        private void ReadIndexActions(IDataReader reader, IList<Tuple<string, IndexAction, string>> insertList)
        {
            while (reader.Read())
            {
                Nornenia.API.ItemURI itemUri = new Nornenia.API.ItemURI(DBAccess.ConvertValue<string>(reader, 0, ""));
                IndexActionData ida = new IndexActionData
                {
                    ShareName = DBAccess.ConvertValue<string>(reader, 1, ""),
                    ShareStartFolder = Convert.ToInt32(itemUri.PrimaryKeys.First().Value),
                    ShareIsDocument = DBAccess.ConvertValue<int>(reader, 2, 0) == 1
                };

                insertList.Add(new Tuple<string, IndexAction, string>(itemUri.ShortUrl, IndexAction.Insert, IndexActionData.ToJsonString(ida)));
            }
        }

        internal NorneniaWCF NorneniaWcfService => norneniaWcf;

        public List<SiteItem> SiteItems => norneniaWcf.SiteItems;
        public Dictionary<HierarchySiteType, int> StandardHierarchyIds => norneniaWcf.StandardHierarchyIds;
        public Dictionary<int, string> FolderTableNames => norneniaWcf.FolderTableNames;

        /// <summary>
        /// Routes a call on the underlying NorneniaWCF through Extensions.GetCachedOrCreate,
        /// passing the token along with it.
        /// </summary>
        private TResult CallNorneniaWcf<TResult>(string token, Func<INorneniaWCF, TResult> func) => Extensions.GetCachedOrCreate(norneniaWcf, token, func);

        public string WebConfig
        {
            get { return watchedFolder; }
            set { watchedFolder = value; }
        }

        /// <summary>
        /// The order matters: configuration is created first because every manager receives it, and
        /// permissionManager is built before shareManager and reminderManager, which take it as an
        /// argument.
        /// </summary>
        private static void InitializeStatics()
        {
            configuration = new UnifyWcfConfiguration();
            // This connection is used only for DataAccess.StaticInit and is disposed as soon as
            // that returns.
            using (var connection = configuration.DbConnection)
            {
                DataAccess.StaticInit(connection, configuration.DbScheme);
            }

            elementManager = new ElementManager(configuration);

            ftSearchService = new NorneniaFTSearchWcf();

            permissionManager = new PermissionManager(workplace.AccessControlModule.AccessControlModule.PermissionManagerDataAccess, configuration);
            shareManager = new ShareManager(configuration, permissionManager);

            reminderManager = new ReminderManager(configuration, permissionManager);

            settingsProviders = new System.Collections.Concurrent.ConcurrentDictionary<int, SettingsProvider>();

            // The change handler is attached after LoadAndWatch, and archiveConfig is then read
            // once directly so it holds a value before any change fires.
            configLoader = new NorneniaConfigLoader<Nornenia.Archive.NorneniaConfigSection>();
            configLoader.LoadAndWatch(wpcommon.ConfigurationFileManager.ConfigFile);
            configLoader.ConfigChanged += OnConfigChanged;
            archiveConfig = configLoader.NorneniaSection.archives.FindByName(NorneniaWCF.ARCHIVE_NAME);

            // A missing archive section or a missing INTERNAL_TASK_APP group stops initialization
            // with an exception, so defaultGroupId is set only when both are found.
            if (archiveConfig == null) throw new Exception($"Configuration error. Unable to read {NorneniaWCF.ARCHIVE_NAME} archive config.");

            var group = UserModule.instance().manager().GetGroupInfo("INTERNAL_TASK_APP");
            if (group == null)
                throw new Exception(
                    $"Configuration error. Unable to read {NorneniaWCF.ARCHIVE_NAME} archive group INTERNAL_TASK_APP .");
            defaultGroupId = group.ID;
        }

        public SettingsProvider GetSettingsProvider(int tenantId)
        {
            return GetSettingsProvider(norneniaWcf, tenantId);
        }

        /// <summary>
        /// GetOrAdd keeps one provider per tenant. The first caller's NorneniaWCF is captured in
        /// that provider, and later calls for the tenant get the stored one whatever instance they
        /// pass. Under concurrent first calls the factory can run more than once, but only one
        /// result is kept.
        /// </summary>
        public static SettingsProvider GetSettingsProvider(NorneniaWCF norneniaWCF, int tenantId)
        {
            return settingsProviders.GetOrAdd(tenantId, t => new SettingsProvider(norneniaWCF, t));
        }

        /// <summary>
        /// Every cached provider is passed to a resetter that holds the changed setting name, so
        /// all tenants see the change and none are removed from the cache.
        /// </summary>
        private void UpdateSettingsProviders(string settingName)
        {
            SettingsResetter resetter = new SettingsResetter { Name16 = settingName };
            settingsProviders.Foreach(resetter.ResetProvider);
        }

        public HierarchySiteType GetHierarchySiteType(string itemUri)
        {
            // A null or empty URI, or one that fails to parse, gives the enum's default value
            // instead of an exception; only the parse failure is logged.
            if (string.IsNullOrEmpty(itemUri)) return default(HierarchySiteType);
            try
            {
                Nornenia.API.ItemURI itemURI = new Nornenia.API.ItemURI(itemUri);
                return GetHierarchySiteType(itemURI);
            }
            catch (Exception ex)
            {
                log.Exception(ex, $"GetHierarchySiteType failed for itemUri {itemUri.ToStringEx()}");
                return default(HierarchySiteType);
            }
        }

        public HierarchySiteType GetHierarchySiteType(Nornenia.API.ItemURI itemURI)
        {
            // The site type is looked up from the URI's hierarchy ID alone; a null URI gives the
            // default value.
            if (itemURI != null) return Extensions.GetSiteTypeById(norneniaWcf, itemURI.HierarchyID);
            return default(HierarchySiteType);
        }

        public HierarchySiteType GetHierarchySiteType(HierarchyElement element)
        {
            if (element != null) return GetHierarchySiteType(element.ItemUri);
            return default(HierarchySiteType);
        }

        /// <summary>
        /// Each read of this property runs the query again through configuration.DBAccess; nothing
        /// here stores the result.
        /// </summary>
        internal static Dictionary<int, Tuple<string, string, string>> FieldLabels
        {
            get
            {
                return configuration.DBAccess(null, (connection, transaction) => DataAccess.GetUserIdNameDisplayNames(connection, transaction));
            }
        }

        /// <summary>
        /// When the requested name starts with the logging abstractions name (case-insensitive),
        /// the prefix is swapped for "log4net" and the rest is kept. For example,
        /// "Microsoft.Extensions.Logging.Abstractions, Version=..." is loaded as "log4net,
        /// Version=...". Returning null leaves every other name unresolved by this handler.
        /// </summary>
        private static System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            string testName = "Microsoft.Extensions.Logging.Abstractions";
            if (args.Name.StartsWith(testName,StringComparison.CurrentCultureIgnoreCase))
            {
                return System.Reflection.Assembly.Load("log4net" + args.Name.Substring(testName.Length));
            }
            return null;
        }

        /// <summary>
        /// Unlike InitializeStatics, this does not reject a missing archive entry; archiveConfig
        /// simply takes whatever FindByName returns.
        /// </summary>
        private static void OnConfigChanged()
        {
            archiveConfig = configLoader.NorneniaSection.archives.FindByName(NorneniaWCF.ARCHIVE_NAME);
        }

        public bool Ping()
        {
            return true;
        }

        public string WhoAmI()
        {
            // The name comes from the user bound to the current call on norneniaWcf.
            NorneniaUser norneniaUser = norneniaWcf.CurrentNorneniaUser;

            return norneniaUser.Name;
        }

        [Obsolete("Use ListElementFormatsHierarchy")]
        public List<ElementFormatInfo> ListElementFormats(ElementType type, int siteId)
        {
            throw new NotImplementedException("Foo");
        }

        /// <summary>
        /// The tenant comes from the calling user, not from the URI. The debug messages are
        /// lambdas, so whether the result is serialized to JSON is left to the logger.
        /// </summary>
        public List<ElementFormatInfo> ListElementFormats(string itemUri)
        {
            log.MyInfo("Request", nameof(ListElementFormats));
            log.Debug(() => $"ListElementFormats request for {itemUri}");
            var elementFormats = elementFormatManager.ListElementFormatInfos(itemUri, norneniaWcf.CurrentNorneniaUser.TenantId);
            log.MyInfo("Found", nameof(ListElementFormats));
            log.Debug(() => $"ListElementFormats returns {JsonConvert.SerializeObject(elementFormats)} for {itemUri}");
            return elementFormats;
        }

        /// <summary>
        /// Same flow as the URI overload, but formats are selected by one element type, site and
        /// hierarchy, within the caller's tenant.
        /// </summary>
        public List<ElementFormatInfo> ListElementFormatsHierarchy(ElementType type, int siteId, int hierarchyId)
        {
            log.MyInfo("Request", nameof(ListElementFormatsHierarchy));
            log.Debug(() => $"ListElementFormatsHierarchy request {type},siteId={siteId},hierarchyId={hierarchyId}");
            var elementFormats = elementFormatManager.ListElementFormatInfos(type, siteId, hierarchyId, norneniaWcf.CurrentNorneniaUser.TenantId);
            log.MyInfo("Found", nameof(ListElementFormatsHierarchy));
            log.Debug(() => $"ListElementFormatsHierarchy returns {JsonConvert.SerializeObject(elementFormats)} for siteId={siteId},hierarchyId={hierarchyId}");
            return elementFormats;
        }

        /// <summary>
        /// Set-based variant of the overload above: several element types are requested in one
        /// call, and the set is joined into the debug text.
        /// </summary>
        public List<ElementFormatInfo> ListElementFormatsHierarchy(HashSet<ElementType> types, int siteId, int hierarchyId)
        {
            log.MyInfo("Request", nameof(ListElementFormatsHierarchy));
            log.Debug(() => $"ListElementFormatsHierarchy request {types.ToStringJoin()},siteId={siteId},hierarchyId={hierarchyId}");
            var elementFormats = elementFormatManager.ListElementFormatInfos(types, siteId, hierarchyId, norneniaWcf.CurrentNorneniaUser.TenantId);
            log.MyInfo("Found", nameof(ListElementFormatsHierarchy));
            log.Debug(() => $"ListElementFormatsHierarchy returns {JsonConvert.SerializeObject(elementFormats)} for siteId={siteId},hierarchyId={hierarchyId}");
            return elementFormats;
        }
    }
}

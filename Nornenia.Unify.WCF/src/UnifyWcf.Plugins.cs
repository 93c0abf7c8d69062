/*
 * Lists the search forms a signed-in user may see and builds the set of server-side plugin
 * assemblies a client may load, with a cache and a file watcher that clears it. Search forms for
 * the user's tenant are filtered by context: standard forms pass as they are, special forms are
 * checked against per-site search-scope settings, and shared forms need read access to their
 * folder. Plugin lists are put together in layers: base plugins, then version-specific DEFAULT
 * plugins, then tenant or public uploads, where a later layer replaces an entry with the same
 * relative path. Every cache key written is kept in cacheKeys, so that any file change under
 * DataRoot can remove them all at once.
 */
using log4net;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using workplace;
using workplace.AccessControlModule;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region Suchen
        /// <summary>
        /// Returns the tenant's search forms that the current user may use. Null entries, forms
        /// without a Form object, and special or shared forms without an ItemURI are left out. When
        /// removeFormInfo is true, each returned entry has its Form set to null before it is added,
        /// so callers get only the header data.
        /// </summary>
        public List<SearchFormInfo> ListSearchFormInfos(bool removeFormInfo)
        {
            log.MyInfo("Start", "listSearchFormInfos");
            log.Debug(() => $"listSearchFormInfos: removeFormInfo = {removeFormInfo})");
            var result = new List<SearchFormInfo>();
            var norneniaUser = norneniaWcf.CurrentNorneniaUser;

            using (NorneniaDBConnection dbConnection = configuration.DbConnection)
            {
                // Forms are read only for the current user's tenant; an empty list skips all
                // permission work and returns an empty result.
                var searchFormInfos = dataAccess.GetSearchFormInfos(dbConnection, tenantId: norneniaUser.TenantId);
                if (searchFormInfos.Count > 0)
                {
                    //  Suchbereiche für den angemeldeten Benutzer abfragen
                    Dictionary<HierarchySiteType, bool> hasConfigruredSearchScopes = null;

                    // Read right only; this list is used only by the shared-form folder check
                    // below.
                    var folderAcl = new List<FolderAcl>() { FolderAcl.GetFolderAcl(FolderRights.Read) };

                    using (SecurityManager securityManager = new SecurityManager(dbConnection))
                    {
                        foreach (var searchFormInfo in searchFormInfos)
                        {
                            // An entry with a null Form also falls through without being added,
                            // because the branch below has no else.
                            if (searchFormInfo == null) continue;
                            if (searchFormInfo.Form != null)
                            {
                                // An empty or null context is treated as an unrestricted form and
                                // is added at the end of this branch.
                                if (!String.IsNullOrEmpty(searchFormInfo.Form.SearchContextForm))
                                {
                                    // Both the German label and the enum name are accepted for
                                    // each context, so data written either way is matched.
                                    if (searchFormInfo.Form.SearchContextForm.Equals("Standard") || searchFormInfo.Form.SearchContextForm.Equals(Nornenia.Unify.Common.Search.SearchScope.standard.ToString()))
                                    {
                                        // always return standard taks
                                        if (removeFormInfo) searchFormInfo.Form = null;
                                        result.Add(searchFormInfo);
                                    }
                                    else if (searchFormInfo.Form.SearchContextForm.Equals("Spezial") || searchFormInfo.Form.SearchContextForm.Equals(Nornenia.Unify.Common.Search.SearchScope.special.ToString()))
                                    {
                                        #region Special Tasks
                                        // prüfe der Rechte des Nutzers an die Such-Task
                                        if (!String.IsNullOrEmpty(searchFormInfo.Form.ItemURI))
                                        {
                                            // The scope settings are loaded at most once per call,
                                            // on the first special form, and are then reused for
                                            // every later special form in the loop.
                                            if (hasConfigruredSearchScopes == null)
                                            {
                                                hasConfigruredSearchScopes = new Dictionary<HierarchySiteType, bool>();

                                                string configuredSearchScopePublic = SettingsName.installation_search_scopes.ToString();
                                                string configuredSearchScopeUser = SettingsName.user_installation_search_scopes.ToString();

                                                string configuredDokumentArchiveSearchScopePublic = SettingsName.installation_search_scopes_document_archive.ToString();
                                                string configuredDokumentArchiveSearchScopeUser = SettingsName.user_installation_search_scopes_document_archive.ToString();
                                                try
                                                {
                                                    // All four settings are fetched in one call; a
                                                    // setting that is missing from the returned map is
                                                    // only logged, and its site type gets no entry.
                                                    var search_scope_list = Setting_GetValues(new[] { configuredSearchScopePublic, configuredSearchScopeUser, configuredDokumentArchiveSearchScopePublic, configuredDokumentArchiveSearchScopeUser });
                                                    int currentUserId = norneniaWcf.CurrentNorneniaUser.Id.Value;
                                                    if (search_scope_list.TryGetValue(configuredSearchScopePublic, out string configured_search_scope_setting_public))
                                                    {
                                                        // Each setting is mapped to one site type: public
                                                        // search scope to Hierarchy, user search scope to
                                                        // Ergebnis, public archive scope to
                                                        // Dokumentenarchiv, and user archive scope to
                                                        // Postkorb.
                                                        hasConfigruredSearchScopes.Add(HierarchySiteType.Hierarchy, this.IsSettingAllowedForUser(configured_search_scope_setting_public, currentUserId));
                                                    }
                                                    else
                                                    {
                                                        log.Error(() => $"searchScopeSetting {configuredSearchScopePublic} was empty.");
                                                    }

                                                    if (search_scope_list.TryGetValue(configuredSearchScopeUser, out string configured_search_scope_setting_user))
                                                    {
                                                        hasConfigruredSearchScopes.Add(HierarchySiteType.Ergebnis, this.IsSettingAllowedForUser(configured_search_scope_setting_user, currentUserId));
                                                    }
                                                    else
                                                    {
                                                        log.Error(() => $"searchScopeSetting {configuredSearchScopeUser} was empty.");
                                                    }

                                                    if (search_scope_list.TryGetValue(configuredDokumentArchiveSearchScopePublic, out string configured_dokumentarchive_scope_setting_public))
                                                    {
                                                        hasConfigruredSearchScopes.Add(HierarchySiteType.Dokumentenarchiv, this.IsSettingAllowedForUser(configured_dokumentarchive_scope_setting_public, currentUserId));
                                                    }
                                                    else
                                                    {
                                                        log.Error(() => $"searchScopeSetting {configuredDokumentArchiveSearchScopePublic} was empty.");
                                                    }

                                                    if (search_scope_list.TryGetValue(configuredDokumentArchiveSearchScopeUser, out string configured_dokumentarchive_scope_setting_user))
                                                    {
                                                        hasConfigruredSearchScopes.Add(HierarchySiteType.Postkorb, this.IsSettingAllowedForUser(configured_dokumentarchive_scope_setting_user, currentUserId));
                                                    }
                                                    else
                                                    {
                                                        log.Error(() => $"searchScopeSetting {configuredDokumentArchiveSearchScopeUser} was empty.");
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // If loading fails, the dictionary stays non-null
                                                    // but partly filled, so it is not retried in this
                                                    // call, and forms for the missing site types are
                                                    // left out.
                                                    log.Exception(ex, $"Error trying to get SearchScope settings from DatabaseManager.");
                                                }
                                            }

                                            try
                                            {
                                                // The form's ItemURI decides which scope setting
                                                // applies; a site with no entry is logged and the
                                                // form is not returned.
                                                var site = GetHierarchySiteType(searchFormInfo.Form.ItemURI);
                                                if (hasConfigruredSearchScopes.TryGetValue(site, out bool value))
                                                {
                                                    if (value)
                                                    {
                                                        if (removeFormInfo) searchFormInfo.Form = null;
                                                        result.Add(searchFormInfo);
                                                    }
                                                }
                                                else
                                                {
                                                    log.Error(() => $"Missing paramter in hasConfiguredSearchScopes {site}");
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                log.Exception(ex, $"Error determining HierarchySite of search form '{searchFormInfo.Form.Header.ToStringEx()}'.");
                                            }
                                        }
                                        #endregion Special Tasks
                                    }
                                    else if (searchFormInfo.Form.SearchContextForm.Equals("Shared") || searchFormInfo.Form.SearchContextForm.Equals(Nornenia.Unify.Common.Search.SearchScope.shared.ToString()))
                                    {
                                        #region Shared Tasks
                                        // prüfe der Rechte des Nutzers an die Such-Tasks
                                        if (!String.IsNullOrEmpty(searchFormInfo.Form.ItemURI))
                                        {

                                            // um die Prüfung abzukürzen, für jeden abgerufenen Ordner prüfen nicht ob es ein Ordner ist.
                                            // wird sich später beim Rechtezugriff der von der Task gestarteteten Suche zeigen.

                                            try
                                            {
                                                FolderInfo aclFolderInfo = null;
                                                // The shared form is shown only if the user holds
                                                // read rights on the folder its ItemURI points to.
                                                // Whether that item really is a folder is not
                                                // checked here.
                                                if (securityManager.TryAuthorizeFolder(norneniaUser, new ItemURI(searchFormInfo.Form.ItemURI), folderAcl, true, out aclFolderInfo))
                                                {
                                                    if (removeFormInfo) searchFormInfo.Form = null;
                                                    result.Add(searchFormInfo);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                log.Exception(ex, $"Error determining HierarchySite of search form '{searchFormInfo.Form.Header.ToStringEx()}'.");
                                            }
                                        }
                                        #endregion Shared Tasks
                                    }
                                }
                                else
                                {
                                    // Forms with no search context are always returned.
                                    if (removeFormInfo) searchFormInfo.Form = null;
                                    result.Add(searchFormInfo);
                                }
                            }
                        }
                    }
                }
            }

            log.MyInfo("End", "listSearchFormInfos");
            log.Debug(() => $"listSearchFormInfos: Result = {result})");

            return result;
        }
        /// <summary>
        /// Turns a scope setting into a yes or no answer for one user. A value of -1 blocks
        /// everyone, 0 allows everyone, and any other value is read as a user group id. For
        /// example, "42" allows the user only if they are a member of group 42.
        /// </summary>
        private bool IsSettingAllowedForUser(string searchScopeSetting, int currentUserId)
        {
            // The value 0 is handed to ConvertSetting together with the setting text.
            int search_scope_setting_id = searchScopeSetting.ConvertSetting<int>(0);
            if (search_scope_setting_id == -1) return false;
            if (search_scope_setting_id == 0) return true;
            else return this.UserGroup_IsUserInGroup(currentUserId, search_scope_setting_id);
        }

        /// <summary>
        /// Runs for every FileSystemWatcher event under DataRoot. It removes every cache entry
        /// recorded in cacheKeys, so the next plugin request rebuilds its list from disk.
        /// </summary>
        void OnPluginFileChanged(object source, FileSystemEventArgs eventArgs)
        {
            try
            {
                var file = new FileInfo(eventArgs.FullPath);
                // The attribute test runs only for paths that still exist as a file or a
                // directory. Deleted or renamed-away paths therefore always clear the cache, while
                // hidden or system files, such as editor temp files, are ignored.
                if ((file.Exists || Directory.Exists(file.FullName)) && (file.Attributes.HasFlag(FileAttributes.Hidden) || file.Attributes.HasFlag(FileAttributes.System)))    // Hidden/System
                {
                    log.InfoFormat("DataRootWatcher ignored: {0} Attribute {1} {2}.", file.FullName, file.Attributes, eventArgs.ChangeType);
                    return;
                }
                log.InfoFormat("DataRootWatcher Clear Cache Content by: {0} {1}.", file.FullName, eventArgs.ChangeType);
                // This covers the shared base plugin map as well as every per-version and
                // per-tenant list added since the last clear.
                foreach (var cacheKey in cacheKeys)
                {
                    ServerCache.Remove(cacheKey);
                }
                // A new list replaces the old one, so keys added from now on start a fresh set.
                cacheKeys = new List<string>();
            }
            catch (Exception ex)
            {
                log.Exception(ex, "DataRootWatcher_OnChange");
            }
        }

        /// <summary>
        /// Creates the watcher only once, using double-checked locking: the outer null test avoids
        /// the lock on later calls, and the inner test stops two threads that both passed the outer
        /// test from creating two watchers.
        /// </summary>
        private void StartPluginWatcher(string dataRootPath)
        {
            if (fileWatcher == null)
            {
                lock (watcherLock)
                {
                    if (fileWatcher == null)
                    {
                        log.InfoFormat("Init DataRootWatcher at: {0}.", dataRootPath);
                        fileWatcher = new FileSystemWatcher(dataRootPath);
                        fileWatcher.IncludeSubdirectories = true;
                        // Creating, deleting, renaming, resizing or rewriting any file or folder
                        // in the tree raises an event.
                        fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size |
                                                NotifyFilters.LastWrite;
                        fileWatcher.Changed += OnPluginFileChanged;
                        fileWatcher.Deleted += OnPluginFileChanged;
                        fileWatcher.Created += OnPluginFileChanged;
                        fileWatcher.Renamed += OnPluginFileChanged;
                        fileWatcher.EnableRaisingEvents = true;
                    }
                }
            }
        }
        #endregion

        #region Plugins
        /// <summary>
        /// Same as GetPluginInfosForVersion with an empty version, which makes GetPluginDirectory
        /// fall back to the plain DataRoot folder.
        /// </summary>
        public PluginInfo[] GetPluginInfos()
        {
            return this.GetPluginInfosForVersion("");
        }
        /// <summary>
        /// Returns the plugins for the caller's tenant and the given client version, taken from the
        /// cache when possible. On a cache miss the list is built in layers, keyed by PathName plus
        /// FileName, so that a later layer replaces an earlier entry with the same key. Returns
        /// null if the build throws.
        /// </summary>
        public PluginInfo[] GetPluginInfosForVersion(string fileVersion)
        {
            log.MyInfo("Start", "GetPluginInfos");
            log.Debug(() => $"GetPluginInfos: fileVersion = {fileVersion})");
            PluginInfo[] pluginInfos = null;

            var tenantId = norneniaWcf.CurrentNorneniaUser.TenantId;
            // Cache all plugins after startup
            string cachekeyversion = $"PluginInfos_{fileVersion}_{tenantId}";

            // Each version and tenant pair has its own key; for example, version "2.3.1" and
            // tenant 7 give "PluginInfos_2.3.1_7".
            pluginInfos = ServerCache.Get<PluginInfo[]>(cachekeyversion);
            if (pluginInfos == null)
            {
                log.Debug(() => $"GetPluginInfos: get Plugins from cache failed");
                try
                {
                    // plugins could only be on server in dataRoot/DEFAULT/Plugins or dataRoot/TENANT/Plugins
                    string publicPluginsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataRoot/DEFAULT/Plugins"); // Plugins are always in the startup directory

                    Dictionary<string, PluginInfo> plugins = new Dictionary<string, PluginInfo>();

                    // wird benötigt um im Designer die ale zulässigen Struktur und Dokumentenfelder laden zu können. (s. TAG_Sonderbehandlung_Designer)
                    Dictionary<string, PluginInfo> cachedPlugins = ServerCache.Get<Dictionary<string, PluginInfo>>("cachedPlugins");
                    // The base plugins under the startup directory are scanned once and then
                    // shared by every tenant and version until the watcher clears the cache.
                    if (cachedPlugins == null)
                    {
                        if (Directory.Exists(publicPluginsPath))
                        {
                            log.Info(() => $"GetPluginInfos: search Plugins in '{publicPluginsPath}'.");
                            foreach (var dllFile in Directory.EnumerateFiles(publicPluginsPath, "*.dll",
                                                    SearchOption.AllDirectories))
                            {
                                // A null result from BuildPluginInfo means the DLL is skipped.
                                var plugin = BuildPluginInfo(dllFile, publicPluginsPath);
                                if (plugin != null)
                                {
                                    // Base plugins are always filed under DEFAULT, so a version or
                                    // tenant plugin that reports the same PathName and FileName
                                    // replaces them.
                                    plugin.PathName = "DEFAULT";
                                    plugins[plugin.PathName + plugin.FileName] = plugin;
                                }
                            }
                        }
                        // The cached map is a copy, so entries added later for one tenant or
                        // version never show up in the shared base map.
                        cachedPlugins = new Dictionary<string, PluginInfo>(plugins);
                        ServerCache.SetPermanent("cachedPlugins", cachedPlugins);
                        cacheKeys.Add("cachedPlugins");
                    }
                    else
                    {
                        // A copy again, so the overrides below leave the cached base map
                        // unchanged.
                        plugins = new Dictionary<string, PluginInfo>(cachedPlugins);
                    }

                    // This may be a version-specific folder such as DataRoot_2.3, or the plain
                    // DataRoot folder.
                    string parentDirectory = GetPluginDirectory(fileVersion);

                    if (Directory.Exists(parentDirectory))
                    {
                        log.Info(() => $"GetPluginInfos: search Plugins in '{parentDirectory}'.");


                        // DEFAULT Plugins
                        var publicTenantPluginsPath = Path.Combine(parentDirectory, "DEFAULT");
                        if (Directory.Exists(publicTenantPluginsPath))
                        {
                            foreach (var dllFile in Directory.EnumerateFiles(publicTenantPluginsPath, "*.dll",
                                                    SearchOption.AllDirectories))
                            {
                                // The base path here is the parent directory and not the DEFAULT
                                // folder, so PathName is expected to start with "DEFAULT" and to
                                // match the keys of the base plugins.
                                var plugin = BuildPluginInfo(dllFile, parentDirectory);
                                if (plugin != null)
                                {
                                    log.Debug(() => $"GetPluginInfos:  found Plugin '{plugin.FileName}' at '{plugin.PathName}'.");
                                    plugins[plugin.PathName + plugin.FileName] = plugin;
                                }
                            }
                        }

                        // tenant Plugins
                        string tenantFolderName = $"DataRoot_{tenantId.ToString()}";
                        string tenantUploadsFolder = Path.Combine(parentDirectory, tenantFolderName);
                        // If a tenant folder exists it is used in place of the public Uploads
                        // folder; the two are never merged.
                        if (Directory.Exists(tenantUploadsFolder))
                        {
                            foreach (var dllFile in Directory.EnumerateFiles(tenantUploadsFolder, "*.dll",
                                                    SearchOption.AllDirectories))
                            {
                                var plugin = BuildPluginInfo(dllFile, parentDirectory);
                                if (plugin != null)
                                {
                                    // Renaming the prefix makes a tenant plugin replace the
                                    // DEFAULT one. For example, with tenant 7,
                                    // "DataRoot_7/Reports" becomes "DEFAULT/Reports".
                                    if (plugin.PathName.StartsWith(tenantFolderName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // replace "DataRoot_<TenantId>" in plugin.PathName by "DEFAULT"
                                        plugin.PathName = plugin.PathName.Replace(tenantFolderName, "DEFAULT");
                                    }

                                    log.Debug(() => $"GetPluginInfos:  found Tenant Plugin '{plugin.FileName}' at '{plugin.PathName}'.");
                                    plugins[plugin.PathName + plugin.FileName] = plugin;
                                }
                            }
                        }
                        else
                        {
                            // Public uploads are used only when the tenant has no folder of its
                            // own.
                            string publicUploadsFolder = Path.Combine(parentDirectory, "Uploads");
                            if (Directory.Exists(publicUploadsFolder))
                            {
                                foreach (var dllFile in Directory.EnumerateFiles(publicUploadsFolder, "*.dll",
                                                        SearchOption.AllDirectories))
                                {
                                    var plugin = BuildPluginInfo(dllFile, parentDirectory);
                                    if (plugin != null)
                                    {
                                        // "Uploads/Reports" becomes "DEFAULT/Reports", so uploads
                                        // replace DEFAULT entries on the same path in the same
                                        // way.
                                        if (plugin.PathName.StartsWith("Uploads", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // replace "Uploads" in plugin.PathName by "DEFAULT"
                                            plugin.PathName = plugin.PathName.Replace("Uploads", "DEFAULT");
                                        }

                                        log.Debug(() => $"GetPluginInfos:  found public uploads Plugin '{plugin.FileName}' at '{plugin.PathName}'.");
                                        plugins[plugin.PathName + plugin.FileName] = plugin;
                                    }
                                }
                            }
                        }
                    }
                    // Only a list that was built without errors is cached. The watcher starts on
                    // the first successful build and covers the whole DataRoot tree below the
                    // startup directory.
                    pluginInfos = plugins.Values.ToArray();
                    ServerCache.SetPermanent(cachekeyversion, pluginInfos);
                    cacheKeys.Add(cachekeyversion);
                    StartPluginWatcher(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataRoot")); // original parentDirectory should always by subdir of BaseDir
                }
                catch (Exception e)
                {
                    // Errors are only logged, so the method returns null and nothing is cached;
                    // the next call tries the full build again.
                    log.Exception(e, "GetPluginInfos");
                }
            }

            log.Info(() => $"GetPluginInfos: Results");
            return pluginInfos;
        }

        /// <summary>
        /// Picks the most specific existing versioned DataRoot folder, and uses the plain DataRoot
        /// folder if none exists. The version is used only if it contains a dot, has no '*' and has
        /// no directory separator, so it cannot reach outside the startup directory.
        /// </summary>
        private string GetPluginDirectory(string fileVersion)
        {
            string parentDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataRoot");
            if (!string.IsNullOrEmpty(fileVersion))
            {
                if (fileVersion.Contains('.') && !fileVersion.Contains("*") && fileVersion.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) < 0)
                {
                    var strings = fileVersion.Split('.');
                    // Trailing parts are dropped one at a time. For example, "2.3.1" tries
                    // DataRoot_2.3.1, then DataRoot_2.3, then DataRoot_2, and returns the first
                    // one that exists.
                    for (int i = strings.Length; i > 0; i--)
                    {
                        var searchPath = parentDirectory + @"_" + string.Join(".", strings.Take(i));
                        if (Directory.Exists(searchPath))
                            return searchPath;
                        log.Info(() => $"GetPluginInfos:  skip search '{searchPath}'");
                    }
                }
            }
            // Reached for an empty version, a version without a dot, one that fails the checks
            // above, or when no versioned folder exists.
            return parentDirectory;
        }
        #endregion Plugins
    }
}

/*
 * Serves the WCF operations that read, write and delete settings, each keyed by name plus tenant,
 * hierarchy, site, format, user and item URI, and turns any failure into a typed fault. Every
 * operation first normalizes the item URI with ItemUriUtil, takes the caller from norneniaWcf,
 * resolves ids and delegates to SettingsDataAccess. Writes and deletes run on one connection and
 * transaction: they authorize non-root callers, change rows, update the fulltext index and commit.
 * After the commit they refresh and notify the settings providers and call DeleteAllSearchers.
 * BuildFaultException maps each caught exception type to a status code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.ServiceModel;
using HierarchyModule.Settings;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using workplace.searchboxmodule;
using workplace.server.usermodule;
using wpcommon;
using Status = Nornenia.Unify.Common.inPointStatus;
using Fault = Nornenia.Unify.Common.inPointFault;


namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf
    {
        #region Helper
        /// <summary>
        /// Logs the exception, then builds the fault from the first type that matches, so the order
        /// of checks decides the status. When no explicit argument is passed, info is filled with
        /// the calling member's name by CallerMemberName. For example, Setting_Set passes none and
        /// gets "Setting_Set".
        /// </summary>
        private FaultException<Fault> BuildFaultException(Exception e, string message, [System.Runtime.CompilerServices.CallerMemberName] string info = "")
        {
            log.Exception(e, message);

            // An inPointException builds its own fault, so the status it was thrown with (for
            // example AccessDenied from the override checks below) reaches the client unchanged.
            if (e is inPointException inPointException)
                return inPointException.CreateFault(message);

            if (e is UnauthorizedAccessException)
                return Fault.CreateFaultExMessage(Status.AccessDenied, message, e.Message, info);

            if (e is NotAuthorizedException)
                return Fault.CreateFaultExMessage(Status.AccessDenied, message, e.Message, info);

            if (e is ArgumentException)
                return Fault.CreateFaultExMessage(Status.InvalidArgument, message, e.Message, info);

            if (e is KeyNotFoundException)
                return Fault.CreateFaultExMessage(Status.DoesntExists, message, e.Message, info);

            if (e is GetSearchFormException)
                return Fault.CreateFaultExMessage(Status.DoesntExists, message, e.Message, info);

            // A fault that is already typed keeps its ErrorCode and ErrorMessage, and the message
            // argument is dropped. For example, a fault with DoesntExists stays DoesntExists and
            // does not fall through to InternalError.
            var inPointFaultException = e as FaultException<Fault>;
            var faultDetail = inPointFaultException?.Detail;
            if (faultDetail != null)
                return Fault.CreateFaultExMessage(faultDetail.ErrorCode, faultDetail.ErrorMessage, e.Message, info);

            return Fault.CreateFaultExMessage(Status.InternalError, message, e.Message, info);
        }
        #endregion

        #region Settings
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Setting Setting_Get(string name, int hierarchyId, int siteId, int formatId, string itemUri)
        {
            // The URI is normalized before the try block, so an exception from ItemUriUtil leaves
            // the method without passing through BuildFaultException.
            itemUri = new ItemUriUtil(itemUri).OriginalItemUri(MethodBase.GetCurrentMethod().Name);

            try
            {
                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;

                SettingsDataAccess dataAccess = new SettingsDataAccess();
                // The ids are passed by ref, so ResolveItemIds can replace them from the item URI.
                // The replaced values are what gets queried and also what shows in the fault
                // message if a later step throws.
                ResolveItemIds(itemUri, ref hierarchyId, ref siteId, ref formatId);
                return dataAccess.GetSetting(name, currentUser.TenantId, hierarchyId, siteId, formatId, currentUser.Id.Value, itemUri, userIsInTenant: true);
            }
            catch (Exception e)
            {
                throw BuildFaultException(e, $"Unable to get setting {name} to hierarchyId {hierarchyId} siteId {siteId} formatId {formatId} itemUri {itemUri}", MethodBase.GetCurrentMethod().Name);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Setting_GetValue(string name, int hierarchyId, int siteId, int formatId, string itemUri)
        {
            itemUri = new ItemUriUtil(itemUri).OriginalItemUri(MethodBase.GetCurrentMethod().Name);

            try
            {
                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;

                SettingsDataAccess dataAccess = new SettingsDataAccess();
                // Ids are resolved the same way as in Setting_Get. Only the value string is
                // returned, not the Setting object.
                ResolveItemIds(itemUri, ref hierarchyId, ref siteId, ref formatId);
                return dataAccess.GetValue(name, currentUser.TenantId, hierarchyId, siteId, formatId, currentUser.Id.Value, itemUri);
            }
            catch (Exception e)
            {
                throw BuildFaultException(e, $"Unable to get value of setting {name} to hierarchyId {hierarchyId} siteId {siteId} formatId {formatId} itemUri {itemUri}", MethodBase.GetCurrentMethod().Name);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Dictionary<string, string> Setting_GetValues(string[] names, int hierarchyId, int siteId, int formatId, string itemUri)
        {
            itemUri = new ItemUriUtil(itemUri).OriginalItemUri(MethodBase.GetCurrentMethod().Name);

            try
            {
                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;

                SettingsDataAccess dataAccess = new SettingsDataAccess();
                ResolveItemIds(itemUri, ref hierarchyId, ref siteId, ref formatId);
                // Returns one dictionary for all requested names, queried with the same resolved
                // ids and the caller's tenant and user.
                return dataAccess.GetValues(names, currentUser.TenantId, hierarchyId, siteId, formatId, currentUser.Id.Value, itemUri);
            }
            catch (Exception e)
            {
                throw BuildFaultException(e, $"Unable to get values of settings {names.ToStringJoin()} to hierarchyId {hierarchyId} siteId {siteId} formatId {formatId} itemUri {itemUri}", MethodBase.GetCurrentMethod().Name);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<CascadingSetting> Setting_GetAllSettings(string[] names, SettingsLevel maxLevel, int hierarchyId, int siteId, int formatId, string itemUri, int? overrideUserId, int? overrideTenantId)
        {
            itemUri = new ItemUriUtil(itemUri).OriginalItemUri(MethodBase.GetCurrentMethod().Name);

            try
            {
                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;
                // A null override falls back to the caller's own user id or tenant id, so a call
                // with no overrides always passes the checks below.
                int targetUserId = overrideUserId ?? currentUser.Id.Value;
                int targetTenantId = overrideTenantId ?? currentUser.TenantId;

                // Root callers may target any tenant and user. Other callers must stay in their
                // own tenant. Tenant admins may then target any user, and everyone else only
                // themselves. For example, a tenant admin with overrideUserId 42 and no tenant
                // override passes.
                if (!norneniaWcf.IsRoot(currentUser))
                {
                    if (targetTenantId != currentUser.TenantId)
                        throw new inPointException(Status.AccessDenied, $"Current user {currentUser.Name} isn't a root, so it can't request settings with an overrideTenantId {targetTenantId}.");
                    if (!Manager.IsTenantAdmin(currentUser))
                    {
                        if (targetUserId != currentUser.Id.Value)
                            throw new inPointException(Status.AccessDenied, $"Current user {currentUser.Name} isn't a root, so it can't request settings with an overrideUserId {targetUserId}.");
                    }
                }

                SettingsDataAccess dataAccess = new SettingsDataAccess();
                ResolveItemIds(itemUri, ref hierarchyId, ref siteId, ref formatId);
                // The target user and tenant select whose settings cascade, while the caller's own
                // id is passed separately after the ids.
                return dataAccess.GetAllSettings(names, maxLevel, targetUserId, targetTenantId, hierarchyId, siteId, formatId,
                    currentUser.Id.Value, itemUri);
            }
            catch (Exception e)
            {
                throw BuildFaultException(e, $"Unable to get settings {names.ToStringJoin()} with maxLevel {maxLevel} to siteId {siteId} formatId {formatId} itemUri {itemUri}", MethodBase.GetCurrentMethod().Name);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Setting Setting_GetExact(string name, int tenantId, int hierarchyId, int siteId, int userId, int formatId, string itemUri)
        {
            itemUri = new ItemUriUtil(itemUri).OriginalItemUri(MethodBase.GetCurrentMethod().Name);

            try
            {
                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;

                // A tenantId of zero or less skips the tenant check and is passed through as
                // given. Unlike Setting_GetAllSettings, it is not replaced with the caller's
                // tenant.
                if (tenantId > 0)
                {
                    if (currentUser.TenantId != tenantId)
                    {
                        if (!norneniaWcf.IsRoot(currentUser))
                            throw new inPointException(Status.AccessDenied, $"Current user {currentUser.Name} isn't a root, so it can't request settings with an overrideTenantId {tenantId}.");
                    }
                }

                // A different user can be requested by root or by a tenant admin. A userId of zero
                // or less, or the caller's own id, needs no permission.
                if (userId > 0 && userId != currentUser.Id.Value)
                {
                    if (!norneniaWcf.IsRoot(currentUser) && !Manager.IsTenantAdmin(currentUser))
                        throw new inPointException(Status.AccessDenied, $"Current user {currentUser.Name} isn't a root, so it can't request settings with an overrideUserId {userId}.");
                }

                // Only hierarchyId is adjusted here, using siteId; the item URI is not used to
                // resolve ids as the other getters do.
                ResolveHierarchyId(siteId, ref hierarchyId);

                var dataAccess = new SettingsDataAccess();
                return dataAccess.GetSettingExact(name, tenantId, hierarchyId, siteId, formatId, userId, itemUri, true);
            }
            catch (Exception e)
            {
                throw BuildFaultException(e, $"Unable to get setting {name} to siteId {siteId} formatId {formatId} itemUri {itemUri}", MethodBase.GetCurrentMethod().Name);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int Setting_Set(Setting setting)
        {
            // The URI is normalized before the try block, so a failure here is not turned into a
            // fault.
            setting.ItemUri = new ItemUriUtil(setting.ItemUri).OriginalItemUri(MethodBase.GetCurrentMethod().Name);

            try
            {
                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;
                bool isRoot = norneniaWcf.IsRoot(currentUser);

                SettingsDataAccess settingsDataAccess = new SettingsDataAccess();

                // A UserId of -1 means the caller. For example, a caller with id 7 who sends -1
                // stores the setting for user 7.
                if (setting.UserId == -1)
                {
                    setting.UserId = currentUser.Id.Value;
                }

                // A TenantId of -1 likewise becomes the caller's tenant.
                if (setting.TenantId == -1)
                    setting.TenantId = currentUser.TenantId;

                // A site-level setting sent without a hierarchy gets the standard site hierarchy
                // id. With SiteId 0, HierarchyId stays 0.
                if (setting.HierarchyId == 0)
                {
                    if (setting.SiteId > 0)
                        setting.HierarchyId = StandardHierarchyIds[HierarchySiteType.Site];
                }

                try
                {
                    // Validation runs after the defaults above are filled in, so the -1 and 0
                    // placeholders are never what gets checked.
                    Setting.VerifySetting(setting);
                }
                catch (ArgumentException e)
                {
                    // Rewrapping as an inPointException lets BuildFaultException build the fault
                    // through CreateFault with InvalidArgument.
                    throw new inPointException(Status.InvalidArgument, e.Message);
                }

                using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    // The audit fields are set on the server in UTC and overwrite whatever the
                    // client sent.
                    setting.Modified = DateTime.UtcNow;
                    setting.ModifiedBy = currentUser.Id.Value;

                    // Authorization uses the same connection and transaction as the write, so its
                    // reads and the change share one transaction. Root callers skip it and also
                    // skip the deny check below.
                    if (!isRoot)
                        AuthorizeSettingChange(currentUser, setting, connection, transaction);

                    if (!isRoot)
                    {
                        // If a matching deny entry exists, a non-root caller cannot write this
                        // setting even after passing AuthorizeSettingChange.
                        var settingInto = settingsDataAccess.GetSettingDeny(setting.Name, setting.UserId, setting.TenantId, setting.HierarchyId, setting.SiteId, setting.FormatId, setting.ItemUri, connection, transaction);
                        if (settingInto != null)
                            throw new inPointException(Status.AccessDenied, $"Current user can't overwrite settings that are denied by GetDeny() query: {settingInto}");
                    }

                    // The value returned by SetSetting is what the operation returns to the
                    // client.
                    int retVal = settingsDataAccess.SetSetting(setting, connection, transaction);

                    // A null settingInfo is passed here, unlike RecordSettingChange, which passes
                    // the attribute it found.
                    UpdateFulltextIndex(setting, connection, transaction, null);

                    // Only a positive OverrideGroup triggers removal of dependent levels; zero or
                    // negative values leave other levels as they are.
                    bool cascade = setting.OverrideGroup > 0;
                    if (cascade)
                    {
                        settingsDataAccess.DeleteDependendLevels(setting.Name, setting.OverrideGroup, setting.Level, setting.TenantId, setting.HierarchyId, setting.SiteId, setting.FormatId, setting.ItemUri, connection, transaction);
                    }

                    // The steps after the commit run only once it succeeds. If one of them throws,
                    // the setting stays saved, but the client still receives a fault.
                    transaction.Commit();

                    UpdateSettingsProviders(setting.Name);

                    // Every registered provider gets AfterSave with the stored setting, including
                    // the Modified and ModifiedBy values set above.
                    settingsProviders.Foreach(kvp => kvp.Value.AfterSave(setting));

                    DeleteAllSearchers();

                    return retVal;
                }
            }
            catch (Exception e)
            {
                // No info argument is passed, so CallerMemberName supplies "Setting_Set".
                throw BuildFaultException(e, $"Unable to set setting {setting.ToStringEx()}");
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void Setting_DeleteById(int id)
        {
            try
            {
                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;
                bool isRoot = norneniaWcf.IsRoot(currentUser);

                SettingsDataAccess settingsDataAccess = new SettingsDataAccess();

                // The setting is declared outside the using blocks so the post-commit steps can
                // still read it.
                Setting setting = null;
                using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    // The row is loaded before deletion so it can be authorized and then passed to
                    // the index update and the providers.
                    setting = settingsDataAccess.GetSettingById(id, connection, transaction);

                    // Only non-root callers get the null check. A missing id gives them
                    // KeyNotFoundException, which maps to DoesntExists, while a root caller goes
                    // on to DeleteById with a null setting.
                    if (!isRoot)
                    {
                        if (setting == null)
                            throw new KeyNotFoundException($"Setting for id {id} was not found");

                        AuthorizeSettingChange(currentUser, setting, connection, transaction);
                    }

                    settingsDataAccess.DeleteById(id, connection, transaction);

                    UpdateFulltextIndex(setting, connection, transaction, null);

                    transaction.Commit();
                }

                // Providers and searchers are refreshed only when a row was found. A root delete
                // of an unknown id commits but notifies nobody.
                if (setting != null)
                {
                    UpdateSettingsProviders(setting.Name);

                    settingsProviders.Foreach(kvp => kvp.Value.AfterDelete(setting));

                    DeleteAllSearchers();
                }
            }
            catch (Exception e)
            {
                throw BuildFaultException(e, $"Unable to delete setting with id {id}");
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void Setting_DeleteByName(string name, SettingsLevel level, int tenantId, int hierarchyId, int siteId, int formatId, int userId, string itemUri)
        {
            // An empty URI becomes null. A URI ending in "%" is kept unchanged, and any other URI
            // is normalized. For example, "docs%" is passed to the delete as is.
            string itemUriTrimmed = string.IsNullOrEmpty(itemUri) ? null :
                itemUri.EndsWith("%") ? itemUri : new ItemUriUtil(itemUri).OriginalItemUri(MethodBase.GetCurrentMethod().Name);
            try
            {
                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;
                bool isRoot = norneniaWcf.IsRoot(currentUser);

                // hierarchyId is adjusted before authorization, so the permission check and the
                // delete both use the same value.
                ResolveHierarchyId(siteId, ref hierarchyId);

                using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    if (!isRoot)
                        AuthorizeSettingChangeAt(currentUser, userId, hierarchyId, siteId, tenantId, formatId, itemUriTrimmed, connection, transaction);

                    // The index is updated before the delete, inside the same transaction, and
                    // only for names that parse as a SettingsName.
                    RecordSettingChange(connection, transaction, name, level, tenantId, hierarchyId, siteId, formatId, userId, itemUriTrimmed);

                    var settingsDataAccess = new SettingsDataAccess();
                    settingsDataAccess.Delete(name, level, tenantId, hierarchyId, siteId, formatId, userId, itemUriTrimmed, connection, transaction);

                    transaction.Commit();
                }
                // Refresh and notification run after every successful commit, even when no row
                // matched the name.
                UpdateSettingsProviders(name);
                settingsProviders.Foreach(kvp => kvp.Value.AfterDelete(name));
                DeleteAllSearchers();
            }
            catch (Exception e)
            {
                throw BuildFaultException(e, $"Unable to delete setting {name} with level {level} tenantId {tenantId} siteId {siteId} formatId {formatId} userId {userId} itemUri {itemUri} ");
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void Setting_DeleteExact(string name, SettingsLevel level, int tenantId, int hierarchyId, int siteId, int formatId, int userId, string itemUri)
        {
            // Unlike Setting_DeleteByName, a trailing "%" gets no special case; every non-empty
            // URI is normalized.
            string itemUriTrimmed = string.IsNullOrEmpty(itemUri) ? null : new ItemUriUtil(itemUri).OriginalItemUri(MethodBase.GetCurrentMethod().Name);
            try
            {
                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;
                bool isRoot = norneniaWcf.IsRoot(currentUser);

                SettingsDataAccess settingsDataAccess = new SettingsDataAccess();

                ResolveHierarchyId(siteId, ref hierarchyId);

                using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    if (!isRoot)
                        AuthorizeSettingChangeAt(currentUser, userId, hierarchyId, siteId, tenantId, formatId, itemUriTrimmed, connection, transaction);

                    RecordSettingChange(connection, transaction, name, level, tenantId, hierarchyId, siteId, formatId, userId, itemUriTrimmed);

                    bool retVal = settingsDataAccess.DeleteExact(name, level, tenantId, hierarchyId, siteId, formatId, userId, itemUriTrimmed, connection, transaction);

                    transaction.Commit();
                }
                UpdateSettingsProviders(name);
                settingsProviders.Foreach(kvp => kvp.Value.AfterDelete(name));
                DeleteAllSearchers();
            }
            catch (Exception e)
            {
                throw BuildFaultException(e, $"Unable to delete setting {name} with level {level} tenantId {tenantId} hierarchyId {hierarchyId} siteId {siteId} formatId {formatId} userId {userId} itemUri {itemUri} ");
            }
        }

        /// <summary>
        /// Returns the SettingInfoAttribute of the SettingsName enum member that the name parses
        /// to. If Enum.TryParse fails, it returns null.
        /// </summary>
        private SettingInfoAttribute GetSettingInfo(string vName)
        {
            if (Enum.TryParse(vName, out SettingsName settingsName))
            {
                return settingsName.GetAttributeOfType<SettingInfoAttribute>();
            }

            return null;
        }


        /// <summary>
        /// Builds a Setting carrying only the coordinates of the deleted entry and sends it to
        /// UpdateFulltextIndex with the attribute found. Names without a matching SettingsName
        /// member are not indexed at all.
        /// </summary>
        private void RecordSettingChange(NorneniaDBConnection norneniaDbConnection, IDbTransaction idt, string name, SettingsLevel level, int tenantId, int hierarchyId, int siteId, int formatId, int userId, string itemUri)
        {
            SettingInfoAttribute settingInfo = GetSettingInfo(name);

            if (settingInfo != null)
            {
                // Fields not listed here, such as Modified and OverrideGroup, keep their defaults
                // in the record passed to the index.
                Setting settingAudit = new Setting()
                {
                    Name = name,
                    Level = level,
                    TenantId = tenantId,
                    HierarchyId = hierarchyId,
                    SiteId = siteId,
                    FormatId = formatId,
                    UserId = userId,
                    ItemUri = itemUri,
                };

                UpdateFulltextIndex(settingAudit, norneniaDbConnection, idt, settingInfo);
            }
        }



        #endregion
    }
}

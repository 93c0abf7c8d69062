/*
 * Creates, modifies, deletes and reads element formats, which are sets of element, document and
 * mail field view settings, and localizes their captions for the current user's language. Reads
 * check the shared server cache before the database and hand out a deep copy. A per-tenant map of
 * format ids decides whether a cached format may be served to a tenant. The constructor loads that
 * map once, and create and delete keep it current. Search results are rewritten so each item
 * carries only the extra fields its format exposes, and search form fields are built from the
 * search fields of all of a tenant's formats.
 */
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using Nornenia.WCF;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using wpcommon;

using static Nornenia.Unify.Common.SystemLocalization;

namespace Nornenia.Unify.WCF
{
    public partial class ElementFormatManager : IElementFormatManager
    {
        #region Private members
        private NorneniaWCF _norneniaWCF;
        private UnifyWcfConfiguration _unifyConfiguration;
        private DataAccess _dataAccess;
        /// <summary>
        /// Maps integer localization ids to field names. Lookups search by name and use the key as
        /// the id of an ELEMENT_GROUP localization entry. When no name matches, FirstOrDefault
        /// returns a default pair whose key is 0, so callers treat 0 as "no default label".
        /// </summary>
        private static Dictionary<int, string> defaultElformatLabels = EnumExtensions.GetEnumList<DefaultElementformat>();
        private PermissionManager _permissionManager;
        /// <summary>
        /// Same shape as the element label map, but for mail fields; GetLocalizedMailFieldSettings
        /// uses the key as the id inside the MAIL localization group.
        /// </summary>
        private static Dictionary<int, string> mailFieldLabels = EnumExtensions.GetEnumList<MailFields>();
        /// <summary>
        /// Maps each tenant id to the set of format ids that tenant owns. It is loaded in the
        /// constructor, grown by CreateElementFormat and shrunk by DeleteElementFormat.
        /// GetElementFormat serves a cached non-default format only when its id is in the caller's
        /// set, and GetAllElementFormats enumerates exactly these ids. The map is shared by every
        /// call on this instance.
        /// </summary>
        private Dictionary<int, HashSet<int>> _tenantsWithEF;
        /// <summary>
        /// The logger name is read from the string resource table rather than written inline.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(Messages.StringResources.GetString(21350));
        #endregion

        #region Constructors
        /// <summary>
        /// Needs a working database connection at construction, because the tenant map is loaded
        /// here and is afterwards changed only by this instance's create and delete calls.
        /// </summary>
        public ElementFormatManager(NorneniaWCF norneniaWCF, UnifyWcfConfiguration config, DataAccess dataAccess, PermissionManager permissionManager)
        {
            _norneniaWCF = norneniaWCF;
            _dataAccess = dataAccess;
            _unifyConfiguration = config;
            _permissionManager = permissionManager;

            using (var connection = _unifyConfiguration.DbConnection)
            {
                // A single query returns the format ids of all tenants at once.
                _tenantsWithEF = DataAccess.GetAllElementFormatIds(connection);
            }

            // Id 0 is the built-in default format. With no formats in the database at all, tenant
            // 1 is seeded with just that id. Otherwise id 0 is added to every loaded tenant set,
            // so GetAllElementFormats returns the default format next to each tenant's own
            // formats.
            if (_tenantsWithEF.Count == 0)
            {
                _tenantsWithEF.Add(1, new HashSet<int>() { 0 });
            }
            else
            {
                _tenantsWithEF.Foreach(pair => pair.Value.Add(0));

            }

            // Caches the default format without expiry unless an entry is already present.
            // Non-default entries cached later name this key as their dependency.
            if (workplace.ServerCache.Get(GetCacheKey(0)) == null)
            {
                workplace.ServerCache.SetPermanent(GetCacheKey(0), ElementFormat.GetCompleteDefaultElementFormat());
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Builds the one cache key shared by create, read and delete; for example, format 42 gives
        /// "ElementFormatManager_42". Every path must use this builder to hit the same entry.
        /// </summary>
        public static string GetCacheKey(int formatId)
        {
            return "ElementFormatManager_" + formatId.ToString();
        }

        /// <summary>
        /// Drops only the cached copy and leaves the tenant map and the database alone. Callers
        /// invoke it after a modify or delete has committed.
        /// </summary>
        public static void DeleteCache(int formatId)
        {
            workplace.ServerCache.Remove(GetCacheKey(formatId));
        }

        // a guitól függő de nem láthatókal nem szabad keresni
        public static HierarchyItemFieldCollection GetInvisibleFields(ElementFormat format)
        {
            // Collects the fields whose view setting has Visible false, with element fields and
            // document fields in separate hash sets, so duplicate fields collapse. A null format
            // yields an empty collection, and a null settings list contributes nothing.
            var invisibleElementFields = new HashSet<ElementField>();
            var invisibleDocumentFields = new HashSet<DocumentField>();
            if (format == null)
                return new HierarchyItemFieldCollection();
            if (format.ElementFieldViewSettings != null)
            {
                foreach (var defaultElementFieldSetting in format.ElementFieldViewSettings)
                {
                    if (!defaultElementFieldSetting.Visible)
                    {
                        invisibleElementFields.Add(defaultElementFieldSetting.Field);
                    }
                }

            }
            if (format.DocumentFieldViewSettings != null)
            {
                foreach (var defaultDocumentFieldSetting in format.DocumentFieldViewSettings)
                {
                    if (!defaultDocumentFieldSetting.Visible)
                    {
                        invisibleDocumentFields.Add(defaultDocumentFieldSetting.Field);
                    }
                }

            }


            return new HierarchyItemFieldCollection()
            {
                DocumentFields = invisibleDocumentFields,
                ElementFields = invisibleElementFields
            };
        }
        #endregion

        #region Element format functions

        /// <summary>
        /// Create new <see cref="ElementFormat"/> in database
        /// </summary>
        /// <param name="elementFormat">Full format to be saved. All non existing parameters will be created</param>
        /// <returns>Format ID ; ID = 0 has default format, if ID = -1 unsuccessful</returns>
        public int CreateElementFormat(ElementFormat elementFormat)
        {
            // Stamps creator and modifier with the current user and one shared UTC timestamp, then
            // fills in a missing hierarchy. It inserts the format in its own committed transaction
            // and then records the new id under the current user's tenant. If the insert throws,
            // the commit and the map update are both skipped.
            int newFormatId = 0;
            var user = _norneniaWCF.CurrentNorneniaUser;
            var userId = user.Id.Value;
            System.DateTime now = System.DateTime.UtcNow;
            elementFormat.CreatorId = userId;
            elementFormat.CreationDate = now;
            elementFormat.ModifiedId = userId;
            elementFormat.ModifiedDate = now;

            // If undefined, use standard Information (HierarchySiteType.SystemArchiv)
            if (elementFormat.HierarchyId == 0)
            {
                // A negative SiteId selects the folder tree's standard hierarchy instead of the
                // archive one. For example, SiteId -1 resolves through NORNENIA_Foldertree and
                // SiteId 5 through SystemArchiv.
                var siteType = elementFormat.SiteId < 0 ? HierarchySiteType.NORNENIA_Foldertree : HierarchySiteType.SystemArchiv;
                elementFormat.HierarchyId = _norneniaWCF.GetStandardHierarchyId(siteType);
            }
            using (NorneniaDBConnection norneniaConnection = _unifyConfiguration.DbConnection)
            {
                using (var dbTransaction = norneniaConnection.BeginTransaction())
                {
                    // The data layer returns the new id. The transaction is committed before that
                    // id is recorded anywhere else.
                    newFormatId = _dataAccess.InsertOwnerElementFormat(norneniaConnection, dbTransaction, elementFormat);
                    dbTransaction.Commit();
                }
            }

            HashSet<int> conformTenant = null;
            // A tenant seen for the first time gets a new set that holds only the new id.
            if (_tenantsWithEF.TryGetValue(user.TenantId, out conformTenant))
            {
                conformTenant.Add(newFormatId);
            }
            else
            {
                _tenantsWithEF.Add(user.TenantId, new HashSet<int>() { newFormatId });
            }

            return newFormatId;
        }


        /// <summary>
        /// Lists all <see cref="ElementFormatInfo"/> which can be applied to the given item uri 
        /// </summary>
        /// <param name="itemUri"></param>
        /// <returns>List of <see cref="ElementFormatInfo"/></returns>
        public List<ElementFormatInfo> ListElementFormatInfos(string itemUri, int tenantId)
        {
            // Parses the item URI and reads the item's element type from its hierarchy. It widens
            // that type to the child types allowed beneath it, then returns the formats for those
            // types within the item's site, hierarchy and tenant. The element type lookup runs
            // without a transaction.
            var uri = itemUri.ToItemURIOrDefault();
            int id = uri.GetItemIdOriginal();
            int siteId = uri.GetSiteIdOriginal();
            int hierachyId = uri.GetHierarchyIdOriginal();

            List<ElementFormatInfo> elementFormatInfos = new List<ElementFormatInfo>();
            using (NorneniaDBConnection norneniaConnection = _unifyConfiguration.DbConnection)
            {
                // Get ElementType by itemURI
                var currentItemElementType = _dataAccess.GetElementTypeForItemUri(norneniaConnection, null, hierachyId, id);

                // Keep allowed type
                var types = HierarchyElement.AllowedChildTypes(currentItemElementType);

                elementFormatInfos = _dataAccess.GetElementFormatInfos(norneniaConnection, types, siteId, hierachyId, tenantId);
            }
            return elementFormatInfos;
        }

        /// <summary>
        /// Lists all <see cref="ElementFormatInfo"/> which can be applied to the given <see cref="ElementType"/>s 
        /// </summary>
        /// <returns></returns>
        public List<ElementFormatInfo> ListElementFormatInfos(HashSet<ElementType> types, int siteId, int hierarchyId, int tenantId)
        {
            List<ElementFormatInfo> elementFormatInfos = new List<ElementFormatInfo>();
            using (NorneniaDBConnection norneniaConnection = _unifyConfiguration.DbConnection)
            {
                // The connection is opened per call, and the filters go straight to the data
                // layer; the empty list created above is replaced by whatever that layer returns.
                elementFormatInfos = _dataAccess.GetElementFormatInfos(norneniaConnection, types, siteId, hierarchyId, tenantId);
            }
            return elementFormatInfos;
        }

        /// <summary>
        /// Lists all <see cref="ElementFormatInfo"/> which can be applied to the given <see cref="ElementType"/> 
        /// </summary>
        /// <returns></returns>
        public List<ElementFormatInfo> ListElementFormatInfos(ElementType type, int siteId, int hierarchyId, int tenantId)
        {
            List<ElementFormatInfo> elementFormatInfos = new List<ElementFormatInfo>();
            using (NorneniaDBConnection norneniaConnection = _unifyConfiguration.DbConnection)
            {
                elementFormatInfos = _dataAccess.GetElementFormatInfos(norneniaConnection, type, siteId, hierarchyId, tenantId);
            }
            return elementFormatInfos;
        }

        /// <summary>
        /// Lists all <see cref="ElementFormatInfo"/> to be applied to <see cref="HierarchyElement"/> with the given <see cref="ElementType"/>
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public List<ElementFormatInfoWithCount> ListElementFormatsForElement(HierarchyElement element, ElementType type, bool listAllElementTypes)
        {
            List<ElementFormatInfoWithCount> elementFormatInfos = new List<ElementFormatInfoWithCount>();

            // Only the hierarchy id is taken from the element's URI. The element's own id and site
            // id filter the child formats, and listAllElementTypes is passed to the data layer
            // unchanged.
            var uri = new Nornenia.API.ItemURI(element.ItemUri);
            int hierachyId = uri.HierarchyID;
            using (NorneniaDBConnection norneniaConnection = _unifyConfiguration.DbConnection)
            {
                elementFormatInfos = _dataAccess.GetElementFormatInfosForChildren(norneniaConnection, type, listAllElementTypes, element.Id, hierachyId, element.SiteId);
            }
            return elementFormatInfos;
        }

        /// <summary>
        /// Public entry point that supplies no connection or prepared command, so the private
        /// overload gets its connection through CreateOrShareConnection.
        /// </summary>
        public ElementFormat GetElementFormat(int formatId, int tenantId, bool localize = true)
        {
            return GetElementFormat(formatId, tenantId, null, null, localize);
        }

        /// <summary>
        /// Get <see cref="ElementFormat"/> by id
        /// </summary>
        /// <param name="formatId"></param>
        private ElementFormat GetElementFormat(int formatId, int tenantId, NorneniaDBConnection norneniaConnection, NorneniaDBCommand cmd, bool localize = true)
        {
            // Resolution order is: cache, then the database (or the built-in default for id 0),
            // then a deep copy, then optional localization. A cached entry is reused only for id 0
            // or when the id belongs to tenantId in the tenant map. Otherwise the cached entry is
            // ignored and the database is queried with tenantId.
            var cacheKey = GetCacheKey(formatId);
            // Try get from cache by id if not contained: get from database and put it into cache
            var elementFormat = workplace.ServerCache.Get<ElementFormat>(cacheKey);
            HashSet<int> tenantFormatIds = null;
            // Example: format 42 is cached after a read for tenant 3. A later call for tenant 5,
            // whose set lacks 42, discards the cached copy and asks the database for format 42
            // with tenant 5.
            if (elementFormat != null && formatId != 0 && !(_tenantsWithEF.TryGetValue(tenantId, out tenantFormatIds) && tenantFormatIds.Contains(formatId)))
            {
                elementFormat = null;
            }
            if (elementFormat == null)
            {
                if (formatId == 0)
                {
                    // If the default entry is absent, it is rebuilt and cached again without
                    // expiry, so id 0 always yields a format.
                    elementFormat = ElementFormat.GetCompleteDefaultElementFormat();
                    workplace.ServerCache.SetPermanent(GetCacheKey(0), elementFormat);
                }
                else
                {
                    // The connection passed in, which may be null, goes to
                    // CreateOrShareConnection. GetAllElementFormats passes its own connection and
                    // prepared command through here so a whole batch shares them.
                    using (var dbContext = wpcommon.ConfigurationFileManager.CreateOrShareConnection(norneniaConnection))
                    {
                        elementFormat = _dataAccess.GetElementFormat(dbContext.Connection, formatId, tenantId, cmd);
                    }
                    if (elementFormat != null)
                    {
                        // Only formats that were found are cached, so an unknown id reaches the
                        // database on every call. Each entry gets a sliding lifetime of 15 and
                        // names the default format's cache key as a dependency.
                        workplace.ServerCache.SetSlidingDependencies(cacheKey, elementFormat, 15, null, new[] { GetCacheKey(0) });
                    }
                }
            }

            // Callers get a copy of the cached instance, so localizing it for one user's language
            // leaves the cached format as it was read.
            if (elementFormat != null)
            {
                // BinaryFormatter requires ElementFormat and every object it references to be
                // serializable; otherwise Serialize throws.
                using (var stream = new System.IO.MemoryStream())
                {
                    var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    formatter.Serialize(stream, elementFormat);
                    stream.Position = 0;
                    elementFormat = (ElementFormat)formatter.Deserialize(stream);
                }
            }

            if (localize)
            {
                // Localization runs on the copy and may reuse the caller's connection. With
                // localize false the caller localizes later, as GetAllElementFormats does for a
                // whole batch in one pass.
                return Localize(elementFormat, norneniaConnection);
            }
            else
            {
                return elementFormat;
            }
        }

        /// <summary>
        /// Localize given <see cref="List{ElementFormat}"/>
        /// </summary>
        /// <param name="formats"></param>
        /// <returns></returns>
        public List<ElementFormat> Localize(List<ElementFormat> formats)
        {
            // Null stays null and an empty list is returned as is. Any other list has its captions
            // rewritten in place, and the same list instance is returned.
            if (formats == null)
            {
                return null;
            }
            else if (formats.Count == 0)
            {
                return formats;
            }

            Localize(formats, null);
            return formats;
        }

        /// <summary>
        /// Sets mail field labels
        /// </summary>
        /// <returns></returns>
        internal List<MailFieldViewSettings> GetLocalizedMailFieldSettings()
        {
            // Starts from a fresh default mail settings list. It replaces captions wherever a MAIL
            // localization exists for the user's language, and uses "de" when the user has no
            // language set.
            List<MailFieldViewSettings> mailFieldViewSettingList = MailFieldViewSettings.GetDefaultMailViewSettings();

            var user = _norneniaWCF.CurrentNorneniaUser.GetUnifyData();
            var lang = string.IsNullOrEmpty(user.ClientSettings?.Language) ? "de" : user.ClientSettings.Language;

            var mailLocalizations = _norneniaWCF.LocalizationGetAll(SystemLocalizationGroups.MAIL, lang, true);

            if (mailLocalizations != null)
            {
                if (mailLocalizations.Count > 0)
                {
                    foreach (var mfvs in mailFieldViewSettingList)
                    {
                        // Turns the field's enum name into a localization id through the mail
                        // label map; 0 means the field has no label to look up.
                        int localizationId = mailFieldLabels.FirstOrDefault(x => x.Value.Equals(mfvs.Field.ToString())).Key;
                        if (localizationId != 0)
                        {
                            LocalizationValue localization = mailLocalizations.FirstOrDefault(x => x.Id == localizationId);
                            if (localization != null)
                            {
                                // Settings without a matching localization keep their default
                                // caption.
                                mfvs.Caption = localization.Value;
                            }
                        }
                    }

                }
            }

            return mailFieldViewSettingList;
        }

        /// <summary>
        /// Both typed overloads return an empty string for a null or empty translation list or for
        /// the None field. Otherwise they look up the label by the enum name.
        /// </summary>
        private static string GetCommonNameSuffix(List<LocalizationValue> elementGroupLocalizations, ElementField field)
        {
            if (elementGroupLocalizations == null || elementGroupLocalizations.Count < 1 || field == ElementField.None)
            {
                return string.Empty;
            }
            return GetCommonNameSuffix(elementGroupLocalizations, field.ToString());
        }
        private static string GetCommonNameSuffix(List<LocalizationValue> elementGroupLocalizations, DocumentField field)
        {
            if (elementGroupLocalizations == null || elementGroupLocalizations.Count < 1 || field == DocumentField.None)
            {
                return string.Empty;
            }
            return GetCommonNameSuffix(elementGroupLocalizations, field.ToString());
        }

        /// <summary>
        /// Returns the shared group label text for a field name. It returns an empty string when
        /// the name has no label id or that id has no entry in the list. It is the string-returning
        /// twin of GetCommonName.
        /// </summary>
        private static string GetCommonNameSuffix(List<LocalizationValue> elementGroupLocalizations, string field)
        {
            // key - field identifier
            // value - field localization code
            int localizationId = defaultElformatLabels.FirstOrDefault(x => x.Value.Equals(field)).Key;

            if (localizationId == 0)
            {
                return string.Empty;
            }

            var localization = elementGroupLocalizations.FirstOrDefault(x => x.Id == localizationId);

            if (localization == null)
            {
                return string.Empty;
            }

            return localization.Value;
        }

        /// <summary>
        /// Localize given <see cref="ElementFormat"/> settings
        /// </summary>
        /// <param name="format">The <see cref="ElementFormat"/> to be localized</param>
        /// <returns></returns>
        public ElementFormat Localize(ElementFormat format, NorneniaDBConnection dbConn = null)
        {
            // Wraps the single format in a list and localizes it in place, then returns the same
            // instance. A null format passes through as null.
            Localize(new List<ElementFormat>() { format }, dbConn);
            return format;
        }

        /// <summary>
        /// Localizes in two passes. The first pass translates the default format directly and
        /// gathers group names for the other formats. The second pass fetches every gathered group
        /// in one call and rewrites captions according to each setting's LocID.
        /// </summary>
        public void Localize(List<ElementFormat> formatList, NorneniaDBConnection dbConn = null)
        {
            if (formatList == null)
            {
                return;
            }

            var curUser = _norneniaWCF.CurrentNorneniaUser.GetUnifyData();
            // The raw language forms the ELEMENT_GROUP cache key and drives that lookup. Only the
            // per-format lookup below passes it through DefaultIfEmpty.
            string lang = curUser.ClientSettings.Language;

            List<string> searchIds = new List<string>(formatList.Count);

            // lekeresi hatekonysagkent ugy fog mukodni, hogy lekeri minden ef-hez rendelt localization elemeit
            foreach (var format in formatList)
            {
                // Formats lacking either settings list are skipped in this pass and add no group
                // name.
                if (format != null && format.ElementFieldViewSettings != null && format.DocumentFieldViewSettings != null)
                {
                    // The default format is translated from the shared ELEMENT_GROUP labels,
                    // cached per language under the group constant, an underscore and the
                    // language. Each matched setting receives both the caption and the LocID of
                    // the entry. Settings without a label keep their values.
                    if (format.Id == 0)
                    {
                        // The default element formatnak itt mindegyik null, (category lekerdezessel oldjuk meg)
                        var groupTranslations = Extensions.GetCachedOrCreate<List<LocalizationValue>>(_norneniaWCF, $"{SystemLocalizationGroups.ELEMENT_GROUP}_{lang}", _ => _.LocalizationGetAll(SystemLocalizationGroups.ELEMENT_GROUP, lang, true /* force new, non-cached */));

                        foreach (var defaultElementFieldSetting in format.ElementFieldViewSettings)
                        {
                            LocalizationValue fieldTranslation = GetCommonName(groupTranslations, defaultElementFieldSetting.Field);
                            if (fieldTranslation != null)
                            {
                                defaultElementFieldSetting.Caption = fieldTranslation.Value;
                                defaultElementFieldSetting.LocID = fieldTranslation.Id;
                            }
                        }

                        foreach (var defaultDocumentFieldSetting in format.DocumentFieldViewSettings)
                        {
                            LocalizationValue fieldTranslation = GetCommonName(groupTranslations, defaultDocumentFieldSetting.Field);
                            if (fieldTranslation != null)
                            {
                                defaultDocumentFieldSetting.Caption = fieldTranslation.Value;
                                defaultDocumentFieldSetting.LocID = fieldTranslation.Id;
                            }
                        }
                    }
                    else // if not default element format
                    {
                        // Each non-default format contributes one group name: the translation
                        // constant, "_" and the format id. All of them are fetched together in a
                        // single call below.
                        searchIds.Add(SystemLocalizationGroups.ELEMENT_FORMAT_TRANSLATION + "_" + format.Id);
                    }
                }
            }

            // The second pass runs only when at least one non-default format qualified. It then
            // walks every format in the list, including a default format whose LocIDs the first
            // pass just set.
            if (searchIds.Count > 0)
            {
                // Nagyon sok hivas van belole...
                var globalGroupTranslations = Extensions.GetCachedOrCreate<List<LocalizationValue>>(_norneniaWCF, $"{SystemLocalizationGroups.ELEMENT_GROUP}_{lang}", _ => _.LocalizationGetAll(SystemLocalizationGroups.ELEMENT_GROUP, lang, true));
                // Returns a dictionary keyed by group name. A format with no translations at all
                // gets an empty list below, so each of its settings with a positive LocID falls
                // back to the shared label.
                Dictionary<string, List<LocalizationValue>> localized = wpcommon.LocalizationUtilityDB.LocalizationGetAll(searchIds, wpcommon.LocalizationUtilityDB.DefaultIfEmpty(lang), "de", dbConn);

                foreach (var format in formatList)
                {
                    string searchedClauseText = SystemLocalizationGroups.ELEMENT_FORMAT_TRANSLATION + "_" + format.Id;
                    List<LocalizationValue> formatLocalizations = null;
                    if (!localized.TryGetValue(searchedClauseText, out formatLocalizations)) formatLocalizations = new List<LocalizationValue>();
                    foreach (ElementFieldViewSettings setting in format.ElementFieldViewSettings)
                    {
                        string caption = String.Empty;
                        // A positive LocID takes the format's own translation with that id. If
                        // that translation is absent or empty, the shared label for the field is
                        // used instead, which can be an empty string. Example: LocID 7 with no
                        // entry 7 in the format's group gives that field's ELEMENT_GROUP label.
                        if (setting.LocID > 0)
                        {
                            var locValue = formatLocalizations.FirstOrDefault(lv => lv.Id == setting.LocID);
                            if (locValue == null || String.IsNullOrEmpty(locValue.Value))
                            {
                                caption = GetCommonNameSuffix(globalGroupTranslations, setting.Field);
                            }
                            else
                            {
                                caption = locValue.Value;
                            }
                            setting.Caption = caption;
                        }
                        else
                        {
                            // Without a LocID, a caption equal to the shared label is kept. Any
                            // other caption, including a custom one, is replaced by the setting's
                            // CommonName.
                            string commonNameSuffix = GetCommonNameSuffix(globalGroupTranslations, setting.Field);
                            if (!setting.Caption.Equals(commonNameSuffix))
                            {
                                setting.Caption = setting.CommonName;
                            }
                        }
                    }
                    // Document settings follow the same LocID rules as the element settings above.
                    foreach (var setting in format.DocumentFieldViewSettings)
                    {
                        if (setting.LocID > 0)
                        {
                            var locValue = formatLocalizations.FirstOrDefault(lv => lv.Id == setting.LocID);
                            if (locValue == null || String.IsNullOrEmpty(locValue.Value))
                            {
                                setting.Caption = GetCommonNameSuffix(globalGroupTranslations, setting.Field);
                            }
                            else
                            {
                                setting.Caption = locValue.Value;
                            }
                        }
                        else
                        {
                            string commonNameSuffix = GetCommonNameSuffix(globalGroupTranslations, setting.Field);
                            if (!setting.Caption.Equals(commonNameSuffix))
                            {
                                setting.Caption = setting.CommonName;
                            }
                        }
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Returns the whole entry rather than only its text, so callers can copy both Value and
        /// Id. Returns null if any step of the lookup finds nothing.
        /// </summary>
        private static LocalizationValue GetCommonName(List<LocalizationValue> elementGroupLocalizations, ElementField field)
        {
            if (elementGroupLocalizations == null || elementGroupLocalizations.Count < 1 || field == ElementField.None)
            {
                return null;
            }
            return GetCommonName(elementGroupLocalizations, field.ToString());
        }
        private static LocalizationValue GetCommonName(List<LocalizationValue> elementGroupLocalizations, DocumentField field)
        {
            if (elementGroupLocalizations == null || elementGroupLocalizations.Count < 1 || field == DocumentField.None)
            {
                return null;
            }
            return GetCommonName(elementGroupLocalizations, field.ToString());
        }

        private static LocalizationValue GetCommonName(List<LocalizationValue> elementGroupLocalizations, string field)
        {
            int localizationId = defaultElformatLabels.FirstOrDefault(x => x.Value.Equals(field)).Key;
            if (localizationId == 0)
            {
                return null;
            }
            var localization = elementGroupLocalizations.FirstOrDefault(x => x.Id == localizationId);
            if (localization == null)
            {
                return null;
            }

            return localization;
        }


        /// <summary>
        /// Gets element format id for an item
        /// </summary>
        /// <param name="itemUri"></param>
        /// <param name="tenantId"></param>
        /// <param name="siteItems">Sites used to resolve the kind of the item's site</param>
        /// <returns></returns>
        public int GetElementFormatIdByItemUri(string itemUri, int tenantId, List<SiteItem> siteItems)
        {
            #region Precondition checks
            // These are predefined default element formats
            // They are not configured to be saved on the server
            // But defined locally and configured on the client side
            if (string.IsNullOrEmpty(itemUri) ||
                itemUri.Equals(ItemURIExtensions.ARCHIVE_INFORMATION) ||
                itemUri.Equals(ItemURIExtensions.PUBLISHING_DATABASE) ||
                itemUri.Equals(ItemURIExtensions.NORNENIA_FOLDERTREE) ||
                itemUri.Equals(ItemURIExtensions.USER_DATABASE) ||
                itemUri.StartsWith(ItemURIExtensions.ARCHIVE_PAGES_ITEM_URI_PREFIX))
            {
                // An empty URI, the fixed site URIs and any archive page URI resolve to the
                // default format id 0 without parsing.
                return 0;
            }
            #endregion

            #region Working variables
            // A URI that the parser rejects is logged, and the method falls through to return 0,
            // so malformed input resolves to the default format instead of throwing.
            Nornenia.API.ItemURI currentItemUri = null;
            try
            {
                currentItemUri = new Nornenia.API.ItemURI(itemUri);
            }
            catch (Exception e)
            {
                Log.Exception(e, string.Format(SystemLocalizationErrors.InternalElementFormatManager_SetElementFormatDownwardsFromFolderId_FormatterNotResolvedFromString, itemUri.ToStringEx()));
            }
            #endregion

            #region If item uri is valid
            if (currentItemUri != null)
            {
                #region If this is Mail Site
                // Checks run in order: a mail site resolves by hierarchy, a publishing database
                // site gets the mail format id, and anything else resolves as a folder. siteItems
                // must not be null once the URI parses, because Any is called on it.
                if (siteItems.Any(siteItem => (siteItem.SiteType == HierarchySiteType.Mail && siteItem.HierarchyId == currentItemUri.HierarchyID)))
                {
                    // Mail sites are checked first, so a hierarchy listed under both site types
                    // resolves through the mail path.
                    return GetElementFormatIdForAU(currentItemUri.HierarchyID, tenantId);
                }
                #endregion

                #region If this is NORNENIA_FORM Site
                if (siteItems.Any(siteItem => (siteItem.SiteType == HierarchySiteType.PublishingDatabase && siteItem.HierarchyId == currentItemUri.HierarchyID)))
                {
                    // This site type maps to the mail format id, the same id that sends search
                    // results into the mail branch of ApplySearchResultFields.
                    return MailFieldViewSettings.MailFormatId;
                }

                #endregion

                #region Continue element format id resolving among possible site kinds

                // The first primary key must be numeric: Convert.ToInt32 throws on other text and
                // turns a null string into folder 0.
                return GetElementFormatIdForFolderId(currentItemUri.HierarchyID, Convert.ToInt32(currentItemUri.FirstPrimaryKeyAsString), tenantId);

                #endregion
            }
            #endregion

            return 0;
        }

        /// <summary>
        /// Loads each id through the localizing GetElementFormat, in the given order, and drops ids
        /// that resolve to null. Duplicate ids produce duplicate entries. Null or empty input gives
        /// an empty list.
        /// </summary>
        public List<ElementFormat> GetElementFormats(int[] formatIds, int tenantId)
        {

            List<ElementFormat> elementFormats = new List<ElementFormat>();
            if (formatIds == null || formatIds.Length == 0)
            {
                return elementFormats;
            }
            for (int i = 0; i < formatIds.Length; i++)
            {
                var format = GetElementFormat(formatIds[i], tenantId);
                if (format != null)
                {
                    elementFormats.Add(format);
                }
            }
            return elementFormats;
        }

        /// <summary>
        /// Returns true when the two lists differ and false when they match. A single null list or
        /// a count mismatch returns true at once. Otherwise items are compared by position. A pair
        /// that Equals rejects counts as different only when CommonName (ignoring case),
        /// IsSearchField or Visibility differ, so the same settings in another order can count as a
        /// difference.
        /// </summary>
        private bool listEqual(List<ElementFieldViewSettings> a, List<ElementFieldViewSettings> b)
        {
            if (a == b)
                return false;

            if (a == null && b == null)
                return false;

            if (a == null && b != null || a != null && b == null)
                return true;

            if (a.Count() != b.Count())
                return true;

            for (int i = 0; i < a.Count(); i++)
            {
                var elemA = a[i];
                var elemB = b[i];
                if (!elemA.Equals(elemB))
                {
                    if (!String.Equals(elemA.CommonName, elemB.CommonName, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                    if (elemA.IsSearchField != elemB.IsSearchField)
                        return true;
                    if (elemA.Visibility != elemB.Visibility)
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Same comparison as the element settings overload, applied to document settings.
        /// </summary>
        private bool listEqual(List<DocumentFieldViewSettings> a, List<DocumentFieldViewSettings> b)
        {
            if (a == b)
                return false;

            if (a == null && b == null)
                return false;

            if (a == null && b != null || a != null && b == null)
                return true;

            if (a.Count() != b.Count())
                return true;


            for (int i = 0; i < a.Count(); i++)
            {
                var elemA = a[i];
                var elemB = b[i];
                if (!elemA.Equals(elemB))
                {
                    if (!String.Equals(elemA.CommonName, elemB.CommonName, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                    if (elemA.IsSearchField != elemB.IsSearchField)
                        return true;
                    if (elemA.Visibility != elemB.Visibility)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets DateTime.UtcNow to ModifiedDate of an ElementFormat. If other user wants to modify this ElementFormat, gets Error
        /// </summary>
        /// <param name="dbConn"></param>
        /// <param name="dbTran"></param>
        /// <param name="elementFormatId"></param>
        /// <returns></returns>
        public bool TouchElementFormat(NorneniaDBConnection dbConn, IDbTransaction dbTran, int elementFormatId)
        {
            // Updates only the modification stamp, using the caller's connection and transaction,
            // and commits nothing. Returns true when the update reports at least one affected row.
            int userId = _norneniaWCF.CurrentNorneniaUser.Id.Value;
            DateTime now = DateTime.UtcNow;

            var touched = _dataAccess.UpdateOwnerElementFormatDate(dbConn, dbTran, elementFormatId, userId, now);
            if (touched > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Modify specified <see cref="ElementFormat"/> in database
        /// </summary>
        /// <param name="elementFormat">Specifies the <see cref="ElementFormat"/> to be modified (Must have a valid id)</param>
        /// <returns></returns>
        public bool ModifyElementFormat(ElementFormat elementFormat, int tenantId)
        {
            // Stamps the modifier, optionally queues a reindex, writes the change, commits, and
            // then drops the cache entry so the next read reloads it. The cache is cleared even
            // when no row changed. The result is true only when the update affected a row.
            elementFormat.ModifiedId = _norneniaWCF.CurrentNorneniaUser.Id.Value;
            elementFormat.ModifiedDate = DateTime.UtcNow;
            using (NorneniaDBConnection dbConn = _unifyConfiguration.DbConnection)
            {
                //Elasticnél az elasticdoc-ba elhelyezzük a ef nornenia felhasználó állapotát
                //ezt hogy tudjuk végrehajtani. Le kell kérni a régi ef-et.
                //összehasonlítjuk a fieldviewsettings elemekét
                using (IDbTransaction dbTransaction = dbConn.BeginTransaction())
                {
                    // With Elasticsearch indexing on, the stored format is read first, through the
                    // cache, and compared with the new one. A difference in element settings,
                    // document settings or the plugin list queues a full-text request with
                    // UpdateFormatId for the format's site. The request joins the same
                    // transaction, so it commits or rolls back together with the update.
                    if (wpcommon.ConfigurationFileManager.IndexElasticSearch)
                    {
                        ElementFormat formatOld = GetElementFormat(elementFormat.Id, tenantId);
                        if (formatOld != null)
                        {
                            if (elementFormat != null)
                            {
                                if (listEqual(formatOld.ElementFieldViewSettings, elementFormat.ElementFieldViewSettings) ||
                                    listEqual(formatOld.DocumentFieldViewSettings, elementFormat.DocumentFieldViewSettings) ||
                                    !formatOld.Plugins.OrderedEquals(elementFormat.Plugins))
                                {
                                    //we need siteURI of the siteitem to insert FTRequest
                                    Nornenia.API.ItemURI siteItemUri = new Nornenia.API.ItemURI(elementFormat.HierarchyId);
                                    Nornenia.API.ItemURI.HierarchyTree tree = siteItemUri.Hierarchy.AddChild(0, elementFormat.SiteId.ToString());
                                    IndexActionData data = new IndexActionData();
                                    data.FormatId = elementFormat.Id;
                                    HierarchyModule.HierarchyModule.GetServices().InsertFTRequest(siteItemUri, false, IndexAction.UpdateFormatId, data, dbConn, dbTransaction);
                                }
                            }
                        }
                    }
                    int result = 0;
                    result = _dataAccess.ModifyOwnerElementFormat(dbConn, dbTransaction, elementFormat);
                    dbTransaction.Commit();
                    // Runs after the commit, so any reload from this point on reads the committed
                    // row.
                    DeleteCache(elementFormat.Id);
                    if (result > 0)
                        return true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes <see cref="ElementFormat"/> from database
        /// </summary>
        /// <param name="elementFormatId"></param>
        /// <returns></returns>
        public int DeleteElementFormat(List<SiteItem> siteItems, int elementFormatId, int userId, int tenantId)
        {
            // Ids of 0 or less, including the default format, are refused with 0.
            if (elementFormatId <= 0)
            {
                return 0;
            }

            // The format must be visible to tenantId. A format owned by another tenant, or already
            // gone, returns 0 without touching the database.
            var elementFormatToDelete = GetElementFormat(elementFormatId, tenantId, true);
            if (elementFormatToDelete == null)
            {
                return 0;
            }

            using (NorneniaDBConnection norneniaConnection = _unifyConfiguration.DbConnection)
            {
                using (var dbTran = norneniaConnection.BeginTransaction())
                {
                    // All dependent data is removed in one transaction before the owner row: first
                    // the format's translation group, then its layouts, and for folder tree and
                    // archive sites the format assignments reset to the default.
                    wpcommon.LocalizationUtilityDB.LocalizationDelete(SystemLocalizationGroups.ELEMENT_FORMAT_TRANSLATION + "_" + elementFormatId.ToString(), null, norneniaConnection, dbTran);

                    _dataAccess.Layout_DeleteAllFormatId(norneniaConnection, dbTran, elementFormatId);

                    Nornenia.API.ItemURI eFValidationUri = new Nornenia.API.ItemURI(elementFormatToDelete.HierarchyId);

                    // The reset runs only when a site of either type carries the format's
                    // hierarchy id.
                    if (siteItems.Any(siteItem => (siteItem.HierarchyId == elementFormatToDelete.HierarchyId && (siteItem.SiteType == HierarchySiteType.NORNENIA_Foldertree || siteItem.SiteType == HierarchySiteType.SystemArchiv))))
                    {
                        _dataAccess.SetElementFormatToDefault(wpcommon.ConfigurationFileManager.IndexElasticSearch, norneniaConnection, dbTran, elementFormatId, elementFormatToDelete.HierarchyId, tenantId, eFValidationUri.SimpleItemUrl, elementFormatToDelete.SiteId);

                    }
                    int result = _dataAccess.DeleteOwnerElementFormat(norneniaConnection, dbTran, elementFormatId);

                    dbTran.Commit();
                    // The cache and tenant map are updated only after the commit. The returned
                    // value is the row count from deleting the owner row.
                    DeleteCache(elementFormatId);
                    HashSet<int> conformTenant = null;
                    if (_tenantsWithEF.TryGetValue(tenantId, out conformTenant))
                    {
                        conformTenant.Remove(elementFormatId);
                    }
                    return result;
                }
            }

        }

        /// <summary>
        /// Get all <see cref="ElementFormat"/> from database
        /// </summary>
        /// <returns></returns>
        public List<ElementFormat> GetAllElementFormats(int tenantId)
        {
            // A tenant absent from the map gets an empty list. Otherwise one connection and one
            // prepared select command serve every id. Formats are read unlocalized and then
            // localized together, so all per-format translations come from a single lookup.
            List<ElementFormat> elementFormats = new List<ElementFormat>();
            HashSet<int> ids = null;
            // Get from database (NorneniaDB)
            if (_tenantsWithEF.TryGetValue(tenantId, out ids))
            {
                using (NorneniaDBConnection norneniaConnection = _unifyConfiguration.DbConnection)
                {
                    // The command is built once with id 0 and handed to GetElementFormat together
                    // with each id in the tenant's set.
                    using (NorneniaDBCommand selectCmd = _dataAccess.BuildGetElementFormatCommand(norneniaConnection, 0, tenantId))
                    {
                        selectCmd.Prepare();
                        foreach (var id in ids)
                        {
                            // Formats already in the cache skip the database, and ids that no
                            // longer resolve are left out of the list.
                            var format = GetElementFormat(id, tenantId, norneniaConnection, selectCmd, false);
                            if (format != null)
                            {
                                elementFormats.Add(format);
                            }
                        }

                        Localize(elementFormats, norneniaConnection);
                    }
                }
            }
            return elementFormats;
        }



        /// <summary>
        /// Gets the element format of the given folder
        /// </summary>
        /// <param name="folderId"></param>
        public ElementFormat GetElementFormatForFolderId(int hierarchyId, int folderId, int tenantId)
        {
            // Two steps, each with its own connection: resolve the folder's format id, then load
            // and localize that format.
            int elementFormatId = GetElementFormatIdForFolderId(hierarchyId, folderId, tenantId);
            return GetElementFormat(elementFormatId, tenantId);
        }

        /// <summary>
        /// Gets the element format id of the given folder
        /// </summary>
        /// <param name="folderId"></param>
        public int GetElementFormatIdForFolderId(int hierarchyId, int folderId, int tenantId)
        {
            int elementFormatId = 0;
            using (NorneniaDBConnection norneniaConnection = _unifyConfiguration.DbConnection)
            {
                // The transaction only scopes the read. It is disposed without a commit, which
                // under ADO.NET rolls it back.
                IDbTransaction dbTransaction = norneniaConnection.BeginTransaction();
                try
                {
                    elementFormatId = _dataAccess.GetFormatIdByFolderId(norneniaConnection, dbTransaction, hierarchyId, folderId, tenantId);
                }
                finally
                {
                    dbTransaction.Dispose();
                }
            }
            return elementFormatId;
        }

        /// <summary>
        /// Gets the element format of the given mail hierarchy
        /// AU = ArchiveUnit
        /// </summary>
        /// <param name="hierarchyId"></param>
        public ElementFormat GetElementFormatForAU(int hierarchyId, int tenantId)
        {
            int elementFormatId = GetElementFormatIdForAU(hierarchyId, tenantId);
            return GetElementFormat(elementFormatId, tenantId);
        }

        /// <summary>
        /// Gets the element format id of the given mail hierarchy
        /// AU = ArchiveUnit
        /// </summary>
        /// <param name="hierarchyId"></param>
        public int GetElementFormatIdForAU(int hierarchyId, int tenantId)
        {
            int elementFormatId = 0;
            using (NorneniaDBConnection norneniaConnection = _unifyConfiguration.DbConnection)
            {
                IDbTransaction dbTransaction = norneniaConnection.BeginTransaction();
                try
                {
                    // Same read-only transaction pattern as the folder lookup, keyed by the
                    // hierarchy id alone.
                    elementFormatId = _dataAccess.GetFormatIdByHierarchyId(norneniaConnection, dbTransaction, hierarchyId);
                }
                finally
                {
                    dbTransaction.Dispose();
                }
            }
            return elementFormatId;
        }

        /// <summary>
        /// Checks if one the folder ids parent folder's hierarchy id ef id is not the same as the folder's parent ef id
        /// If not the same return false
        /// </summary>
        /// <param name="hierarchyId">Hierarchy id to check</param>
        /// <param name="folderIds">Folder ids to check</param>
        /// <returns>false if one of the given folder ids folder id hierarchy's parent ef id not the same as parent's folders parent ef id, otherwise true</returns>
        public bool CheckIfAllHaveTheSameEF(int hierarchyId, HashSet<int> folderIds)
        {
            using (NorneniaDBConnection norneniaConnection = _unifyConfiguration.DbConnection)
            {
                IDbTransaction dbTransaction = norneniaConnection.BeginTransaction();
                try
                {
                    // Delegates to the data layer inside a transaction that is disposed without a
                    // commit. The boolean comes straight from the data layer.
                    return _dataAccess.CheckIfAllHaveTheSameEF(norneniaConnection, dbTransaction, hierarchyId, folderIds);
                }
                finally
                {
                    dbTransaction.Dispose();
                }
            }
        }
        #endregion

        #region Search stuff

        /// <summary>
        /// Set all regular <see cref="SearchResultItem"/> in list to displayed field by <see cref="ElementFormat"/>
        /// </summary>
        /// <param name="searchResultItems"></param>
        /// <returns></returns>
        internal List<SearchResultItem> ApplySearchResultFields(List<SearchResultItem> searchResultItems)
        {
            // Rewrites each item's ExtraFields in place and returns the same list. Items are
            // grouped by FormatId so each format is loaded once per group. The mail format id
            // takes the mail path, and every other id loads the format for the current user's
            // tenant.
            Log.Debug(() => "SetFieldsInResultsFromViewSettings started");

            foreach (var structure in searchResultItems.GroupBy(x => x.FormatId))
            {
                if (structure.FirstOrDefault().FormatId == MailFieldViewSettings.MailFormatId)
                {
                    Log.Debug("Mail nalunk a structure.FirstOrDefault().FormatId!");
                    #region Mail formátum kitöltése
                    // Mail items keep only extra fields tied to a mail field whose default setting
                    // is a search field, a system field or visible. Each kept field takes its
                    // display data from that setting, and every other field is dropped.
                    List<MailFieldViewSettings> mailFieldViewSettingList = MailFieldViewSettings.GetDefaultMailViewSettings();

                    foreach (SearchResultItem resultItem in structure)
                    {
                        var docFields = new List<SearchResultItemExtraField>();
                        if (resultItem.ExtraFields != null)
                        {
                            if (resultItem.ExtraFields.Count > 0)
                            {

                                foreach (SearchResultItemExtraField searchResultItemField in resultItem.ExtraFields.Where(x => x.MailField.HasValue))
                                {
                                    MailFieldViewSettings mailFieldViewSetting = mailFieldViewSettingList.FirstOrDefault(x => x.Field == searchResultItemField.MailField);
                                    if (mailFieldViewSetting != null)
                                    {
                                        if (mailFieldViewSetting.IsSearchField || mailFieldViewSetting.SystemField || mailFieldViewSetting.Visible)
                                        {
                                            Log.Debug(() => $"which are searched We saved for mail: {searchResultItemField.MailField}");
                                            searchResultItemField.SetFieldsFromViewSettings(mailFieldViewSetting);
                                            docFields.Add(searchResultItemField);

                                        }
                                    }
                                }
                            }
                        }
                        // An item with null or empty ExtraFields ends up with an empty list.
                        resultItem.ExtraFields = docFields;
                    }
                    #endregion
                }
                else
                {
                    #region Egyéb formátum kitöltése
                    // The format is looked up with the current user's tenant. A null format throws
                    // at the debug line below.
                    var format = GetElementFormat(structure.FirstOrDefault().FormatId, _norneniaWCF.CurrentNorneniaUser.TenantId);
                    Log.Debug(() => $"for format {format.Caption.ToStringEx()} We saved these ExtraFields");
                    foreach (SearchResultItem resultItem in structure)
                    {
                        var docFields = new List<SearchResultItemExtraField>();
                        // Items with an ElementType are elements, and the rest are documents.
                        // Element output order is: size, creator view, last editor id, last editor
                        // view, last edit date, creation date, and then the remaining qualifying
                        // fields.
                        if (resultItem.ElementType != null)
                        {
                            var sizeField = resultItem.GetExtraField(ElementField.ElementSize);
                            // A missing size is reported as "0" rather than omitted.
                            if (sizeField == null || sizeField.Value == null)
                            {
                                sizeField = new SearchResultItemExtraField();
                                sizeField.ElementField = ElementField.ElementSize;
                                sizeField.Value = "0";
                            }

                            docFields.Add(sizeField);

                            // The creator view field takes the format's display settings, whether
                            // the item carried it or it is rebuilt from the creator id.
                            var creatorField = format.GetSetting(ElementField.CreatorAsView);
                            var creatorExtraField = resultItem.GetExtraField(ElementField.CreatorAsView);
                            if (creatorExtraField == null || creatorExtraField.Value == null)
                            {
                                creatorExtraField = new SearchResultItemExtraField();
                                creatorExtraField.SetFieldsFromViewSettings(creatorField);
                                // The creator id is read from the creator id field; a missing
                                // id counts as 0 and is shown as the creator.
                                object creatorId = resultItem.GetExtraField(ElementField.CreatorId)?.Value ?? "0";
                                try
                                {
                                    int userId = Convert.ToInt32(creatorId);
                                    if (userId > 0)
                                    {
                                        // User lookups go through GetCachedOrCreate under
                                        // "UserInfo_" plus the id. A user without a display name
                                        // falls back to showing the raw id.
                                        UserInfo user = Extensions.GetCachedOrCreate<UserInfo>(_norneniaWCF, $"UserInfo_{userId.ToString()}", _ => _.UserGetById(userId));

                                        if (user != null && !string.IsNullOrEmpty(user.DisplayName))
                                            creatorExtraField.Value = user.DisplayName;
                                        else
                                            creatorExtraField.Value = creatorId;
                                    }
                                    else
                                        creatorExtraField.Value = creatorId;
                                }
                                catch (Exception exc)
                                {
                                    // A non-numeric creator id, which makes Convert.ToInt32 throw,
                                    // or a failed lookup is logged, and the raw id is shown
                                    // instead.
                                    Log.Exception(exc, $"Cannot get UserInfo for Id: {creatorId.ToStringEx()}");
                                    creatorExtraField.Value = creatorId;
                                }
                                docFields.Add(creatorExtraField);
                            }
                            else
                            {
                                creatorExtraField.SetFieldsFromViewSettings(creatorField);
                                docFields.Add(creatorExtraField);
                            }

                            var lastEditorIdField = resultItem.GetExtraField(ElementField.LastEditionUser);
                            // A missing last editor id defaults to "0", which later shows "0" as
                            // the editor view.
                            if (lastEditorIdField == null || lastEditorIdField.Value == null)
                            {
                                lastEditorIdField = new SearchResultItemExtraField();
                                lastEditorIdField.ElementField = ElementField.LastEditionUser;
                                lastEditorIdField.Value = "0";
                            }

                            docFields.Add(lastEditorIdField);

                            var lasteditField = format.GetSetting(ElementField.LastEditionUserAsView);
                            var lasteditExtraField = resultItem.GetExtraField(ElementField.LastEditionUserAsView);
                            if (lasteditExtraField == null || lasteditExtraField.Value == null)
                            {
                                lasteditExtraField = new SearchResultItemExtraField();
                                lasteditExtraField.SetFieldsFromViewSettings(lasteditField);
                                try
                                {
                                    // Example: id "15" belonging to a user with a display name
                                    // shows that name. Id "0" or an unknown user shows the id
                                    // itself.
                                    int userId = Convert.ToInt32(lastEditorIdField.Value);
                                    if (userId > 0)
                                    {
                                        UserInfo user = Extensions.GetCachedOrCreate<UserInfo>(_norneniaWCF, $"UserInfo_{userId.ToString()}", _ => _.UserGetById(userId));

                                        if (user != null)
                                            if (!string.IsNullOrEmpty(user.DisplayName))
                                                lasteditExtraField.Value = user.DisplayName;
                                            else
                                                lasteditExtraField.Value = lastEditorIdField.Value;
                                        else
                                            lasteditExtraField.Value = lastEditorIdField.Value;
                                    }
                                    else
                                        lasteditExtraField.Value = lastEditorIdField.Value;
                                }
                                catch (Exception exc)
                                {
                                    Log.Exception(exc, $"Cannot get UserInfo for Id: {lastEditorIdField.Value.ToStringEx()}");
                                    lasteditExtraField.Value = lastEditorIdField.Value;
                                }
                            }
                            else
                            {
                                // When the item already carries the editor view, only the format's
                                // display settings are applied to it.
                                lasteditExtraField.SetFieldsFromViewSettings(lasteditField);
                            }
                            docFields.Add(lasteditExtraField);

                            var createdDateField = resultItem.GetExtraField(ElementField.CreationDate);
                            var editDateField = resultItem.GetExtraField(ElementField.LastEditionDate);
                            // The last edit date is emitted only together with a creation date. A
                            // missing edit date copies the creation value, and an edit value
                            // earlier than creation is raised to the creation value. As a result,
                            // an item's modification time is never before its creation time.
                            if (createdDateField != null && createdDateField.Value != null)
                            {
                                if (editDateField == null || editDateField.Value == null)
                                {
                                    editDateField = new SearchResultItemExtraField();
                                    editDateField.ElementField = ElementField.LastEditionDate;
                                    editDateField.Value = createdDateField.Value;
                                }
                                else
                                {
                                    // Both values go through Convert.ToDateTime. A value it cannot
                                    // parse throws here, outside any try, and ends the whole call.
                                    DateTime creationDate = Convert.ToDateTime(createdDateField.Value);
                                    if (Convert.ToDateTime(editDateField.Value) < creationDate)
                                    {
                                        editDateField.Value = createdDateField.Value;
                                    }
                                }
                                var editDateSetting = format.GetSetting(ElementField.LastEditionDate);
                                editDateField.SetFieldsFromViewSettings(editDateSetting);
                                docFields.Add(editDateField);
                            }

                            var creationField = format.GetSetting(ElementField.CreationDate);
                            // An item with an ElementType but no CreationDate extra field gets no
                            // creation date field.
                            if (createdDateField != null)
                            {
                                createdDateField.SetFieldsFromViewSettings(creationField);
                                docFields.Add(createdDateField);
                            }


                            // The six fields handled above are skipped so they are not added
                            // twice. Any other element field is kept only if the format has a
                            // setting for it that is a search field, a system field or shown on
                            // the detail page.
                            foreach (SearchResultItemExtraField searchResultItemField in resultItem.ExtraFields.Where(x => x.ElementField.HasValue ))
                            {
                                if (searchResultItemField.ElementField == ElementField.ElementSize ||
                                     searchResultItemField.ElementField == ElementField.CreatorAsView ||
                                     searchResultItemField.ElementField == ElementField.CreationDate ||
                                     searchResultItemField.ElementField == ElementField.LastEditionUserAsView ||
                                     searchResultItemField.ElementField == ElementField.LastEditionDate ||
                                     searchResultItemField.ElementField == ElementField.LastEditionUser)
                                    continue;
                                ElementFieldViewSettings elementFieldViewSetting = format.GetSetting(searchResultItemField.ElementField.Value);
                                if (elementFieldViewSetting != null)
                                {
                                    if ((elementFieldViewSetting.IsSearchField || elementFieldViewSetting.SystemField || elementFieldViewSetting.Visibility.HasFlag(ElementVisibility.ShowDetailPage)))
                                    {
                                        Log.Debug(() => string.Format("ElementField está pesquisado: {0}: ", searchResultItemField.ElementField));
                                        searchResultItemField.SetFieldsFromViewSettings(elementFieldViewSetting);
                                        docFields.Add(searchResultItemField);
                                    }
                                }
                            }
                            // When CreationDate was missing, editDateField keeps whatever the item
                            // carried and may be null, which yields the minimum date here; when it
                            // is present, the edit date is never earlier than the creation date.
                            resultItem.ModifiedDate = Convert.ToDateTime(editDateField?.Value);
                        }
                        else
                        {
                            // Documents use a different set of fields. When FileName has no value
                            // but Creator does, the creator text is treated as a user name. If
                            // that user has a display name, Creator shows the name and a new
                            // FileName field carries the user's id.
                            var fileNameField = resultItem.GetExtraField(DocumentField.FileName);
                            var creatorField = resultItem.GetExtraField(DocumentField.Creator);
                            if ((fileNameField == null || fileNameField.Value == null) && creatorField != null && creatorField.Value != null)
                            {
                                try
                                {
                                    string creatorName = creatorField.Value as string;
                                    if (!string.IsNullOrEmpty(creatorName))
                                    {
                                        UserInfo user = Extensions.GetCachedOrCreate<UserInfo>(_norneniaWCF, $"UserInfo_{creatorName}", _ => _.UserGetByName(creatorName));
                                        if (user != null)
                                        {
                                            if (!string.IsNullOrEmpty(user.DisplayName))
                                            {
                                                creatorField.Value = user.DisplayName;

                                                fileNameField = new SearchResultItemExtraField();
                                                fileNameField.DocumentField = DocumentField.FileName;
                                                fileNameField.Value = user.Id;
                                                docFields.Add(fileNameField);
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Log.Exception(exc, $"Cannot get UserInfo for Id: {creatorField.Value.ToStringEx()}");
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Otherwise FileName is read as a user id, and when it
                                    // resolves, Creator shows that user's display name. If neither
                                    // field exists, the null FileName throws inside this try, and
                                    // the exception is logged and passed over.
                                    int userId = Convert.ToInt32(fileNameField.Value);
                                    if (userId > 0)
                                    {
                                        UserInfo user = Extensions.GetCachedOrCreate<UserInfo>(_norneniaWCF, $"UserInfo_{userId.ToString()}", _ => _.UserGetById(userId));
                                        if (user != null)
                                        {
                                            if (!string.IsNullOrEmpty(user.DisplayName))
                                            {
                                                creatorField.Value = user.DisplayName;
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Log.Exception(exc, $"Cannot get UserInfo for DocType: {fileNameField?.Value.ToStringEx()}");
                                }
                            }


                            var creatorSetting = format.GetSetting(DocumentField.Creator);
                            // A document item with no Creator extra field gets no creator field.
                            if (creatorField != null)
                            {
                                creatorField.SetFieldsFromViewSettings(creatorSetting);
                                docFields.Add(creatorField);
                            }

                            // DocType and a new DisplayName field are added as a pair. With no
                            // DocType value, DocType copies the Creator value and DisplayName
                            // copies the FileName value. Otherwise DocType is looked up as a user
                            // name, and on a match with a display name it shows that name while
                            // DisplayName holds the user id. DisplayName is added even when its
                            // value stays null.
                            var docNameField = resultItem.GetExtraField(DocumentField.DocType);
                            var docId = new SearchResultItemExtraField();
                            docId.DocumentField = DocumentField.DisplayName;
                            if (docNameField == null || docNameField.Value == null)
                            {
                                docNameField = new SearchResultItemExtraField();
                                docNameField.DocumentField = DocumentField.DocType;
                                docNameField.Value = creatorField?.Value;
                                docId.Value = fileNameField?.Value;
                            }
                            else
                            {
                                try
                                {
                                    string doctype = docNameField.Value as string;
                                    if (!string.IsNullOrEmpty(doctype))
                                    {
                                        UserInfo user = Extensions.GetCachedOrCreate<UserInfo>(_norneniaWCF, $"UserInfo_{doctype}", _ => _.UserGetByName(doctype));

                                        if (user != null && !string.IsNullOrEmpty(user.DisplayName))
                                        {
                                            docNameField.Value = user.DisplayName;
                                            docId.Value = user.Id;
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Log.Exception(exc, $"Cannot get UserInfo for Id: {docNameField.Value.ToStringEx()}");
                                }
                            }
                            var docNameSetting = format.GetSetting(DocumentField.DocType);
                            docNameField.SetFieldsFromViewSettings(docNameSetting);
                            docFields.Add(docNameField);
                            docFields.Add(docId);


                            var creationField = resultItem.GetExtraField(DocumentField.CreationDate);
                            var editDateField = resultItem.GetExtraField(DocumentField.LastEditionDate);

                            // Same date rules as for elements, applied to the document date
                            // fields.
                            if (creationField != null && creationField.Value != null)
                            {
                                if (editDateField == null || editDateField.Value == null)
                                {
                                    editDateField = new SearchResultItemExtraField();
                                    editDateField.DocumentField = DocumentField.LastEditionDate;
                                    editDateField.Value = creationField.Value;
                                }
                                else
                                {
                                    DateTime creationDate = Convert.ToDateTime(creationField.Value);
                                    if (Convert.ToDateTime(editDateField.Value) < creationDate)
                                    {
                                        editDateField.Value = creationField.Value;
                                    }
                                }

                                var editDateSetting = format.GetSetting(DocumentField.LastEditionDate);
                                editDateField.SetFieldsFromViewSettings(editDateSetting);
                                docFields.Add(editDateField);
                            }

                            var creationDateSetting = format.GetSetting(DocumentField.CreationDate);
                            // As with elements, a document without a CreationDate extra field
                            // gets no creation date field.
                            if (creationField != null)
                            {
                                creationField.SetFieldsFromViewSettings(creationDateSetting);
                                docFields.Add(creationField);
                            }

                            // Fields already emitted above are skipped. Any other document field
                            // needs a setting that is a search field, a system field or shown on
                            // the detail page.
                            foreach (SearchResultItemExtraField searchResultItemField in resultItem.ExtraFields.Where(x => x.DocumentField.HasValue))
                            {
                                if (searchResultItemField.DocumentField == DocumentField.CreationDate ||
                                      searchResultItemField.DocumentField == DocumentField.DisplayName ||
                                      searchResultItemField.DocumentField == DocumentField.FileName ||
                                      searchResultItemField.DocumentField == DocumentField.DocType ||
                                      searchResultItemField.DocumentField == DocumentField.LastEditionDate ||
                                      searchResultItemField.DocumentField == DocumentField.Creator
                                      )
                                    continue;
                                DocumentFieldViewSettings documentFieldViewSetting = format.GetSetting(searchResultItemField.DocumentField.Value);
                                if (documentFieldViewSetting != null)
                                {
                                    if ((documentFieldViewSetting.IsSearchField || documentFieldViewSetting.SystemField || documentFieldViewSetting.Visibility.HasFlag(DocumentVisibility.ShowDetailPage)))
                                    {
                                        Log.Debug(() => string.Format("DocumentField está pesquisado: {0}: ", searchResultItemField.DocumentField));
                                        searchResultItemField.SetFieldsFromViewSettings(documentFieldViewSetting);
                                        docFields.Add(searchResultItemField);
                                    }
                                }
                            }
                            resultItem.ModifiedDate = Convert.ToDateTime(editDateField?.Value);
                        }
                        // The rebuilt list replaces the item's fields, so anything not added above
                        // disappears from the result.
                        resultItem.ExtraFields = docFields;
                    }
                    #endregion

                }
            }
            return searchResultItems;
        }
        #endregion

        /// <summary>
        /// Merges the search fields of all the tenant's formats, localized, into one FormField per
        /// CommonName. Each FormField holds one description per format that uses the field. The
        /// default mail search fields are appended under format id -1, and the list is sorted by
        /// CommonName. A FormField's caption comes from the first field that created it.
        /// </summary>
        internal List<FormField> BuildFormFields(int tenantId)
        {
            List<FormField> formFields = new List<FormField>();

            // Fill formFields with data from DefaultElementFormatFields (The base)
            foreach (ElementFormat elementFormat in GetAllElementFormats(tenantId))
            {
                foreach (var field in elementFormat.ElementFieldViewSettings.Where(field => field.IsSearchField))
                {
                    var existingDefaultElementFormatField = formFields.FirstOrDefault(eff => eff.FieldCommonName == field.CommonName);
                    if (existingDefaultElementFormatField == null)
                    {
                        existingDefaultElementFormatField = new FormField(field.Caption, field.CommonName);
                        formFields.Add(existingDefaultElementFormatField);
                    }

                    ElementFormatFieldDescription fieldDescription = new ElementFormatFieldDescription()
                    {
                        ElementFormatID = elementFormat.Id,
                        ElementFormatCaption = elementFormat.Caption,
                        Format = field.Format,
                        LocalizationID = field.LocID
                    };

                    // Type mapping: checkbox fields search as integers, Time maps to time, and
                    // TimeHMS gets no description. Any other format uses the element field's own
                    // type. The FormField is created before this check, so a field used only as
                    // TimeHMS still appears, with no descriptions.
                    if (field.Format == CustomFormats.Checkbox)
                    {
                        fieldDescription.FieldType = TypeEnum.Integer;
                    }
                    else if (field.Format == CustomFormats.Time)
                    {
                        fieldDescription.FieldType = TypeEnum.Time;
                    }
                    else if (field.Format == CustomFormats.TimeHMS)
                    {
                        continue;
                    }
                    else
                    {
                        fieldDescription.FieldType = HierarchyElement.Type(field.Field);
                    }

                    existingDefaultElementFormatField.FieldDescriptions.Add(fieldDescription);
                }

                foreach (var field in elementFormat.DocumentFieldViewSettings.Where(field => field.IsSearchField))
                {
                    var existingDefaultElementFormatField = formFields.FirstOrDefault(eff => eff.FieldCommonName == field.CommonName);
                    if (existingDefaultElementFormatField == null)
                    {
                        existingDefaultElementFormatField = new FormField(field.Caption, field.CommonName);
                        formFields.Add(existingDefaultElementFormatField);
                    }

                    ElementFormatFieldDescription fieldDescription = new ElementFormatFieldDescription()
                    {
                        ElementFormatID = elementFormat.Id,
                        ElementFormatCaption = elementFormat.Caption,
                        Format = field.Format,
                        LocalizationID = field.LocID
                    };

                    // Same mapping as for element fields, with the fallback type taken from
                    // HierarchyDocument.
                    if (field.Format == CustomFormats.Checkbox)
                    {
                        fieldDescription.FieldType = TypeEnum.Integer;
                    }
                    else if (field.Format == CustomFormats.Time)
                    {
                        fieldDescription.FieldType = TypeEnum.Time;
                    }
                    else if (field.Format == CustomFormats.TimeHMS)
                    {
                        continue;
                    }
                    else
                    {
                        fieldDescription.FieldType = HierarchyDocument.Type(field.Field);
                    }

                    existingDefaultElementFormatField.FieldDescriptions.Add(fieldDescription);
                }
            }

            // Fill formFields with required default mail data
            foreach (MailFieldViewSettings field in MailFieldViewSettings.GetDefaultMailViewSettings().Where(field => field.IsSearchField))
            {
                var existingDefaultElementFormatField = formFields.FirstOrDefault(eff => eff.FieldCommonName == field.CommonName);
                if (existingDefaultElementFormatField == null)
                {
                    existingDefaultElementFormatField = new FormField(field.Caption, field.CommonName);
                    formFields.Add(existingDefaultElementFormatField);
                }

                // Mail fields get format id -1 and a fixed caption text, which the inline note
                // says is matched in another place.
                existingDefaultElementFormatField.FieldDescriptions.Add(new ElementFormatFieldDescription()
                {
                    ElementFormatID = -1,
                    ElementFormatCaption = "MailFieldViewSettings",  /* Make sure to mach it with the other occurence of this string */
                    FieldType = MailFieldViewSettings.Type(field.Field),
                    Format = field.Format,
                    LocalizationID = field.LocID
                });
            }

            // OrderBy on strings uses the default comparer, which compares by the current culture.
            return formFields.OrderBy(field => field.FieldCommonName).ToList();
        }
    }
}

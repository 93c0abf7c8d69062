/*
 * Extension helpers for the service layer. They cache service results in the process-wide
 * MemoryCache and look up site hierarchy ids and site types from the service's site list. They
 * turn recycle-bin entries into hierarchy elements and documents, and map allowed-action flags
 * onto folder and document right sets. They copy hierarchy document fields into a document's
 * name/value description list, convert name/value pairs between three representations, and parse
 * string settings with a fallback default. ChangeNorneniaDocument drives ChangeValueOrNull, which
 * writes through ChangeValueOrSetNew. The other helpers stand alone.
 */
using log4net;
using Nornenia.API;
using Nornenia.Security;
using DocumentRights = Nornenia.Security.DocumentRights;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF.AxonivyHSService;
using Nornenia.Unify.CommonItemURI;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;

namespace Nornenia.Unify.WCF
{
    public static partial class Extensions
    {
        /// <summary>
        /// The logger is named after the declaring class, found by reflection, so warnings from
        /// ConvertSetting carry that class's name.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the cached value for cacheKey, or runs the factory and caches a non-null result
        /// until an absolute expiry. The cache is MemoryCache.Default, which every caller in the
        /// process shares. Each cacheKey must therefore always be used with the same TResult,
        /// because the stored object is cast back on a hit.
        /// </summary>
        internal static TResult GetCachedOrCreate<TResult>(this NorneniaWCF norneniaWCF, string cacheKey, Func<INorneniaWCF, TResult> getNorneniaValueFunc)
        {
            var cache = MemoryCache.Default;
            if (cache.Contains(cacheKey))
            {
                // An entry can expire between Contains and Get. Get then returns null, which the
                // cast passes through for reference types.
                return (TResult)cache.Get(cacheKey);
            }

            var eidts = getNorneniaValueFunc(norneniaWCF);
            // Null results are not cached, so the factory runs again on every call until it
            // returns a value.
            if (eidts != null)
            {
                var cachePolicy = new CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTime.Now.AddMinutes(ds.ItemProvider.NorneniaWCFCacheDurationMinutes),
                };
                // If another caller stored the key in the meantime, Add returns false and keeps
                // the existing entry. This call still returns its own freshly built value.
                var added = cache.Add(cacheKey, eidts, cachePolicy);
            }

            return eidts;
        }

        /// <summary>
        /// Returns the hierarchy ids of sites whose SiteType equals siteType, or of every site for
        /// All; null when there are no sites.
        /// </summary>
        internal static List<int> GetHierarchyIdsBySiteType(this NorneniaWCF ws, HierarchySiteType siteType)
        {
            var sites = ws.SiteItems;
            // Only these four filters are handled. If sites exist but none match, the result is an
            // empty list rather than null.
            if (siteType == HierarchySiteType.All || siteType == HierarchySiteType.Provider
                || siteType == HierarchySiteType.External || siteType == HierarchySiteType.Internal)
            {
                // An All filter matches every site; other filters are compared by equality.
                return sites?.Count > 0
                    ? sites.Where(site => siteType == HierarchySiteType.All || site.SiteType == siteType)
                        .Select(site => site.HierarchyId)
                        .ToList()
                    : null;
            }
            // Any other HierarchySiteType value ends here, whether or not sites are loaded.
            throw new NotSupportedException($"Site hierarchy filter with site type {siteType} isn't supported yet.");
        }

        /// <summary>
        /// Finds the first site whose HierarchyId equals id and returns its SiteType.
        /// </summary>
        internal static HierarchySiteType GetSiteTypeById(this NorneniaWCF ws, int id)
        {
            var sites = ws.SiteItems;
            if (sites != null)
            {
                if (sites.Count > 0)
                {
                    var site = sites.FirstOrDefault(item => item.HierarchyId == id);
                    if (site != null)
                    {
                        return site.SiteType;
                    }
                }
            }
            // When there are no sites or the id is unknown, the result is the enum value 0.
            return 0;
        }

        /// <summary>
        /// Builds a childless hierarchy element from a deleted folder entry. Entries whose
        /// breadcrumb has fewer than two parts give null.
        /// </summary>
        public static HierarchyElement CreateElementFromRecycleBinEntry(RecycleBinEntry recBinEntry)
        {
            if (recBinEntry.Breadcrumb == null || recBinEntry.Breadcrumb.Length < 2)
                return null;

            var elem = new HierarchyElement();

            elem.CreatorName = recBinEntry.UserName;
            elem.CreatorId = recBinEntry.UserId;
            // The element has no real creation date here, so the deletion date fills CreationDate.
            elem.CreationDate = recBinEntry.DeletionDate;
            elem.ImportName = recBinEntry.Name;
            elem.ItemUri = recBinEntry.ItemUri;
            elem.NumberOfChildren = 0;
            // The id is derived from the entry's item URI, not taken from a field of the entry.
            elem.Id = recBinEntry.ItemUri.ToItemURIOrDefault().GetItemIdOriginal();
            // A ParentId of -1 marks the element as detached from any parent in the hierarchy.
            elem.ParentId = -1;
            return elem;
        }

        /// <summary>
        /// Builds a hierarchy document from a deleted document entry. Entries without an Eid give
        /// null, since the URI and id both need it.
        /// </summary>
        public static HierarchyDocument CreateDocumentFromRecycleBinEntry(RecycleBinEntry recBinEntry)
        {
            if (recBinEntry.Eid == null)
                return null;

            var doc = new HierarchyDocument();

            doc.CreatorName = recBinEntry.UserName;
            doc.CreatorId = recBinEntry.UserId;
            doc.CreationDate = recBinEntry.DeletionDate;
            doc.ImportName = recBinEntry.Name;
            // The document URI is the entry's item URI, followed by the query-parameter constant
            // and the Eid.
            doc.ItemUri = recBinEntry.ItemUri + soch.Common.Constants.QueryParameterEID + recBinEntry.Eid;
            doc.Id = recBinEntry.TextEid;
            return doc;
        }

        /// <summary>
        /// Maps a folder's allowed actions onto a pair of sets: folder rights first, document
        /// rights second. Each flag adds its own rights, so the sets only grow.
        /// </summary>
        public static Tuple<HashSet<FolderRights>, HashSet<DocumentRights>> CreateNorneniaRights(this ElementAllowedActions permissions)
        {
            var folderRights = new HashSet<FolderRights>();
            var documentRights = new HashSet<DocumentRights>();
            // Read access alone grants folder Read plus nine document rights, covering viewing,
            // printing, export and download.
            if (permissions.ReadIsAllowed)
            {
                folderRights.Add(FolderRights.Read);
                documentRights.Add(DocumentRights.EnjoyIsAllowed);
                documentRights.Add(DocumentRights.Preview);
                documentRights.Add(DocumentRights.View);
                documentRights.Add(DocumentRights.Read);
                documentRights.Add(DocumentRights.Print);
                documentRights.Add(DocumentRights.ExportIsAllowed);
                documentRights.Add(DocumentRights.OpenWithApplicationIsAllowed);
                documentRights.Add(DocumentRights.ShowHistoryIsAllowed);
                documentRights.Add(DocumentRights.DownloadIsAllowed);
            }
            // The "== true" tests treat a flag that is false or has no value as not allowed.
            if (permissions.DeleteChildDocumentsIsAllowed == true)
            {
                documentRights.Add(DocumentRights.Delete);
                documentRights.Add(DocumentRights.MoveIsAllowed);
            }

            if (permissions.CreateNewChildDocumentIsAllowed == true)
            {
                documentRights.Add(DocumentRights.Write);
                documentRights.Add(DocumentRights.ModifyIsAllowed);
                documentRights.Add(DocumentRights.SaveAndCloseIsAllowed);
            }
            // Creating child elements grants both AddSubfolder and folder Write.
            if (permissions.CreateNewChildElementIsAllowed == true)
            {
                folderRights.Add(FolderRights.AddSubfolder);
                folderRights.Add(FolderRights.Write);
            }
            if (permissions.DeleteChildElementsIsAllowed == true)
            {
                folderRights.Add(FolderRights.Delete);
            }
            return new Tuple<HashSet<FolderRights>, HashSet<DocumentRights>>(folderRights, documentRights);
        }

        /// <summary>
        /// Maps a document's allowed actions. Nothing here adds folder rights beyond Read, so
        /// folder Write, AddSubfolder and Delete never appear in the result.
        /// </summary>
        public static Tuple<HashSet<FolderRights>, HashSet<DocumentRights>> CreateNorneniaRights(this DocumentAllowedActions permissions)
        {
            var folderRights = new HashSet<FolderRights>();
            var documentRights = new HashSet<DocumentRights>();
            if (permissions.ReadIsAllowed)
            {
                folderRights.Add(FolderRights.Read);
                documentRights.Add(DocumentRights.EnjoyIsAllowed);
                documentRights.Add(DocumentRights.Preview);
                documentRights.Add(DocumentRights.View);
                documentRights.Add(DocumentRights.Read);
                documentRights.Add(DocumentRights.Print);
                documentRights.Add(DocumentRights.ExportIsAllowed);
                documentRights.Add(DocumentRights.OpenWithApplicationIsAllowed);
                documentRights.Add(DocumentRights.ShowHistoryIsAllowed);
                documentRights.Add(DocumentRights.DownloadIsAllowed);
            }
            if (permissions.ModifyDocumentIsAllowed == true)
            {
                documentRights.Add(DocumentRights.Write);
                documentRights.Add(DocumentRights.ModifyIsAllowed);
                documentRights.Add(DocumentRights.SaveAndCloseIsAllowed);
            }
            return new Tuple<HashSet<FolderRights>, HashSet<DocumentRights>>(folderRights, documentRights);
        }

        /// <summary>
        /// Copies a hierarchy document's fixed and extra fields into the description list of
        /// norneniaDoc, changing it in place, and returns it. A null norneniaDoc gives null.
        /// </summary>
        public static NorneniaDocument ChangeNorneniaDocument(this NorneniaDocument norneniaDoc, HierarchyDocument hdoc)
        {
            if (norneniaDoc == null)
            {
                return null;
            }
            // The description list must exist before ChangeValueOrNull runs, because
            // ChangeValueOrSetNew searches and appends to it.
            if (norneniaDoc.Desc == null)
            {
                norneniaDoc.Desc = new List<Nornenia.API.NameValue>();
            }
            var docName = hdoc[DocumentField.DisplayName];
            // The name is replaced only by a non-blank string. Otherwise the existing name is
            // kept, though the DisplayName description entry is still updated below.
            if (docName != null && docName is string && !string.IsNullOrWhiteSpace(docName.ToString()))
            {
                norneniaDoc.Name = docName.ToString();
            }

            ChangeValueOrNull(norneniaDoc, hdoc, DocumentField.DisplayName);
            ChangeValueOrNull(norneniaDoc, hdoc, DocumentField.ImportDate);
            ChangeValueOrNull(norneniaDoc, hdoc, DocumentField.Author);
            ChangeValueOrNull(norneniaDoc, hdoc, DocumentField.ArchiveDate);
            ChangeValueOrNull(norneniaDoc, hdoc, DocumentField.IsArchived);
            ChangeValueOrNull(norneniaDoc, hdoc, DocumentField.LastChangeDate);
            ChangeValueOrNull(norneniaDoc, hdoc, DocumentField.ArchiveIssue);
            ChangeValueOrNull(norneniaDoc, hdoc, DocumentField.ArchiveUnit);
            if (hdoc.ExtraFields != null)
            {
                if (hdoc.ExtraFields.Count > 0)
                {
                    // Each extra field key is written the same way as the fixed fields, and may
                    // overwrite an entry already set above.
                    foreach (var df in hdoc.ExtraFields)
                    {
                        ChangeValueOrNull(norneniaDoc, hdoc, df.Key);
                    }
                }
            }
            return norneniaDoc;
        }

        /// <summary>
        /// Writes one field into the description list under its column name. An extra field's value
        /// takes precedence over the document's own field value. Values that count as empty are
        /// stored as a null value, never removed, so the entry always exists afterwards.
        /// </summary>
        public static void ChangeValueOrNull(this NorneniaDocument pdoc, HierarchyDocument hdoc, DocumentField field)
        {
            var extraField = hdoc.GetExtraField(field);
            object value;
            if (extraField == null)
            {
                value = hdoc[field];
            }
            else
            {
                value = extraField.GetValue();
            }

            if (value != null)
            {
                // Blank strings count as empty. For example, "  " becomes null, while "A" is
                // stored.
                if (value is string)
                {
                    if (!string.IsNullOrWhiteSpace(value.ToString()))
                    {
                        pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), value);
                        return;
                    }
                }
                else if (value is int)
                {
                    if (Convert.ToInt32(value) != 0)
                    {
                        pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), value);
                        return;
                    }
                }
                else if (value is decimal?)
                {
                    if (Convert.ToDecimal(value) != decimal.Zero)
                    {
                        pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), value);
                        return;
                    }
                }
                else if (value is DateTime?)
                {
                    // Dates on or before the SQL Server minimum date (the first day of 1753) count
                    // as empty. This includes DateTime.MinValue.
                    if (Convert.ToDateTime(value) > SqlDateTime.MinValue.Value.Date)
                    {
                        pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), value);
                        return;
                    }
                }
                else if (value is DateTime)
                {
                    if (Convert.ToDateTime(value) > SqlDateTime.MinValue.Value.Date)
                    {
                        pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), value);
                        return;
                    }
                }
                else if (value is long)
                {
                    pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), value);
                    return;
                }
                else if (value is List<string>)
                {
                    pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), ((List<string>)value).ToStringJoin(","));
                    return;
                }
            }
            // Null values, empty values and any type not handled above all end here and store
            // null.
            pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), null);

        }

        /// <summary>
        /// Sets the value of the first entry whose name matches ignoring case, or appends a new
        /// entry. Repeated calls with "Author" and "AUTHOR" therefore update a single entry.
        /// </summary>
        public static void ChangeValueOrSetNew(this List<Nornenia.API.NameValue> nv, string name, object newValue)
        {
            var nvItem = nv.FirstOrDefault(item => item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (nvItem != null)
            {
                nvItem.Value = newValue;
                return;
            }
            nvItem = new Nornenia.API.NameValue()
            {
                Name = name,
                Value = newValue
            };
            nv.Add(nvItem);
        }

        /// <summary>
        /// These four overloads convert name/value pairs in both directions, between the item-URI
        /// NameValue type and NameValueType. The list forms keep item order, and LINQ throws on a
        /// null list.
        /// </summary>
        public static List<NameValueType> ConvertNVType(this List<Nornenia.Unify.CommonItemURI.NameValue> nameValues)
        {
            return nameValues
                .Select(item => new NameValueType(item.Name, item.Value))
                .ToList();
        }

        public static NameValueType ConvertNVType(this Nornenia.Unify.CommonItemURI.NameValue nameValue)
        {
            return new NameValueType(nameValue.Name, nameValue.Value);
        }

        /// <summary>
        /// Going back, the value is read from ValueObject rather than a value property.
        /// </summary>
        public static List<Nornenia.Unify.CommonItemURI.NameValue> ConvertNVType(this List<NameValueType> nameValue)
        {
            return nameValue
                .Select(item => new Nornenia.Unify.CommonItemURI.NameValue(item.Name, item.ValueObject))
                .ToList();
        }

        public static Nornenia.Unify.CommonItemURI.NameValue ConvertNVType(this NameValueType nameValue)
        {
            return new Nornenia.Unify.CommonItemURI.NameValue(nameValue.Name, nameValue.ValueObject);
        }

        /// <summary>
        /// Converts name/value pairs into the service's nameValueType array, in the same order,
        /// with each value rendered as an invariant-culture string and tagged with its type. A null
        /// list gives null and an empty list gives an empty array.
        /// </summary>
        public static Nornenia.Unify.WCF.AxonivyHSService.nameValueType[] ConvertAxonNVType(this List<Nornenia.Unify.CommonItemURI.NameValue> nameValue)
        {
            if (nameValue == null)
            {
                return null;
            }

            if (nameValue.Count == 0)
            {
                return new Nornenia.Unify.WCF.AxonivyHSService.nameValueType[0];
            }
            var axonNameValue = new Nornenia.Unify.WCF.AxonivyHSService.nameValueType[nameValue.Count];
            var ni = 0;
            foreach (var nv in nameValue)
            {
                var axonNv = new Nornenia.Unify.WCF.AxonivyHSService.nameValueType()
                {
                    name = nv.Name,
                };
                // Both null and DBNull become a null value tagged as STRING.
                if ((object)nv.Value == null || (object)nv.Value == DBNull.Value)
                {
                    axonNv.value = null;
                    axonNv.type = Nornenia.Unify.WCF.AxonivyHSService.nvType.STRING;
                }
                else
                {
                    var type = ((object)nv.Value).GetType();
                    if (type == typeof(string))
                    {
                        axonNv.value = nv.Value.ToString();
                        axonNv.type = Nornenia.Unify.WCF.AxonivyHSService.nvType.STRING;
                    }
                    else if (type == typeof(DateTime))
                    {
                        // Dates are written day first with a 24-hour clock and no time zone.
                        axonNv.value = ((DateTime)(object)nv.Value).ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        axonNv.type = Nornenia.Unify.WCF.AxonivyHSService.nvType.DATETIME;
                    }
                    else if (type == typeof(decimal))
                    {
                        // Decimals always carry two places with a dot and no grouping. For
                        // example, 1234.5m becomes "1234.50".
                        axonNv.value = ((decimal)(object)nv.Value).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                        axonNv.type = Nornenia.Unify.WCF.AxonivyHSService.nvType.DECIMAL;
                    }
                    else if (type == typeof(long))
                    {
                        // Whole numbers are written without separators. For example, 1500 becomes
                        // "1500".
                        axonNv.value = ((long)(object)nv.Value).ToString("0", System.Globalization.CultureInfo.InvariantCulture);
                        axonNv.type = Nornenia.Unify.WCF.AxonivyHSService.nvType.LONG;
                    }
                    else if (type == typeof(int))
                    {
                        axonNv.value = ((int)(object)nv.Value).ToString("0", System.Globalization.CultureInfo.InvariantCulture);
                        axonNv.type = Nornenia.Unify.WCF.AxonivyHSService.nvType.INT;
                    }
                    else if (type == typeof(double) || type == typeof(long))
                    {
                        axonNv.value = ((double)(object)nv.Value).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                        axonNv.type = Nornenia.Unify.WCF.AxonivyHSService.nvType.DOUBLE;
                    }
                    else if (type == typeof(byte[]))
                    {
                        // Byte arrays are sent as Base64 text.
                        axonNv.value = Convert.ToBase64String((byte[])(object)nv.Value);
                        axonNv.type = Nornenia.Unify.WCF.AxonivyHSService.nvType.BINARYBASE64;
                    }
                    else
                    {
                        // Any other value type, such as bool or float, aborts the whole conversion
                        // with this exception, and no partial array is returned.
                        throw new ArgumentException($"Property type {type} isn't supported yet.");
                    }
                }
                axonNameValue[ni] = axonNv;
                ni++;
            }
            return axonNameValue;
        }

        /// <summary>
        /// Parses a configuration string into T with the type's TypeDescriptor converter. Null or
        /// empty input and any conversion failure return defaultValue with a warning instead of
        /// throwing.
        /// </summary>
        public static T ConvertSetting<T>(string valueStr, T defaultValue)
        {
            if (string.IsNullOrEmpty(valueStr))
            {
                _log.Warn(() => $"{valueStr.ToStringEx()} is NULL or empty. Returning default setting '{defaultValue}'.");
                return defaultValue;
            }
            try
            {
                var tc = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                if (tc != null)
                {
                    // The invariant culture keeps parsing independent of the server's culture. For
                    // example, "1.5" becomes 1.5 for a double.
                    return (T)tc.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, valueStr);
                }
                else
                {
                    _log.Warn(() => $"{valueStr.ToStringEx()} conversion is not supported. Returning default setting '{defaultValue.ToStringEx()}'.");
                    return defaultValue;
                }
            }
            catch (Exception)
            {
                // Every exception from the converter is caught. For example, "abc" for an int
                // returns the default instead of failing.
                _log.Warn(() => $"{valueStr.ToStringEx()} conversion is not supported. Returning default setting '{defaultValue.ToStringEx()}'.");
                return defaultValue;
            }
        }
    }
}

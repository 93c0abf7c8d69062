/*
 * Turns raw database column maps and archive document descriptions into hierarchy model objects:
 * elements, tree items, mailbox items and hierarchy documents. Most row-based builders read
 * columns through a small set of static getters that share one rule: null, DBNull and the empty
 * string count as absent, and anything else goes through Convert.ChangeType. The required getters
 * throw for absent values, while the default and nullable getters substitute a fallback. The
 * document builders instead walk a property list once, match each name against a known column and
 * copy typed extra fields. They finish by adding the checked-in flag whenever the document is not
 * checked out. Apart from the optional fillExtraValues dictionary, only the two instance methods
 * change objects passed in; every builder returns a newly allocated object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Apart from the constructor and the two RemoveInvisibleFieldsValues overloads, every member
    /// is static or a nested type, so most callers use it without creating an instance.
    /// </summary>
    public class ElementManager
    {
        /// <summary>
        /// Configuration supplied to the constructor and kept per instance; the static builders and
        /// getters have no access to it.
        /// </summary>
        private UnifyWcfConfiguration _configuration;

        /// <summary>
        /// Stores the given configuration as is, without checking it, so a null config is accepted.
        /// </summary>
        public ElementManager(UnifyWcfConfiguration config)
        {
            _configuration = config;
        }

        /// <summary>
        /// Clears each listed field of the element in place by assigning null through the element's
        /// field indexer. An empty set leaves the element unchanged, and because a HashSet holds
        /// each field once, no field is cleared twice. Fields not in the set keep their values.
        /// </summary>
        public void RemoveInvisibleFieldsValues(HierarchyElement element, HashSet<ElementField> hiddenFields)
        {
            foreach (var field in hiddenFields)
            {
                element[field] = null;
            }
        }

        /// <summary>
        /// Same in-place clearing for documents, keyed by DocumentField instead of ElementField;
        /// the document passed in is modified and nothing is returned.
        /// </summary>
        public void RemoveInvisibleFieldsValues(HierarchyDocument document, HashSet<DocumentField> hiddenFields)
        {
            foreach (var field in hiddenFields)
            {
                document[field] = null;
            }
        }

        /// <summary>
        /// Builds a full HierarchyElement from one row of column values keyed by column name. Eid
        /// and WebDavName must be present and non-empty or the call throws. Most other columns fall
        /// back to a default when missing, null, DBNull or an empty string. The site branch decides
        /// SiteId, ParentId and creator data, and every extra field is read last, so each ends as
        /// either a converted value or null.
        /// </summary>
        public static HierarchyElement CreateElementFromNameValues(Dictionary<string, ColumnValue> nameValues)
        {
            HierarchyElement element = new HierarchyElement();
            // GetValueRequired throws KeyNotFoundException when the Eid column is missing and
            // ArgumentNullException when it is empty, so no element is built without an id.
            element.Id = ElementManager.GetValueRequired<int>(nameValues, ElementField.Eid);
            element.SiteId = ElementManager.GetValueDefault<int>(nameValues, ElementField.SiteId, 0);
            // A SiteId of 0 means the row carried no usable site column. Example: with the site
            // column at 0 and the key !ElementId! present, SiteId becomes Id. Without that key,
            // SiteId comes from !HierarchyID!, and if that is also 0 or absent the method throws.
            if (element.SiteId == 0)
            {
                // If the fetched element is a site; then there is no parentId or siteId.
                if (nameValues.ContainsKey("!ElementId!"))
                {
                    // Only the presence of the key is tested; its value is never read, so even a
                    // null entry makes the element its own site.
                    element.SiteId = element.Id;
                }
                else
                {
                    // A missing, null, DBNull or empty !HierarchyID! yields 0 here and falls
                    // through to the check below.
                    element.SiteId = ElementManager.GetValueDefault<int>(nameValues, "!HierarchyID!", 0);
                }

                if (element.SiteId == 0)
                {
                    // Thrown as KeyNotFoundException, the same type GetValueRequired uses for a
                    // missing column, so a single catch covers both cases.
                    throw new KeyNotFoundException(string.Format("Column '{0}'parentId and '!HierarchyID!' doesn't contain a valid value.", ElementField.SiteId));
                }
                // In this branch ParentId is optional and defaults to 0. CreatorId and ModifiedId
                // are left at whatever a new HierarchyElement starts with.
                element.ParentId = ElementManager.GetValueDefault<int>(nameValues, ElementField.ParentId, 0);
                // Every element that reaches this branch is marked PrivateFixed, however its
                // SiteId was resolved. Rows with a non-zero site column keep the SiteType default.
                element.SiteType = HierarchySiteType.PrivateFixed;
            }
            else
            {
                // For ordinary elements CreatorId and ParentId are required, so a row with a site
                // column but no creator or parent throws.
                element.CreatorId = ElementManager.GetValueRequired<int>(nameValues, ElementField.CreatorId);
                element.ParentId = ElementManager.GetValueRequired<int>(nameValues, ElementField.ParentId);
                // ModifiedId falls back to the creator, so a row with no modifier reports its
                // creator instead. Example: CreatorId 7 with no modified column gives ModifiedId
                // 7.
                element.ModifiedId = ElementManager.GetValueDefault<int>(nameValues, ElementField.ModifiedId, element.CreatorId);
            }
            element.ImportName = ElementManager.GetValueDefault<string>(nameValues, ElementField.ImportName, "");
            // Any non-zero value counts as deleted: 0 gives false, while 1 or 2 give true. A
            // missing, null or empty column means not deleted.
            element.Deleted = (ElementManager.GetValueDefault<int>(nameValues, ElementField.Deleted, 0) == 0 ? false : true);
            // WebDavName is the second required column; an empty string is rejected rather than
            // defaulted.
            element.WebDavName = ElementManager.GetValueRequired<string>(nameValues, ElementField.WebDavName);
            // A missing type column yields Folder here, unlike the tree-item builders, which fall
            // back to 0.
            element.ElementType = (ElementType)ElementManager.GetValueDefault<int>(nameValues, ElementField.Type, (int)ElementType.Folder);
            // An absent creation or modified date becomes DateTime.MinValue, not null, so that
            // value marks "no date" for these two properties.
            element.CreationDate = ElementManager.GetValueDefault<DateTime>(nameValues, ElementField.CreationDate, DateTime.MinValue);
            element.ModifiedDate = ElementManager.GetValueDefault<DateTime>(nameValues, ElementField.ModifiedDate, DateTime.MinValue);
            element.Description = ElementManager.GetValueDefault<string>(nameValues, ElementField.Description, "");
            element.ShareId = ElementManager.GetValueDefault<int>(nameValues, ElementField.ShareId, 0);
            // ImageEID is read as a string, so a numeric column value is converted into its text
            // form by Convert.ChangeType.
            element.ImageEID = ElementManager.GetValueDefault<string>(nameValues, ElementField.ImageEID, "");
            element.FormatId = ElementManager.GetValueDefault<int>(nameValues, ElementField.FormatId, 0);
            // The integer is cast to ItemStatuses without range checking, so bit combinations
            // outside the named flags pass through unchanged.
            element.ItemStatus = (ItemStatuses)ElementManager.GetValueDefault<int>(nameValues, ElementField.ItemStatus, 0);
            #pragma warning disable 0612
            element.Status = ElementManager.GetOldStatusFormNewStatus(element.ItemStatus);
            #pragma warning restore 0612
            // CustomStatus is a comma-separated string split into a list; a missing or empty
            // column leaves it null rather than an empty list.
            element.CustomStatus = ElementManager.GetValueList(nameValues, HierarchyElement.ColumnName(ElementField.CustomStatus));
            // Sixteen number, sixteen text and ten date extra fields follow. Each getter returns
            // null when its column is missing or reports no value, so every slot is assigned,
            // including ones with no data.
            element[ElementField.NumberExField0] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField0);
            element[ElementField.NumberExField1] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField1);
            element[ElementField.NumberExField2] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField2);
            element[ElementField.NumberExField3] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField3);
            element[ElementField.NumberExField4] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField4);
            element[ElementField.NumberExField5] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField5);
            element[ElementField.NumberExField6] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField6);
            element[ElementField.NumberExField7] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField7);
            element[ElementField.NumberExField8] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField8);
            element[ElementField.NumberExField9] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField9);
            element[ElementField.NumberExField10] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField10);
            element[ElementField.NumberExField11] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField11);
            element[ElementField.NumberExField12] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField12);
            element[ElementField.NumberExField13] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField13);
            element[ElementField.NumberExField14] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField14);
            element[ElementField.NumberExField15] = ElementManager.GetNumberExtraField(nameValues, ElementField.NumberExField15);
            // For text extra fields, a column that reports a value but holds null, DBNull or an
            // empty string becomes "", while a column reporting no value becomes null.
            element[ElementField.TextExField0] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField0);
            element[ElementField.TextExField1] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField1);
            element[ElementField.TextExField2] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField2);
            element[ElementField.TextExField3] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField3);
            element[ElementField.TextExField4] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField4);
            element[ElementField.TextExField5] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField5);
            element[ElementField.TextExField6] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField6);
            element[ElementField.TextExField7] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField7);
            element[ElementField.TextExField8] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField8);
            element[ElementField.TextExField9] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField9);
            element[ElementField.TextExField10] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField10);
            element[ElementField.TextExField11] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField11);
            element[ElementField.TextExField12] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField12);
            element[ElementField.TextExField13] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField13);
            element[ElementField.TextExField14] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField14);
            element[ElementField.TextExField15] = ElementManager.GetTextExtraField(nameValues, ElementField.TextExField15);
            // Date extra fields go through GetValueNullable, so an empty or DBNull value gives
            // null rather than a default date.
            element[ElementField.DateTimeExField0] = ElementManager.GetDateTimeExtraField(nameValues, ElementField.DateTimeExField0);
            element[ElementField.DateTimeExField1] = ElementManager.GetDateTimeExtraField(nameValues, ElementField.DateTimeExField1);
            element[ElementField.DateTimeExField2] = ElementManager.GetDateTimeExtraField(nameValues, ElementField.DateTimeExField2);
            element[ElementField.DateTimeExField3] = ElementManager.GetDateTimeExtraField(nameValues, ElementField.DateTimeExField3);
            element[ElementField.DateTimeExField4] = ElementManager.GetDateTimeExtraField(nameValues, ElementField.DateTimeExField4);
            element[ElementField.DateTimeExField5] = ElementManager.GetDateTimeExtraField(nameValues, ElementField.DateTimeExField5);
            element[ElementField.DateTimeExField6] = ElementManager.GetDateTimeExtraField(nameValues, ElementField.DateTimeExField6);
            element[ElementField.DateTimeExField7] = ElementManager.GetDateTimeExtraField(nameValues, ElementField.DateTimeExField7);
            element[ElementField.DateTimeExField8] = ElementManager.GetDateTimeExtraField(nameValues, ElementField.DateTimeExField8);
            element[ElementField.DateTimeExField9] = ElementManager.GetDateTimeExtraField(nameValues, ElementField.DateTimeExField9);

            return element;
        }

        /// <summary>
        /// Builds a lighter TreeItem for tree listings from the same kind of row. Only WebDavName
        /// and Eid are required, and site resolution matches CreateElementFromNameValues. Parent,
        /// creator and extra-field columns are not read, and a missing type column gives type 0
        /// instead of Folder.
        /// </summary>
        public static TreeItem CreateTreeItemFromNameValues(Dictionary<string, ColumnValue> nameValues)
        {
            TreeItem item = new TreeItem();
            item.WebDavName = ElementManager.GetValueRequired<string>(nameValues, ElementField.WebDavName);
            item.ID = ElementManager.GetValueRequired<int>(nameValues, ElementField.Eid);
            item.ElementType = (ElementType)ElementManager.GetValueDefault<int>(nameValues, ElementField.Type, 0);
            item.Deleted = (ElementManager.GetValueDefault<int>(nameValues, ElementField.Deleted, 0) == 0 ? false : true);
            item.SiteId = ElementManager.GetValueDefault<int>(nameValues, ElementField.SiteId, 0);
            item.ItemStatus = (ItemStatuses)ElementManager.GetValueDefault<int>(nameValues, ElementField.ItemStatus, 0);
            #pragma warning disable 0612
            // Derived after ItemStatus is set, for the same reason as in the element builder, with
            // the same Obsolete warning suppressed.
            item.Status = ElementManager.GetOldStatusFormNewStatus(item.ItemStatus);
            #pragma warning restore 0612
            item.CustomStatus = ElementManager.GetValueList(nameValues, HierarchyElement.ColumnName(ElementField.CustomStatus));
            // The site check runs after the status fields are filled, so a row lacking any site
            // value still throws, only later in the method.
            if (item.SiteId == 0)
            {
                // If the fetched element is a site; then there is no parentId or siteId.
                if (nameValues.ContainsKey("!ElementId!"))
                {
                    // The row describes a site itself, so it becomes its own site id.
                    item.SiteId = item.ID;
                }
                else
                {
                    item.SiteId = ElementManager.GetValueDefault<int>(nameValues, "!HierarchyID!", 0);
                }

                if (item.SiteId == 0)
                {
                    throw new KeyNotFoundException(string.Format("Column '{0}'parentId and '!HierarchyID!' doesn't contain a valid value.", ElementField.SiteId));
                }
            }

            // On success the item carries no parent id or site type; only the fields assigned
            // above are filled.
            return item;
        }

        /// <summary>
        /// Creates a TreeItem instance specialized for representing a child of MailBox root site.
        /// </summary>
        /// <param name="nameValues">The data representing from database</param>
        /// <returns>The TreeItem instance specialized for representing a child of MailBox root site</returns>
        /// <remarks>
        /// Regular sites check:
        ///database table Element.siteId != null so TreeItem.SiteId != null
        ///EID\Si1223 --first part of url is siteId
        ///
        /// MailBox:
        ///MailBox has no normal site, its siteId is null so TreeItem.SiteId is null
        ///MailBox/EID/Si1/EID/Si1223/source.htm --first part of url is id of mailBox family
        /// </remarks>
        public static TreeItem CreateMailBoxTreeItemFromNameValues(Dictionary<string, ColumnValue> nameValues)
        {
            TreeItem item = new TreeItem();
            item.WebDavName = ElementManager.GetValueRequired<string>(nameValues, ElementField.WebDavName);
            item.ID = ElementManager.GetValueRequired<int>(nameValues, ElementField.Eid);
            item.ElementType = (ElementType)ElementManager.GetValueDefault<int>(nameValues, ElementField.Type, 0);
            item.Deleted = (ElementManager.GetValueDefault<int>(nameValues, ElementField.Deleted, 0) == 0 ? false : true);
            // No fallback applies here: the site id comes only from !HierarchyID!. A missing
            // column throws KeyNotFoundException, while a null, DBNull or empty one throws
            // ArgumentNullException.
            item.SiteId = ElementManager.GetValueRequired<int>(nameValues, "!HierarchyID!");
            // The old-style Status set is not derived in this builder, so only ItemStatus and
            // CustomStatus carry status information.
            item.ItemStatus = (ItemStatuses)ElementManager.GetValueDefault<int>(nameValues, ElementField.ItemStatus, 0);
            item.CustomStatus = ElementManager.GetValueList(nameValues, HierarchyElement.ColumnName(ElementField.CustomStatus));
            return item;
        }

        /// <summary>
        /// Creates a TreeItem instance specialized for representing a MailBox folder.
        /// </summary>
        /// <param name="nameValues">The data representing from database</param>
        /// <returns>The TreeItem instance specialized for representing a MailBox folder</returns>
        /// <remarks>
        /// Regular sites check:
        ///database table Element.siteId != null so TreeItem.SiteId != null
        ///EID\Si1223 --first part of url is siteId
        ///
        /// MailBox:
        ///MailBox has no normal site, its siteId is null so TreeItem.SiteId is null
        ///MailBox/EID/Si1/EID/Si1223/source.htm --first part of url is id of mailBox family
        /// </remarks>
        public static TreeItem CreateMailBoxFirstLevelTreeItemFromNameValues(Dictionary<string, ColumnValue> nameValues)
        {
            // Only name, id, type and deleted state are read; no status or custom-status columns
            // are consulted for first-level mailbox items.
            TreeItem item = new TreeItem();
            item.WebDavName = ElementManager.GetValueRequired<string>(nameValues, ElementField.WebDavName);
            item.ID = ElementManager.GetValueRequired<int>(nameValues, ElementField.Eid);
            item.ElementType = (ElementType)ElementManager.GetValueDefault<int>(nameValues, ElementField.Type, 0);
            item.Deleted = (ElementManager.GetValueDefault<int>(nameValues, ElementField.Deleted, 0) == 0 ? false : true);

            // set SiteId to ID for signaling this is no normal child of MailBox
            item.SiteId = item.ID;

            return item;
        }


        /// <summary>
        /// Reads the required ItemUri column by a fixed name, with the same checks as
        /// GetValueRequired. Example: a row without ItemUri throws KeyNotFoundException, ItemUri
        /// holding DBNull or "" throws ArgumentNullException, and "abc" is returned unchanged.
        /// </summary>
        public static string GetItemUri(Dictionary<string, ColumnValue> nameValues)
        {
            ColumnValue value;
            if (nameValues.TryGetValue("ItemUri", out value))
            {
                // value.ToString() here is the ColumnValue's own ToString, so its result decides
                // this rejection before the raw Value is tested for an empty string below. The
                // checks stop at the first true condition, so Value is read only when value is
                // non-null.
                if (value == null || value.Value == null || value.Value == DBNull.Value || string.IsNullOrEmpty(value.ToString()))
                {
                    throw new ArgumentNullException(string.Format("Column '{0}' not valid.", "ItemUri"));
                }

                if (value.Value as string == "")
                {
                    throw new ArgumentNullException(string.Format("Column '{0}' not valid.", "ItemUri"));
                }
                // Convert.ChangeType turns a non-string value, such as a number, into its text
                // form; a string is returned as is.
                return (string)Convert.ChangeType(value.Value, typeof(string));
            }
            else
            {
                throw new KeyNotFoundException(string.Format("Column '{0}' not found.", "ItemUri"));
            }
        }

        /// <summary>
        /// Applies the same required-column pattern to ExpiredDate, converting to DateTime. A
        /// string value is parsed by Convert.ChangeType under current culture rules, and text that
        /// is not a date throws FormatException.
        /// </summary>
        public static DateTime GetExpiration(Dictionary<string, ColumnValue> nameValues)
        {
            ColumnValue value;
            if (nameValues.TryGetValue("ExpiredDate", out value))
            {
                if (value == null || value.Value == null || value.Value == DBNull.Value || string.IsNullOrEmpty(value.ToString()))
                {
                    throw new ArgumentNullException(string.Format("Column '{0}' not valid.", "ExpiredDate"));
                }

                if (value.Value as string == "")
                {
                    throw new ArgumentNullException(string.Format("Column '{0}' not valid.", "ExpiredDate"));
                }
                return (DateTime)Convert.ChangeType(value.Value, typeof(DateTime));
            }
            else
            {
                throw new KeyNotFoundException(string.Format("Column '{0}' not found.", "ExpiredDate"));
            }
        }

        /// <summary>
        /// Central conversion rule for optional values: null, DBNull and the empty string all map
        /// to defaultValue, and anything else is converted with Convert.ChangeType, which throws if
        /// the value cannot become T. Example: "42" with T int gives 42, "" gives the default, and
        /// "abc" throws FormatException. A whitespace-only string is not treated as empty.
        /// </summary>
        public static T GetValue<T>(object value, T defaultValue)
        {
            if (value == null || value == DBNull.Value)
            {
                return defaultValue;
            }
            // The as-cast is null for non-strings, so only a real empty string matches; a numeric
            // 0 is converted, not defaulted.
            if (value as string == "")
            {
                return defaultValue;
            }
            // When T is string, this also turns numbers and dates into their text form.
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Nullable twin of GetValue: absent-like values give null instead of a default. T is
        /// constrained to a struct and the conversion targets T itself, because Convert.ChangeType
        /// cannot convert directly to a Nullable type.
        /// </summary>
        public static T? GetValueNullable<T>(object value) where T : struct
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            if (value as string == "")
            {
                return null;
            }
            // The boxed result of ChangeType is unboxed to T and then lifted to T? by an implicit
            // conversion.
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Finds the field's column through HierarchyElement.ColumnName. A missing column and an
        /// empty one both yield null, so callers cannot tell them apart.
        /// </summary>
        public static T? GetValueNullable<T>(Dictionary<string, ColumnValue> nameValues, ElementField field) where T : struct
        {
            ColumnValue value;
            string column = HierarchyElement.ColumnName(field);
            if (nameValues.TryGetValue(column, out value))
            {
                // A present key must map to a non-null ColumnValue, since its Value is read
                // directly.
                return GetValueNullable<T>(value.Value);
            }
            else
            {
                return (T?)null;
            }
        }

        /// <summary>
        /// Looks up the field's column and applies GetValue, so missing, null, DBNull and empty all
        /// produce defaultValue. Most optional columns in the element and tree-item builders go
        /// through here.
        /// </summary>
        public static T GetValueDefault<T>(Dictionary<string, ColumnValue> nameValues, ElementField field, T defaultValue)
        {
            ColumnValue value;
            string column = HierarchyElement.ColumnName(field);
            if (nameValues.TryGetValue(column, out value))
            {
                return GetValue<T>(value.Value, defaultValue);
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns null when the column is missing or reports no value; otherwise the value is
        /// converted to decimal. Because GetValue is given 0 as its default, a column that reports
        /// a value but holds DBNull or "" yields 0m rather than null.
        /// </summary>
        public static Decimal? GetNumberExtraField(Dictionary<string, ColumnValue> nameValues, ElementField field)
        {
            ColumnValue value;
            string column = HierarchyElement.ColumnName(field);
            if (nameValues.TryGetValue(column, out value))
            {
                if (value.HasValue)
                {
                    // Strings are parsed by Convert.ChangeType under current culture rules, so
                    // "12.5" becomes 12.5m only where the decimal separator is a dot.
                    return GetValue<Decimal>(value.Value, 0);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Text counterpart of the number getter: missing or valueless columns give null, and
        /// present values are converted to string, with null, DBNull or "" becoming "".
        /// </summary>
        public static string GetTextExtraField(Dictionary<string, ColumnValue> nameValues, ElementField field)
        {
            ColumnValue value;
            string column = HierarchyElement.ColumnName(field);
            if (nameValues.TryGetValue(column, out value))
            {
                if (value.HasValue)
                {
                    return GetValue<string>(value.Value, "");
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Date counterpart: unlike the number and text getters, a reported value that is null,
        /// DBNull or empty still gives null, because GetValueNullable has no default.
        /// </summary>
        public static DateTime? GetDateTimeExtraField(Dictionary<string, ColumnValue> nameValues, ElementField field)
        {
            ColumnValue value;
            string column = HierarchyElement.ColumnName(field);
            if (nameValues.TryGetValue(column, out value))
            {
                if (value.HasValue)
                {
                    return GetValueNullable<DateTime>(value.Value);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Strict getter. A missing column throws KeyNotFoundException; a null entry, a null or
        /// DBNull value, or empty text throws ArgumentNullException, with the field in the message.
        /// Otherwise the value is converted to T, and any conversion failure propagates to the
        /// caller.
        /// </summary>
        public static T GetValueRequired<T>(Dictionary<string, ColumnValue> nameValues, ElementField field)
        {
            ColumnValue value;
            string column = HierarchyElement.ColumnName(field);
            if (nameValues.TryGetValue(column, out value))
            {
                // The conditions are evaluated left to right and stop early, so value.Value is
                // read only once value is known to be non-null.
                if (value == null || value.Value == null || value.Value == DBNull.Value || string.IsNullOrEmpty(value.ToString()))
                {
                    throw new ArgumentNullException(string.Format("Column '{0}' not valid.", field));
                }

                // Catches a raw empty string even when the ColumnValue's ToString reports
                // something else.
                if (value.Value as string == "")
                {
                    throw new ArgumentNullException(string.Format("Column '{0}' not valid.", field));
                }
                // Callers in this file use int and string; any type Convert.ChangeType supports
                // works here, but Nullable types do not.
                return (T)Convert.ChangeType(value.Value, typeof(T));
            }
            else
            {
                throw new KeyNotFoundException(string.Format("Column '{0}' not found.", field));
            }
        }

        /// <summary>
        /// Returns namevalue wit hname "name" if exists.
        /// </summary>
        public static T GetValueRequired<T>(Dictionary<string, ColumnValue> nameValues, string fieldName)
        {
            // Applies the same checks as the field overload, but takes the column name verbatim;
            // this is how marker columns such as !HierarchyID! are read.
            ColumnValue value;
            string column = fieldName;
            if (nameValues.TryGetValue(column, out value))
            {
                if (value == null || value.Value == null || value.Value == DBNull.Value || string.IsNullOrEmpty(value.ToString()))
                {
                    throw new ArgumentNullException(string.Format("Column '{0}' not valid.", fieldName));
                }

                if (value.Value as string == "")
                {
                    throw new ArgumentNullException(string.Format("Column '{0}' not valid.", fieldName));
                }
                return (T)Convert.ChangeType(value.Value, typeof(T));
            }
            else
            {
                throw new KeyNotFoundException(string.Format("Column '{0}' not found.", fieldName));
            }
        }

        /// <summary>
        /// Splits a comma-separated text column into a list. Missing, null, DBNull and empty
        /// values, and any value that is not a string, return null. Example: "a,b" gives [a, b],
        /// while "a,,b" keeps an empty middle entry because Split is called without
        /// RemoveEmptyEntries; spaces around items are kept.
        /// </summary>
        public static List<string> GetValueList(Dictionary<string, ColumnValue> nameValues, string name)
        {
            ColumnValue value;
            if (nameValues.TryGetValue(name, out value))
            {
                if (value == null || value.Value == null || value.Value == DBNull.Value)
                {
                    return null;
                }

                string temp = value.Value as string;
                if (string.IsNullOrEmpty(temp))
                {
                    return null;
                }

                // ToList builds a new list on each call, so a caller changing it does not affect
                // other results.
                return temp.Split(',').ToList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Name-based version of GetValueDefault for columns that ElementField does not describe,
        /// such as the mailbox properties and the !HierarchyID! marker.
        /// </summary>
        public static T GetValueDefault<T>(Dictionary<string, ColumnValue> nameValues, string name, T defaultValue)
        {
            ColumnValue value;
            if (nameValues.TryGetValue(name, out value))
            {
                return GetValue<T>(value.Value, defaultValue);
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Name-based version of GetValueNullable: a missing name or an absent-like value gives
        /// null.
        /// </summary>
        public static T? GetValueNullable<T>(Dictionary<string, ColumnValue> nameValues, string name) where T : struct
        {
            ColumnValue value;
            if (nameValues.TryGetValue(name, out value))
            {
                return GetValueNullable<T>(value.Value);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a MailBoxDocument from a row's property dictionary, returning null for a null row
        /// or an empty property set. Text properties default to String.Empty, the counts and size
        /// to 0, and the two dates to null. The file name and size come from the PDF content
        /// properties.
        /// </summary>
        public static MailBoxDocument CreateMailBoxDocument(Nornenia.API.Result.DocumentRow doc)
        {
            if (doc == null || doc.Properties == null || doc.Properties.Count < 1)
            {
                return null;
            }

            MailBoxDocument d = new MailBoxDocument();

            d.Mail_ReceivedDate = GetValueNullable<DateTime>(doc.Properties, "Mail_ReceivedDate");
            d.Mail_Subject = GetValueDefault<string>(doc.Properties, "Mail_Subject", String.Empty);
            d.DocName = GetValueDefault<string>(doc.Properties, "DocName", String.Empty);
            d.Mail_TO = GetValueDefault<string>(doc.Properties, "Mail_TO", String.Empty);
            d.Mail_FROM = GetValueDefault<string>(doc.Properties, "Mail_FROM", String.Empty);
            d.Mail_CC = GetValueDefault<string>(doc.Properties, "Mail_CC", String.Empty);
            d.Mail_BCC = GetValueDefault<string>(doc.Properties, "Mail_BCC", String.Empty);

            // WebDavName is taken from the PDF content file name, not from a WebDavName property.
            d.WebDavName = GetValueDefault<string>(doc.Properties, "Content_Pdf_FileName", String.Empty);
            // The size is read as a 64-bit integer, so content lengths beyond the int range are
            // kept intact.
            d.FileSize = GetValueDefault<System.Int64>(doc.Properties, "Content_Pdf_BytesInContent", 0);
            d.ArchiveID = GetValueDefault<string>(doc.Properties, "ArchiveID", String.Empty);
            // ArchiveID wins when it has text; !ArchiveID! is consulted only when ArchiveID is
            // missing or empty. Example: ArchiveID "" with !ArchiveID! "A1" gives "A1".
            if (String.IsNullOrEmpty(d.ArchiveID))
            {
                d.ArchiveID = GetValueDefault<string>(doc.Properties, "!ArchiveID!", String.Empty);
            }

            d.AttachmentCount = GetValueDefault<int>(doc.Properties, "Mail_AttachmentCount", 0);
            d.Version = GetValueDefault<int>(doc.Properties, "Version", 0);

            d.ModifiedDate = GetValueNullable<DateTime>(doc.Properties, "ModifiedDate");

            // ItemStatus is read by its literal name rather than through a column-name helper, and
            // no old-style Status set is derived.
            d.ItemStatus = (ItemStatuses)GetValueDefault<int>(doc.Properties, "ItemStatus", 0);
            // Null when CustomStatus is absent or empty; otherwise the text is split on commas.
            d.CustomStatus = GetValueList(doc.Properties, "CustomStatus");
            return d;
        }

        /// <summary>
        /// Builds a MailBoxDocument from the WCF document's name-value list in a single pass. Names
        /// are compared case-insensitively, and the first matching branch handles each entry, then
        /// continues. Names that match nothing are ignored, and properties absent from the list
        /// keep the MailBoxDocument defaults. Returns null for a null document or an empty list.
        /// </summary>
        public static MailBoxDocument CreateMailBoxDocument(Nornenia.WCF.NorneniaDocument norneniaDocument)
        {
            if (norneniaDocument == null || norneniaDocument.Desc == null || norneniaDocument.Desc.Count < 1)
            {
                return null;
            }

            MailBoxDocument d = new MailBoxDocument();
            // ToList copies the entries into a new list before the loop, so the loop walks a fixed
            // snapshot.
            var props = norneniaDocument.Desc.ToList();

            foreach (NameValue nameValue in props)
            {
                if (string.Equals(nameValue.Name, "Mail_ReceivedDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    // DateTime.Parse uses the current culture and throws FormatException on text
                    // it cannot read; a null value sets the date to null.
                    d.Mail_ReceivedDate = nameValue.Value == null ? null : (DateTime?)DateTime.Parse(nameValue.Value.ToString());
                    continue;
                }

                if (string.Equals(nameValue.Name, "ModifiedDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    // ModifiedDate is parsed the same way; when a name repeats, the last entry
                    // wins.
                    d.ModifiedDate = nameValue.Value == null ? null : (DateTime?)DateTime.Parse(nameValue.Value.ToString());
                    continue;
                }

                if (string.Equals(nameValue.Name, "Mail_Subject", StringComparison.InvariantCultureIgnoreCase))
                {
                    d.Mail_Subject = nameValue.Value == null ? String.Empty : nameValue.Value.ToString();
                    continue;
                }

                if (string.Equals(nameValue.Name, "DocName", StringComparison.InvariantCultureIgnoreCase))
                {
                    d.DocName = nameValue.Value == null ? String.Empty : nameValue.Value.ToString();
                    continue;
                }

                if (string.Equals(nameValue.Name, "Mail_TO", StringComparison.InvariantCultureIgnoreCase))
                {
                    d.Mail_TO = nameValue.Value == null ? String.Empty : nameValue.Value.ToString();
                    continue;
                }

                if (string.Equals(nameValue.Name, "Mail_FROM", StringComparison.InvariantCultureIgnoreCase))
                {
                    d.Mail_FROM = nameValue.Value == null ? String.Empty : nameValue.Value.ToString();
                    continue;
                }

                if (string.Equals(nameValue.Name, "Mail_CC", StringComparison.InvariantCultureIgnoreCase))
                {
                    d.Mail_CC = nameValue.Value == null ? String.Empty : nameValue.Value.ToString();
                    continue;
                }

                if (string.Equals(nameValue.Name, "Mail_BCC", StringComparison.InvariantCultureIgnoreCase))
                {
                    d.Mail_BCC = nameValue.Value == null ? String.Empty : nameValue.Value.ToString();
                    continue;
                }

                if (string.Equals(nameValue.Name, "Content_Pdf_FileName", StringComparison.InvariantCultureIgnoreCase))
                {
                    // As in the dictionary overload, the PDF file name becomes WebDavName.
                    d.WebDavName = nameValue.Value == null ? String.Empty : nameValue.Value.ToString();
                    continue;
                }

                if (string.Equals(nameValue.Name, "Content_Pdf_BytesInContent", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Int64.Parse works on the text form, so a non-numeric or out-of-range value
                    // throws instead of falling back to 0.
                    d.FileSize = nameValue.Value == null ? 0 : System.Int64.Parse(nameValue.Value.ToString());
                    continue;
                }

                if (string.Equals(nameValue.Name, "!ArchiveID!", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Whichever of !ArchiveID! and ArchiveID appears first with text is kept,
                    // because each branch assigns only while ArchiveID is still empty. Example:
                    // !ArchiveID! "X" followed by ArchiveID "Y" gives "X", whereas the dictionary
                    // overload would give "Y".
                    if (String.IsNullOrEmpty(d.ArchiveID))
                    {
                        d.ArchiveID = nameValue.Value == null ? String.Empty : nameValue.Value.ToString();
                    }
                    continue;
                }

                if (string.Equals(nameValue.Name, "ArchiveID", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (String.IsNullOrEmpty(d.ArchiveID))
                    {
                        d.ArchiveID = nameValue.Value == null ? String.Empty : nameValue.Value.ToString();
                    }
                    continue;
                }

                if (string.Equals(nameValue.Name, "Mail_AttachmentCount", StringComparison.InvariantCultureIgnoreCase))
                {
                    // int.Parse throws on non-numeric text; only a null value falls back to 0.
                    d.AttachmentCount = nameValue.Value == null ? 0 : int.Parse(nameValue.Value.ToString());
                    continue;
                }

                if (string.Equals(nameValue.Name, "Version", StringComparison.InvariantCultureIgnoreCase))
                {
                    d.Version = nameValue.Value == null ? 0 : int.Parse(nameValue.Value.ToString());
                    continue;
                }

                if (string.Equals(nameValue.Name, "ItemStatus", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Enum.Parse accepts a flag name, comma-separated names or a number given as
                    // text, and throws on anything else.
                    d.ItemStatus = nameValue.Value == null ? 0 : (ItemStatuses)Enum.Parse(typeof(ItemStatuses), nameValue.Value.ToString());
                    continue;
                }

                if (string.Equals(nameValue.Name, "CustomStatus", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Uses the same comma split as GetValueList, but accepts any value type
                    // because the value's ToString is what gets split.
                    d.CustomStatus = (nameValue.Value != null && !string.IsNullOrEmpty(nameValue.Value.ToString())) ? nameValue.Value.ToString().Split(',').ToList() : null;
                    continue;
                }
            }

            return d;
        }

        /// <summary>
        /// Wraps an archive value as a NumberExtraField, or returns null when the value is missing
        /// or reports no value, so the caller leaves that slot untouched. Convert.ToDecimal throws
        /// when the value cannot become a decimal.
        /// </summary>
        private static NumberExtraField CreateNumberExtraField(Archive.IDescValue desc)
        {
            if (desc == null || !desc.HasValue)
            {
                return null;
            }
            else
            {
                return new NumberExtraField() { Value = Convert.ToDecimal(desc.Value) };
            }
        }

        /// <summary>
        /// Date wrapper: Convert.ToDateTime parses text under current culture rules and throws on
        /// unreadable input.
        /// </summary>
        private static DateTimeExtraField CreateDateTimeExtraField(Archive.IDescValue desc)
        {
            if (desc == null || !desc.HasValue)
            {
                return null;
            }
            else
            {
                return new DateTimeExtraField() { Value = Convert.ToDateTime(desc.Value) };
            }
        }

        /// <summary>
        /// Text wrapper: any non-empty value is turned into its string form with Convert.ToString.
        /// </summary>
        private static TextExtraField CreateTextExtraField(Archive.IDescValue desc)
        {
            if (desc == null || !desc.HasValue)
            {
                return null;
            }
            else
            {
                return new TextExtraField() { Value = Convert.ToString(desc.Value) };
            }
        }

        /// <summary>
        /// The same wrapper for WCF name-value entries, where IsEmpty takes the place of HasValue;
        /// a null entry also gives null.
        /// </summary>
        private static NumberExtraField CreateNumberExtraField(NameValue desc)
        {
            if (desc == null || desc.IsEmpty)
            {
                return null;
            }
            else
            {
                return new NumberExtraField() { Value = Convert.ToDecimal(desc.Value) };
            }
        }

        /// <summary>
        /// Date wrapper for name-value entries, with the same conversion rules as the archive
        /// version.
        /// </summary>
        private static DateTimeExtraField CreateDateTimeExtraField(NameValue desc)
        {
            if (desc == null || desc.IsEmpty)
            {
                return null;
            }
            else
            {
                return new DateTimeExtraField() { Value = Convert.ToDateTime(desc.Value) };
            }
        }

        /// <summary>
        /// Text wrapper for name-value entries, with the same conversion rules as the archive
        /// version.
        /// </summary>
        private static TextExtraField CreateTextExtraField(NameValue desc)
        {
            if (desc == null || desc.IsEmpty)
            {
                return null;
            }
            else
            {
                return new TextExtraField() { Value = Convert.ToString(desc.Value) };
            }
        }

        /// <summary>
        /// Builds a HierarchyDocument from a WCF document, returning null if it is null, has no
        /// contents or has no descriptors. System fields are copied from the document's own
        /// properties first. Each descriptor is then matched by exact, case-sensitive name against
        /// the column names and copied into its field. When fillExtraValues is given, unmatched
        /// descriptors with the prefix tested below are added to it.
        /// </summary>
        public static HierarchyDocument CreateDocumentFromNorneniaDocument(Nornenia.WCF.NorneniaDocument norneniaDocument, Dictionary<string, object> fillExtraValues = null)
        {
            if (norneniaDocument == null || norneniaDocument.ContentCount == 0 || norneniaDocument.Desc == null || norneniaDocument.Desc.Count < 1)
            {
                return null;
            }

            HierarchyDocument d = new HierarchyDocument();
            var props = norneniaDocument.Desc;
            d.Id = norneniaDocument.Eid.TextEid;
            d.ContentCount = norneniaDocument.ContentCount;
            d.CreatorName = norneniaDocument.CreatorName;
            d.CreationDate = norneniaDocument.CreationDate;
            d.CheckoutStatus = (int)norneniaDocument.CheckOutStatus;
            d.CheckoutName = norneniaDocument.CheckOutUser;
            // A null check-out user id becomes 0.
            d.CheckoutId = norneniaDocument.CheckOutUserId.HasValue ? norneniaDocument.CheckOutUserId.Value : 0;
            d.CheckoutDate = norneniaDocument.CheckOutDate;
            d.CheckoutMaschine = norneniaDocument.CheckOutMachine;
            d.Version = norneniaDocument.Version;
            d.ModifiedDate = norneniaDocument.LastModifiedDate;
            d.LastModifiedName = norneniaDocument.LastModifiedUser;
            d.ModifiedName = norneniaDocument.LastModifiedUser;
            d.LastModifiedMachine = norneniaDocument.LastModifiedMachine;
            // DeletedState below 1 means not deleted; 1 or more means deleted.
            d.Deleted = (norneniaDocument.DeletedState < 1 ? false : true);
            // ImportName is the document's own Name here, whereas the archive overload reads the
            // DocName user value.
            d.ImportName = norneniaDocument.Name;
            d.CreatorId = norneniaDocument.CreatorId;
            d.SysType = (int)norneniaDocument.DocumentType;

            foreach (NameValue nameValue in props)
            {
                // Each test looks up the column name again, and the first match assigns its field
                // and skips the rest. Entry order therefore matters only when a name repeats, in
                // which case the last occurrence wins.
                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.Hash))
                {
                    d.Hash = nameValue.Value == null ? "" : nameValue.Value.ToString();
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.RelHash))
                {
                    d.RelHash = nameValue.Value == null ? "" : nameValue.Value.ToString();
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.WebDavName))
                {
                    d.WebDavName = nameValue.Value == null ? "" : nameValue.Value.ToString();
                    continue;
                }

                // An empty file-size descriptor is replaced by the sum of all positive content
                // sizes. Example: contents sized 100, 0 and 250 give FileSize 350. A content
                // without an external id counts as 0, but each content's File is read directly, so
                // it must be set.
                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.FileSize))
                {
                    if (nameValue.IsEmpty)
                    {
                        d.FileSize = 0;
                        if (norneniaDocument.Contents != null)
                        {
                            foreach (Nornenia.WCF.NorneniaContent content in norneniaDocument.Contents)
                            {
                                var contentSize = content.File.ExternalId != null ? content.File.ExternalId.Size : 0;
                                if (contentSize > 0)
                                {
                                    d.FileSize += contentSize;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Convert.ToInt64 throws when the value is not numeric.
                        d.FileSize = System.Convert.ToInt64(nameValue.Value);
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.Extension))
                {
                    d.Extension = nameValue.Value == null ? "" : nameValue.Value.ToString();
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.Revision))
                {
                    d.Revision = nameValue.Value == null ? "" : nameValue.Value.ToString();
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.RevisionStatus))
                {
                    d.RevisionStatus = nameValue.Value == null ? "" : nameValue.Value.ToString();
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.ItemStatus))
                {
                    // ItemStatus is parsed from text and the old-style Status set is rebuilt from
                    // it immediately. If the descriptor is absent, neither is set by this loop.
                    d.ItemStatus = nameValue.Value == null ? 0 : (ItemStatuses)Enum.Parse(typeof(ItemStatuses), nameValue.Value.ToString());
                    #pragma warning disable 0612
                    d.Status = GetOldStatusFormNewStatus(d.ItemStatus);
                    #pragma warning restore 0612
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.CustomStatus))
                {
                    d.CustomStatus = (nameValue.Value != null && !string.IsNullOrEmpty(nameValue.Value.ToString())) ? nameValue.Value.ToString().Split(',').ToList() : null;
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField0))
                {
                    // A null or empty descriptor produces no field, so the slot keeps its existing
                    // value instead of being cleared.
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField0] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField1))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField1] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField2))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField2] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField3))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField3] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField4))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField4] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField5))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField5] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField6))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField6] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField7))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField7] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField8))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField8] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField9))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField9] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField10))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField10] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField11))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField11] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField12))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField12] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField13))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField13] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField14))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField14] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.TextExField15))
                {
                    TextExtraField o = CreateTextExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.TextExField15] = o;
                    }
                    continue;
                }




                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField0))
                {
                    // Number extra fields follow the same pattern; a value that Convert.ToDecimal
                    // cannot read throws and aborts the whole build.
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField0] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField1))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField1] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField2))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField2] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField3))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField3] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField4))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField4] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField5))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField5] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField6))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField6] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField7))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField7] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField8))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField8] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField9))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField9] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField10))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField10] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField11))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField11] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField12))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField12] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField13))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField13] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField14))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField14] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField15))
                {
                    NumberExtraField o = CreateNumberExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField15] = o;
                    }
                    continue;
                }




                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField0))
                {
                    // Date extra fields: only non-empty descriptors are stored, and unparsable
                    // dates throw.
                    DateTimeExtraField o = CreateDateTimeExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField0] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField1))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField1] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField2))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField2] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField3))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField3] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField4))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField4] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField5))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField5] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField6))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField6] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField7))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField7] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField8))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField8] = o;
                    }
                    continue;
                }

                if (nameValue.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField9))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(nameValue);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField9] = o;
                    }
                    continue;
                }

                // Reached only by descriptors that matched no column. Only names starting with
                // this prefix are copied, compared case-sensitively. Dictionary.Add throws
                // ArgumentException if the key is already present, for example when the same
                // dictionary is passed for a second document.
                if (fillExtraValues != null) //write id document indexes to extrdata (for searchbox)
                {
                    if (nameValue.Name.StartsWith("!ALTRA_ID_", StringComparison.InvariantCulture))
                    {
                        fillExtraValues.Add(nameValue.Name, nameValue.Value);
                    }
                    continue;
                }
            }

            // After the loop, every document that is not checked out gains the IsCheckedIn flag on
            // top of its parsed status. Example: IsApproved becomes IsApproved | IsCheckedIn. The
            // old-style Status set was built before this step and is not recomputed.
            if (d.CheckoutStatus != (int)Archive.DocumentCheckOutStatus.CheckedOut)
            {
                d.ItemStatus = d.ItemStatus | ItemStatuses.IsCheckedIn;
            }
            return d;
        }


        /// <summary>
        /// Maps four ItemStatuses flags to the old HierarchyItemStatus set: IsApproved to Approved,
        /// IsPublished to Publish, IsDiscarded to Discard and IsReadOnly to ReadOnly. Other flags
        /// are dropped, so IsApproved | IsCheckedIn gives just {Approved}. A status with none of
        /// the four gives an empty set, never null.
        /// </summary>
        public static HashSet<HierarchyItemStatus> GetOldStatusFormNewStatus(ItemStatuses newStatus)
        {
            HashSet<HierarchyItemStatus> oldStatus = new HashSet<HierarchyItemStatus>();
            // The checks are independent, so a status carrying several flags produces several
            // entries.
            if (newStatus.HasFlag(ItemStatuses.IsApproved))
            {
                oldStatus.Add(HierarchyItemStatus.Approved);
            }
            if (newStatus.HasFlag(ItemStatuses.IsPublished))
            {
                oldStatus.Add(HierarchyItemStatus.Publish);
            }
            if (newStatus.HasFlag(ItemStatuses.IsDiscarded))
            {
                oldStatus.Add(HierarchyItemStatus.Discard);
            }
            if (newStatus.HasFlag(ItemStatuses.IsReadOnly))
            {
                oldStatus.Add(HierarchyItemStatus.ReadOnly);
            }

            return oldStatus;
        }

        /// <summary>
        /// Archive-interface counterpart of the WCF builder, reading user properties instead of
        /// descriptors. ImportName comes from the DocName user value, and CreatorId comes from
        /// DocCreatorId with 0 as fallback. An empty file size stays 0 with no content summing, and
        /// no extra-value dictionary is filled.
        /// </summary>
        public static HierarchyDocument CreateDocumentFromNorneniaDocument(Archive.IDocumentDescription norneniaDocument)
        {
            if (norneniaDocument == null || norneniaDocument.ContentCount == 0 || norneniaDocument.UserProps == null || norneniaDocument.UserProps.Count < 1)
            {
                return null;
            }

            HierarchyDocument d = new HierarchyDocument();
            var props = norneniaDocument.UserProps;
            d.Id = norneniaDocument.Eid.TextEid;
            d.ContentCount = norneniaDocument.ContentCount;
            d.CreatorName = norneniaDocument.Creator;
            d.CreationDate = norneniaDocument.CreationDate;
            d.CheckoutStatus = (int)norneniaDocument.CheckOutStatus;
            d.CheckoutName = norneniaDocument.CheckOutUser;
            d.CheckoutId = norneniaDocument.CheckOutUserId.HasValue ? norneniaDocument.CheckOutUserId.Value : 0;
            d.CheckoutDate = norneniaDocument.CheckOutDate;
            d.CheckoutMaschine = norneniaDocument.CheckOutMachine;
            d.Version = norneniaDocument.Version;
            d.ModifiedDate = norneniaDocument.LastModifiedDate;
            d.LastModifiedName = norneniaDocument.LastModifiedUser;
            d.ModifiedName = norneniaDocument.LastModifiedUser;
            d.LastModifiedMachine = norneniaDocument.LastModifiedMachine;
            d.Deleted = (norneniaDocument.DeletedState < 1 ? false : true);
            // ImportName is read from the DocName user property, passing an empty string as the
            // fallback argument.
            d.ImportName = norneniaDocument.GetUserValue<string>("DocName", "");
            d.CreatorId = norneniaDocument.DocCreatorId.GetValueOrDefault(0);
            d.SysType = (int)norneniaDocument.DocumentType;

            // Iterates the dictionary's values and matches on each value's Name, not on the
            // dictionary key.
            foreach (Archive.IDescValue desc in props.Values)
            {
                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.Hash))
                {
                    d.Hash = desc.Value == null ? "" : desc.Value.ToString();
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.RelHash))
                {
                    d.RelHash = desc.Value == null ? "" : desc.Value.ToString();
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.WebDavName))
                {
                    d.WebDavName = desc.Value == null ? "" : desc.Value.ToString();
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.FileSize))
                {
                    // An empty size stays 0, with no fallback to content sizes, unlike the WCF
                    // overload.
                    if (!desc.HasValue)
                    {
                        d.FileSize = 0;
                    }
                    else
                    {
                        d.FileSize = System.Convert.ToInt64(desc.Value);
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.Extension))
                {
                    d.Extension = desc.Value == null ? "" : desc.Value.ToString();
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.Revision))
                {
                    d.Revision = desc.Value == null ? "" : desc.Value.ToString();
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.RevisionStatus))
                {
                    d.RevisionStatus = desc.Value == null ? "" : desc.Value.ToString();
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.ItemStatus))
                {
                    // ItemStatus is parsed the same way as in the WCF overload, and the old-style
                    // set is derived immediately after it.
                    d.ItemStatus = desc.Value == null ? 0 : (ItemStatuses)Enum.Parse(typeof(ItemStatuses), desc.Value.ToString());
                    #pragma warning disable 0612
                    d.Status = GetOldStatusFormNewStatus(d.ItemStatus);
                    #pragma warning restore 0612
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.CustomStatus))
                {
                    d.CustomStatus = (desc.Value != null && !string.IsNullOrEmpty(desc.Value.ToString())) ? desc.Value.ToString().Split(',').ToList() : null;
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField0))
                {
                    // As in the WCF overload, only values that report a value create a field; the
                    // others leave the slot unchanged.
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField0] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField1))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField1] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField2))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField2] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField3))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField3] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField4))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField4] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField5))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField5] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField6))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField6] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField7))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField7] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField8))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField8] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField9))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField9] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField10))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField10] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField11))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField11] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField12))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField12] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField13))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField13] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField14))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField14] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.TextExField15))
                {
                    TextExtraField o = CreateTextExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.TextExField15] = o;
                    }
                    continue;
                }




                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField0))
                {
                    // Number extra fields from archive values; a value Convert.ToDecimal cannot
                    // read throws.
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField0] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField1))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField1] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField2))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField2] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField3))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField3] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField4))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField4] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField5))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField5] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField6))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField6] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField7))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField7] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField8))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField8] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField9))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField9] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField10))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField10] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField11))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField11] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField12))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField12] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField13))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField13] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField14))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField14] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.NumberExField15))
                {
                    NumberExtraField o = CreateNumberExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.NumberExField15] = o;
                    }
                    continue;
                }




                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField0))
                {
                    // Date extra fields from archive values, stored only when a value is reported.
                    DateTimeExtraField o = CreateDateTimeExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField0] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField1))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField1] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField2))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField2] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField3))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField3] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField4))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField4] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField5))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField5] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField6))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField6] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField7))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField7] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField8))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField8] = o;
                    }
                    continue;
                }

                if (desc.Name == HierarchyDocument.ColumnName(DocumentField.DateTimeExField9))
                {
                    DateTimeExtraField o = CreateDateTimeExtraField(desc);
                    if (o != null)
                    {
                        d[DocumentField.DateTimeExField9] = o;
                    }
                    continue;
                }
            }

            // Same final check-in flag step as the WCF overload, applied after every property has
            // been read.
            if (d.CheckoutStatus != (int)Archive.DocumentCheckOutStatus.CheckedOut)
            {
                d.ItemStatus = d.ItemStatus | ItemStatuses.IsCheckedIn;
            }
            return d;
        }

        /// <summary>
        /// Parses a string of segments separated by "::" into integers, skipping the first segment.
        /// Null or empty input, fewer than two segments, or an unparsable second segment all give
        /// an empty array. Empty segments are removed before counting, so "h::::5" gives [5].
        /// </summary>
        private static int[] SplitLogContentHash(string logContentHash)
        {
            if (string.IsNullOrEmpty(logContentHash))
            {
                return new int[] { };
            }

            var parts = logContentHash.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                return new int[] { };
            }

            // One slot per segment after the first. Example: "h::12::34" splits into three parts
            // and gives [12, 34].
            var result = new int[parts.Length - 1];

            var temp = 0;
            if (!int.TryParse(parts[1], out temp))
            {
                return new int[] { };
            }
            result[0] = temp;

            if (parts.Length < 3)
            {
                return result;
            }

            for (int i = 2; i < parts.Length; i++)
            {
                var intPart = 0;
                // Parsing stops at the first segment that is not an integer, and the remaining
                // slots stay 0. Example: "h::12::x::34" gives [12, 0, 0].
                if (!int.TryParse(parts[i], out intPart))
                {
                    break;
                }

                result[i - 1] = intPart;
            }

            return result;
        }

        /// <summary>
        /// Mutable holder pairing an element id with its hierarchy id and element type; all three
        /// are set by the constructor and may be changed later.
        /// </summary>
        public class ElementIdWithType
        {
            public ElementIdWithType(int id, int hierarchyId, ElementType type)
            {
                this.Id = id;
                this.HierarchyId = hierarchyId;
                this.Type = type;
            }

            public int Id
            {
                get;
                set;
            }

            public int HierarchyId
            {
                get;
                set;
            }

            public ElementType Type
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Value type pairing an element id with a name; a default instance has Id 0 and Name null,
        /// and each copy is independent.
        /// </summary>
        public struct ElementIdWithName
        {
            /// <summary>
            /// Id of the element.
            /// </summary>
            public int Id;

            /// <summary>
            /// Name of the element.
            /// </summary>
            public string Name;
        }

        /// <summary>
        /// Same shape as ElementIdWithName but a separate type, so site entries and element entries
        /// cannot be mixed within one typed list.
        /// </summary>
        public struct SiteIdWithName
        {
            /// <summary>
            /// Id of the site.
            /// </summary>
            public int Id;

            /// <summary>
            /// Name of the site.
            /// </summary>
            public string Name;
        }

        /// <summary>
        /// Mutable pair of element id and depth, both set by the constructor.
        /// </summary>
        public class ElementIdWithDepth
        {
            public ElementIdWithDepth(int id, int depth)
            {
                this.Id = id;
                this.Depth = depth;
            }

            public int Id
            {
                get;
                set;
            }

            public int Depth
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Holds the element and site name lookups side by side. As a struct, both lists are null
        /// until assigned, and copying the struct copies the list references, not the lists.
        /// </summary>
        public struct SiteAndElementNameLookups
        {
            public List<ElementIdWithName> ElementNameLookup;
            public List<SiteIdWithName> SiteNameLookup;
        }
    }
}

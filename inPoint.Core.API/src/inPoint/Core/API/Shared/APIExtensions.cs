/*
 * Maps hierarchy documents, hierarchy elements and mailbox documents into lists of NameValue
 * pairs, each keyed by the field's column name. Each field goes through one of four near-identical
 * value filters. A filter reads the value from an extra field when the source has one, otherwise
 * from the indexer. It keeps non-blank strings, non-zero ints, decimals, longs and dates after the
 * SqlDateTime minimum, joins string lists with CRLF, and writes null for anything else, with small
 * per-source differences for enums. The Set variants append one entry per call to a fresh list,
 * while ChangeValueOrNull goes through ChangeValueOrSetNew to overwrite a matching entry in an
 * existing Desc list.
 */
using inPoint.Utils;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using wpcommon;

namespace inPoint.Core.API.Shared
{
    /// <summary>
    /// Holds no state; every result depends only on the arguments, and the lists it fills or
    /// mutates belong to the caller.
    /// </summary>
    public static class APIExtensions
    {
        /// <summary>
        /// Updates an existing NorneniaDocument in place from hdoc and returns the same instance;
        /// returns null when norneniaDoc is null, before hdoc is read.
        /// </summary>
        public static NorneniaDocument ChangeNorneniaDocument(this NorneniaDocument norneniaDoc, HierarchyDocument hdoc)
        {
            if (norneniaDoc == null)
                return null;

            // Desc must be non-null before the field updates below, because ChangeValueOrSetNew
            // searches and appends to it; an existing list is kept, so entries from earlier
            // updates survive unless overwritten here.
            if (norneniaDoc.Desc == null)
                norneniaDoc.Desc = new List<NameValue>();

            // The Name property is only replaced by a non-blank string; a null, blank or
            // non-string name leaves the previous Name unchanged, even though the Desc entry for
            // Name below is then reset to null.
            var norneniaDocName = hdoc[DocumentField.Name];
            if (norneniaDocName != null)
                if (norneniaDocName is string)
                    if (!string.IsNullOrWhiteSpace(norneniaDocName.ToString()))
                        norneniaDoc.Name = norneniaDocName.ToString();

            // Each call either overwrites the Desc entry whose name matches the field's column
            // name or appends one, so a source value that the filter rejects clears a previously
            // stored value to null rather than leaving it in place.
            norneniaDoc.ChangeValueOrNull(hdoc, DocumentField.Name);
            norneniaDoc.ChangeValueOrNull(hdoc, DocumentField.DisType);
            norneniaDoc.ChangeValueOrNull(hdoc, DocumentField.RegIndex);
            norneniaDoc.ChangeValueOrNull(hdoc, DocumentField.RegDate);

            norneniaDoc.ChangeValueOrNull(hdoc, DocumentField.InDate);

            norneniaDoc.ChangeValueOrNull(hdoc, DocumentField.Executor);
            norneniaDoc.ChangeValueOrNull(hdoc, DocumentField.ExecutorEmail);
            norneniaDoc.ChangeValueOrNull(hdoc, DocumentField.ExecutorManual);

            // Extra fields are keyed by DocumentField, so each key runs through the same filter; a
            // key equal to a standard field above just overwrites that same entry again.
            if (hdoc.ExtraFields != null)
                if (hdoc.ExtraFields.Count > 0)
                    foreach (var extraField in hdoc.ExtraFields)
                        norneniaDoc.ChangeValueOrNull(hdoc, extraField.Key);

            return norneniaDoc;
        }

        /// <summary>
        /// Reads one field from hdoc and stores it in pdoc.Desc under
        /// HierarchyDocument.ColumnName(field); pdoc.Desc must already be non-null.
        /// </summary>
        public static void ChangeValueOrNull(this NorneniaDocument pdoc, HierarchyDocument hdoc, DocumentField field)
        {
            // An extra field registered for this key takes precedence over the value the indexer
            // would return.
            var extraFields = hdoc.GetExtraField(field);

            var hdocValue = (object)null;
            if (extraFields == null)
                hdocValue = hdoc[field];
            else
                hdocValue = extraFields.GetValue();

            if (hdocValue != null)
            {
                // A blank string does not return here; it falls through the remaining type checks,
                // none of which match a string, and ends as null, so "  " stores null.
                if (hdocValue is string)
                {
                    if (!string.IsNullOrWhiteSpace(hdocValue.ToString()))
                    {
                        pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), hdocValue);
                        return;
                    }
                }
                if (hdocValue is int)
                {
                    // Zero is treated as unset: an int 0 falls through to the final null, while 5
                    // is stored as is.
                    if (Convert.ToInt32(hdocValue) != 0)
                    {
                        pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), hdocValue);
                        return;
                    }
                }
                // For a boxed value, "is decimal?" matches any decimal, so 0m is kept, unlike int
                // 0.
                if (hdocValue is decimal?)
                {
                    pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), hdocValue);
                    return;
                }
                // A boxed DateTime matches both this check and the next one with the same test, so
                // a date at or before the SqlDateTime minimum date, such as default(DateTime),
                // falls through both and ends as null.
                if (hdocValue is DateTime?)
                {
                    var date = Convert.ToDateTime(hdocValue);
                    if (date > SqlDateTime.MinValue.Value.Date)
                    {
                        pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), hdocValue);
                        return;
                    }
                }
                if (hdocValue is DateTime)
                {
                    var date = Convert.ToDateTime(hdocValue);
                    if (date > SqlDateTime.MinValue.Value.Date)
                    {
                        pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), hdocValue);
                        return;
                    }
                }
                // Longs have no zero test, so 0L is stored.
                if (hdocValue is long)
                {
                    pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), hdocValue);
                    return;
                }
                if (hdocValue is List<string>)
                {
                    // The list is stored as one string, so a list holding "a" and "b" becomes "a"
                    // and "b" joined by a CRLF.
                    pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), ((List<string>)hdocValue).ToStringJoin("\r\n"));
                    return;
                }

                // Any other type reaching this point, such as bool or an enum (this filter has no
                // enum branch), is written as null.
                pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), null);
                return;
            }

            // A null source value also overwrites the entry with null.
            pdoc.Desc.ChangeValueOrSetNew(HierarchyDocument.ColumnName(field), null);
        }

        public static void ChangeValueOrSetNew(this List<NameValue> nv, string name, object newValue)
        {
            // Names are matched with invariant culture and case ignored, so "RegDate" and
            // "REGDATE" hit the same entry; if the list already holds duplicates, only the first
            // match is updated.
            var existingField = nv.FirstOrDefault(item => item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (existingField != null)
            {
                existingField.Value = newValue;
                return;
            }

            // With no match the pair is appended, so each call grows the list by at most one
            // entry.
            existingField = new NameValue() { Name = name, Value = newValue };
            nv.Add(existingField);
        }

        /// <summary>
        /// Builds a new NorneniaDocument from hdoc; unlike ChangeNorneniaDocument it also writes
        /// ContentDataType.
        /// </summary>
        public static NorneniaDocument CreateNorneniaDocument(HierarchyDocument hdoc)
        {
            // A fresh Desc list lets SetValueOrNull append without searching for existing entries.
            var norneniaDoc = new NorneniaDocument()
            {
                Desc = new List<NameValue>(),
            };

            var norneniaDocName = hdoc[DocumentField.Name];
            if (norneniaDocName != null)
                if (norneniaDocName is string)
                    if (!string.IsNullOrWhiteSpace(norneniaDocName.ToString()))
                        norneniaDoc.Name = norneniaDocName.ToString();

            // Each call appends exactly one entry, null when the value is rejected, so Desc ends
            // with one entry per field in this order, followed by one per extra field.
            norneniaDoc.SetValueOrNull(hdoc, DocumentField.Name);
            norneniaDoc.SetValueOrNull(hdoc, DocumentField.DisType);
            norneniaDoc.SetValueOrNull(hdoc, DocumentField.RegIndex);
            norneniaDoc.SetValueOrNull(hdoc, DocumentField.RegDate);
            norneniaDoc.SetValueOrNull(hdoc, DocumentField.InDate);
            norneniaDoc.SetValueOrNull(hdoc, DocumentField.Executor);
            norneniaDoc.SetValueOrNull(hdoc, DocumentField.ExecutorEmail);
            norneniaDoc.SetValueOrNull(hdoc, DocumentField.ExecutorManual);
            norneniaDoc.SetValueOrNull(hdoc, DocumentField.ContentDataType);

            // SetValueOrNull does not look for existing names, so an extra-field key that repeats
            // a field above adds a second entry with the same name.
            if (hdoc.ExtraFields != null)
                if (hdoc.ExtraFields.Count > 0)
                    foreach (var extraField in hdoc.ExtraFields)
                        norneniaDoc.SetValueOrNull(hdoc, extraField.Key);

            return norneniaDoc;
        }

        /// <summary>
        /// Uses the same filter as ChangeValueOrNull, but always appends a new entry instead of
        /// updating one, and also maps non-zero enums to their int value.
        /// </summary>
        public static void SetValueOrNull(this NorneniaDocument pdoc, HierarchyDocument hdoc, DocumentField field)
        {
            var extraFields = hdoc.GetExtraField(field);

            var hdocValue = (object)null;
            if (extraFields == null)
                hdocValue = hdoc[field];
            else
                hdocValue = extraFields.GetValue();

            if (hdocValue != null)
            {
                if (hdocValue is string)
                {
                    if (!string.IsNullOrWhiteSpace(hdocValue.ToString()))
                    {
                        pdoc.Desc.Add(new NameValue() { Name = HierarchyDocument.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is int)
                {
                    if (Convert.ToInt32(hdocValue) != 0)
                    {
                        pdoc.Desc.Add(new NameValue() { Name = HierarchyDocument.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is decimal?)
                {
                    pdoc.Desc.Add(new NameValue() { Name = HierarchyDocument.ColumnName(field), Value = hdocValue });
                    return;
                }
                if (hdocValue is DateTime?)
                {
                    var date = Convert.ToDateTime(hdocValue);
                    if (date > SqlDateTime.MinValue.Value.Date)
                    {
                        pdoc.Desc.Add(new NameValue() { Name = HierarchyDocument.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is DateTime)
                {
                    var date = Convert.ToDateTime(hdocValue);
                    if (date > SqlDateTime.MinValue.Value.Date)
                    {
                        pdoc.Desc.Add(new NameValue() { Name = HierarchyDocument.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is long)
                {
                    pdoc.Desc.Add(new NameValue() { Name = HierarchyDocument.ColumnName(field), Value = hdocValue });
                    return;
                }

                if (hdocValue is List<string>)
                {
                    pdoc.Desc.Add(new NameValue() { Name = HierarchyDocument.ColumnName(field), Value = ((List<string>)hdocValue).ToStringJoin("\r\n") });
                    return;
                }

                // Enums reach this check because no earlier one matches them; a member with value
                // 3 stores the int 3, and a zero member falls through to null.
                if (hdocValue is Enum)
                {
                    if (Convert.ToInt32(hdocValue) != 0)
                    {
                        pdoc.Desc.Add(new NameValue() { Name = HierarchyDocument.ColumnName(field), Value = Convert.ToInt32(hdocValue) });
                        return;
                    }
                }

                pdoc.Desc.Add(new NameValue() { Name = HierarchyDocument.ColumnName(field), Value = null });
                return;
            }

            pdoc.Desc.Add(new NameValue() { Name = HierarchyDocument.ColumnName(field), Value = null });
        }

        /// <summary>
        /// Builds the element's pairs in a fixed order: standard fields through Code and
        /// DisplayName, then the extra fields, then RelatedContent and StatusId.
        /// </summary>
        public static List<NameValue> ToNameValueList(this HierarchyElement element)
        {
            var result = new List<NameValue>();
            result.SetValueOrNull(element, ElementField.Name);
            result.SetValueOrNull(element, ElementField.ParentId);
            result.SetValueOrNull(element, ElementField.Path);
            result.SetValueOrNull(element, ElementField.Type);
            result.SetValueOrNull(element, ElementField.TypeName);
            result.SetValueOrNull(element, ElementField.Desc);
            result.SetValueOrNull(element, ElementField.SecurityId);
            result.SetValueOrNull(element, ElementField.SystemOwnerId);
            // Display bypasses the filter, so its value is stored unchanged even when it is null,
            // blank or zero.
            result.Add(new NameValue() { Name = HierarchyElement.ColumnName(ElementField.Display), Value = element[ElementField.Display] });
            result.SetValueOrNull(element, ElementField.Code);
            // DisplayName is likewise stored raw, without the blank or zero checks.
            result.Add(new NameValue() { Name = HierarchyElement.ColumnName(ElementField.DisplayName), Value = element[ElementField.DisplayName] });
            if (element.ExtraFields != null)
                if (element.ExtraFields.Count > 0)
                    foreach (var extraField in element.ExtraFields)
                        result.SetValueOrNull(element, extraField.Key);
            // These two fields are added after the extra fields, so they come last in the list.
            result.SetValueOrNull(element, ElementField.RelatedContent);
            result.SetValueOrNull(element, ElementField.StatusId);

            return result;
        }

        /// <summary>
        /// Element variant of the filter. It checks ElementType before int and stores it as an int
        /// with no zero test, so every ElementType value, including 0, is kept.
        /// </summary>
        public static void SetValueOrNull(this List<NameValue> element, HierarchyElement hdoc, ElementField field)
        {
            var extraFields = hdoc.GetExtraField(field);

            var hdocValue = (object)null;
            if (extraFields == null)
                hdocValue = hdoc[field];
            else
                hdocValue = extraFields.GetValue();

            if (hdocValue != null)
            {
                if (hdocValue is string)
                {
                    if (!string.IsNullOrWhiteSpace(hdocValue.ToString()))
                    {
                        element.Add(new NameValue() { Name = HierarchyElement.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is ElementType)
                {
                    element.Add(new NameValue() { Name = HierarchyElement.ColumnName(field), Value = (int)hdocValue });
                    return;
                }
                if (hdocValue is List<string>)
                {
                    element.Add(new NameValue() { Name = HierarchyElement.ColumnName(field), Value = ((List<string>)hdocValue).ToStringJoin("\r\n") });
                    return;
                }
                if (hdocValue is int)
                {
                    if (Convert.ToInt32(hdocValue) != 0)
                    {
                        element.Add(new NameValue() { Name = HierarchyElement.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is decimal?)
                {
                    element.Add(new NameValue() { Name = HierarchyElement.ColumnName(field), Value = hdocValue });
                    return;
                }
                if (hdocValue is DateTime?)
                {
                    var date = Convert.ToDateTime(hdocValue);
                    if (date > SqlDateTime.MinValue.Value.Date)
                    {
                        element.Add(new NameValue() { Name = HierarchyElement.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is DateTime)
                {
                    var date = Convert.ToDateTime(hdocValue);
                    if (date > SqlDateTime.MinValue.Value.Date)
                    {
                        element.Add(new NameValue() { Name = HierarchyElement.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is long)
                {
                    element.Add(new NameValue() { Name = HierarchyElement.ColumnName(field), Value = hdocValue });
                    return;
                }

                // Types with no branch above, such as bool, are written as null.
                element.Add(new NameValue() { Name = HierarchyElement.ColumnName(field), Value = null });
                return;
            }

            element.Add(new NameValue() { Name = HierarchyElement.ColumnName(field), Value = null });
        }

        /// <summary>
        /// Builds a list with one entry for each of the eleven mail fields, in this fixed order; a
        /// field the filter rejects gets a null value.
        /// </summary>
        public static List<NameValue> ToNameValueList(this MailBoxDocument element)
        {
            var result = new List<NameValue>();
            result.SetValueOrNull(element, MailField.SenderTitle);
            result.SetValueOrNull(element, MailField.SenderName);
            result.SetValueOrNull(element, MailField.SenderAddress);
            result.SetValueOrNull(element, MailField.Title);
            result.SetValueOrNull(element, MailField.BodyPlainText);
            result.SetValueOrNull(element, MailField.ChargeName);
            result.SetValueOrNull(element, MailField.RecipienAddress);
            result.SetValueOrNull(element, MailField.CopyRecipienAddress);
            result.SetValueOrNull(element, MailField.BlindRecipienAddress);
            result.SetValueOrNull(element, MailField.DataType);
            result.SetValueOrNull(element, MailField.BodyHtml);
            return result;
        }

        /// <summary>
        /// Mail documents have no extra-field lookup, so the value always comes from the indexer;
        /// otherwise it follows the element filter, ElementType included.
        /// </summary>
        public static void SetValueOrNull(this List<NameValue> element, MailBoxDocument hdoc, MailField field)
        {
            var hdocValue = (object)null;
            hdocValue = hdoc[field];

            if (hdocValue != null)
            {
                if (hdocValue is string)
                {
                    if (!string.IsNullOrWhiteSpace(hdocValue.ToString()))
                    {
                        element.Add(new NameValue() { Name = MailBoxDocument.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is ElementType)
                {
                    element.Add(new NameValue() { Name = MailBoxDocument.ColumnName(field), Value = (int)hdocValue });
                    return;
                }
                if (hdocValue is List<string>)
                {
                    // A list is flattened to a single CRLF-separated string, so the pair holds a
                    // scalar value.
                    element.Add(new NameValue() { Name = MailBoxDocument.ColumnName(field), Value = ((List<string>)hdocValue).ToStringJoin("\r\n") });
                    return;
                }
                if (hdocValue is int)
                {
                    if (Convert.ToInt32(hdocValue) != 0)
                    {
                        element.Add(new NameValue() { Name = MailBoxDocument.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is decimal?)
                {
                    element.Add(new NameValue() { Name = MailBoxDocument.ColumnName(field), Value = hdocValue });
                    return;
                }
                if (hdocValue is DateTime?)
                {
                    var date = Convert.ToDateTime(hdocValue);
                    if (date > SqlDateTime.MinValue.Value.Date)
                    {
                        element.Add(new NameValue() { Name = MailBoxDocument.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is DateTime)
                {
                    var date = Convert.ToDateTime(hdocValue);
                    if (date > SqlDateTime.MinValue.Value.Date)
                    {
                        element.Add(new NameValue() { Name = MailBoxDocument.ColumnName(field), Value = hdocValue });
                        return;
                    }
                }
                if (hdocValue is long)
                {
                    element.Add(new NameValue() { Name = MailBoxDocument.ColumnName(field), Value = hdocValue });
                    return;
                }

                element.Add(new NameValue() { Name = MailBoxDocument.ColumnName(field), Value = null });
                return;
            }

            element.Add(new NameValue() { Name = MailBoxDocument.ColumnName(field), Value = null });
        }
    }
}

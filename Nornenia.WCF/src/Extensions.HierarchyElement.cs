/*
 * Flattens a hierarchy element into an ordered list of name/value pairs keyed by column name: a
 * fixed run of standard fields, then any extra fields, then two more. Most fields pass through the
 * private Add helper, which prefers an extra-field value, turns enums into int and string lists
 * into one joined string, and reports blank or zero values as a null value rather than dropping
 * the entry.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Nornenia.API;
using Nornenia.Unify.Common;

namespace Nornenia.WCF
{
    /// <summary>
    /// Convert HierarchyElement to various objects
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// Convert HierarchyElement to API object
        /// </summary>
        /// <param name="element">A <see cref="HierarchyElement"/></param>
        /// <returns></returns>
        public static List<NameValue> ToNameValueList(this Nornenia.Unify.Common.HierarchyElement element) {
            // Every call below adds exactly one entry in call order, so the result always holds at
            // least these thirteen fields.
            var result = new List<NameValue>();
            result.Add(element, ElementField.CreationDate);
            result.Add(element, ElementField.Description);
            result.Add(element, ElementField.Keywords);
            result.Add(element, ElementField.LDDSubjects);
            result.Add(element, ElementField.LevelDataSource);
            result.Add(element, ElementField.ModifiedDate);
            result.Add(element, ElementField.Name);
            result.Add(element, ElementField.Reason);
            // ReportIn and Type bypass the helper, so their stored values are copied unfiltered
            // and unconverted.
            result.Add(new NameValue { Name = HierarchyElement.ColumnName(ElementField.ReportIn), Value = element[ElementField.ReportIn] });
            result.Add(element, ElementField.TermsSearch);
            result.Add(new NameValue { Name = HierarchyElement.ColumnName(ElementField.Type), Value = element[ElementField.Type] });
            // Null or empty extra fields add nothing; a key equal to a standard field above yields
            // a second entry with the same name.
            if (element.ExtraFields != null)
            {
                if (element.ExtraFields.Count > 0)
                {
                    foreach (var field in element.ExtraFields)
                    {
                        result.Add(element, field.Key);
                    }
                }
            }
            result.Add(element, ElementField.External);
            result.Add(element, ElementField.ExtItem);
            return result;
        }

        /// <summary>
        /// Every branch either adds and returns or falls through to a null-valued entry, so each
        /// call appends exactly one entry.
        /// </summary>
        private static void Add(this List<NameValue> fieldList, HierarchyElement el, ElementField value) {
            // An extra field for the same key takes priority over the element's own value.
            var extraField = el.GetExtraField(value);
            object obj = null;
            if (extraField == null)
            {
                obj = el[value];
            }
            else
            {
                obj = extraField.GetValue();
            }

            if (obj != null)
            {
                // A whitespace-only string falls through every later check and ends as a
                // null-valued entry.
                if (obj is string)
                {
                    if (!string.IsNullOrWhiteSpace(obj.ToString()))
                    {
                        fieldList.Add(new NameValue { Name = HierarchyElement.ColumnName(value), Value = obj });
                        return;
                    }
                }
                if (obj is ElementType)
                {
                    fieldList.Add(new NameValue { Name = HierarchyElement.ColumnName(value), Value = (int)obj });
                    return;
                }
                if (obj is List<string>)
                {
                    fieldList.Add(new NameValue { Name = HierarchyElement.ColumnName(value), Value = ((List<string>)obj).ToStringJoin("; ") });
                    return;
                }
                // Zero counts as unset: an int of 0 becomes a null-valued entry while 5 is kept;
                // decimals behave the same way.
                if (obj is int)
                {
                    if (Convert.ToInt32(obj) != 0)
                    {
                        fieldList.Add(new NameValue { Name = HierarchyElement.ColumnName(value), Value = obj });
                        return;
                    }
                }
                if (obj is decimal?)
                {
                    if (Convert.ToDecimal(obj) != decimal.Zero)
                    {
                        fieldList.Add(new NameValue { Name = HierarchyElement.ColumnName(value), Value = obj });
                        return;
                    }
                }
                if (obj is DateTime?)
                {
                    // Dates not after SqlDateTime.MinValue count as unset; a boxed nullable
                    // DateTime is a plain DateTime, so this check handles both.
                    if (Convert.ToDateTime(obj) > SqlDateTime.MinValue.Value.Date)
                    {
                        fieldList.Add(new NameValue { Name = HierarchyElement.ColumnName(value), Value = obj });
                        return;
                    }
                }
                if (obj is DateTime)
                {
                    if (Convert.ToDateTime(obj) > SqlDateTime.MinValue.Value.Date)
                    {
                        fieldList.Add(new NameValue { Name = HierarchyElement.ColumnName(value), Value = obj });
                        return;
                    }
                }
                // Long values are kept even when zero.
                if (obj is long)
                {
                    fieldList.Add(new NameValue { Name = HierarchyElement.ColumnName(value), Value = obj });
                    return;
                }
                fieldList.Add(new NameValue { Name = HierarchyElement.ColumnName(value), Value = null });
            }
            else
            {
                fieldList.Add(new NameValue { Name = HierarchyElement.ColumnName(value), Value = null });
            }
        }
    }
}

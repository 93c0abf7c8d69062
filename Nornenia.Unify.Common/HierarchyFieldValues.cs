using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Conversions shared by <see cref="HierarchyElement"/> and <see cref="HierarchyDocument"/> when a
    /// field value arrives untyped (database row, DTO, JSON) and goes into a typed member or an extra
    /// field, and the field-name rules that give a field its data type.
    /// </summary>
    public static class HierarchyFieldValues
    {
        /// <summary>
        /// Converts a value to the member type: null and DBNull give the type's default; enums accept
        /// names and numbers; string lists accept a list, an enumerable or text split on ',', ';' or line
        /// breaks; nullable types convert to their underlying type. Numbers and dates use invariant culture.
        /// </summary>
        public static object ConvertTo(object value, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            bool nullable = underlying != null || !type.IsValueType;
            Type target = underlying ?? type;

            if (value == null || value == DBNull.Value || (value is string s0 && s0.Length == 0 && target != typeof(string)))
                return nullable ? null : Activator.CreateInstance(type);
            if (target.IsInstanceOfType(value))
                return value;
            if (value is HierarchyItemExtraField extraField)
                return ConvertTo(extraField.GetValue(), type);

            if (target == typeof(List<string>))
            {
                if (value is string text)
                    return text.Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                if (value is IEnumerable items)
                    return items.Cast<object>().Where(x => x != null).Select(x => Convert.ToString(x, CultureInfo.InvariantCulture)).ToList();
                return new List<string> { Convert.ToString(value, CultureInfo.InvariantCulture) };
            }
            if (target.IsEnum)
            {
                if (value is string name)
                    return Enum.Parse(target, name, true);
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
            }
            if (target == typeof(bool))
            {
                if (value is string b)
                {
                    if (int.TryParse(b, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                        return n != 0;
                    return bool.Parse(b);
                }
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0m;
            }
            if (target == typeof(DateTime) && value is string date)
                return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (target == typeof(Guid))
                return value is Guid g ? g : Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (target == typeof(string))
            {
                if (value is IEnumerable list && !(value is string))
                    return string.Join("\r\n", list.Cast<object>());
                return value is DateTime dt ? dt.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Makes the extra field object for a value of an extra field slot: TextExField* hold text,
        /// NumberExField* decimals, DateTimeExField* dates. Null (or an empty text) gives null.
        /// </summary>
        public static HierarchyItemExtraField CreateExtraField(string fieldName, object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            if (value is HierarchyItemExtraField extraField)
                return extraField;
            if (fieldName.StartsWith("NumberExField", StringComparison.Ordinal))
                return value is string s && s.Length == 0 ? null : new NumberExtraField { Value = (decimal)ConvertTo(value, typeof(decimal)) };
            if (fieldName.StartsWith("DateTimeExField", StringComparison.Ordinal))
                return value is string s && s.Length == 0 ? null : new DateTimeExtraField { Value = (DateTime)ConvertTo(value, typeof(DateTime)) };
            return new TextExtraField { Value = (string)ConvertTo(value, typeof(string)) };
        }

        /// <summary>True for the names of extra field slots (TextExField*, NumberExField*, DateTimeExField*).</summary>
        public static bool IsExtraField(string fieldName)
        {
            return fieldName.StartsWith("TextExField", StringComparison.Ordinal)
                || fieldName.StartsWith("NumberExField", StringComparison.Ordinal)
                || fieldName.StartsWith("DateTimeExField", StringComparison.Ordinal);
        }

        private static readonly HashSet<string> IntegerNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Eid", "ID", "Id", "SiteId", "ParentId", "CreatorId", "ModifiedId", "FormatId", "ELEMENTFORMATID", "Folder_FormatID",
            "ShareId", "Type", "ElementType", "ElementTypeId", "ItemStatus", "StatusId", "SecurityId", "SystemOwnerId",
            "HierarchyID", "DocId", "DocDocId", "PubDocId", "PartId", "BlobId", "BlobDomain", "ElementNumber",
            "Version", "CurrentVersion", "PublishedVersion", "Deleted", "FileSize", "Size", "PhysicalSize", "VirtualSize",
            "AccessSize", "ElementSize", "ElementPhysicalSize", "ElementVirtualSize", "OriginalDocId", "LibraryId",
            "Revision", "Priority", "LastEditionUser",
        };

        private static readonly string[] DateParts = { "Date", "Created", "Modified", "DocModified", "TIME", "PlanStart", "PlanEnd", "FactEnd", "DateStart", "LastUpdate", "ToDate", "FromDate", "InDate", "YearEnd", "StartValid", "EndValid", "LastWriteTime" };

        /// <summary>
        /// Data type of a field by its name: DateTimeExField* and the date/time columns are DateTime,
        /// NumberExField* Decimal, ids, sizes, versions and statuses Integer, everything else String.
        /// </summary>
        public static TypeEnum TypeOf(string fieldName)
        {
            if (fieldName.StartsWith("NumberExField", StringComparison.Ordinal))
                return TypeEnum.Decimal;
            if (fieldName.StartsWith("TextExField", StringComparison.Ordinal))
                return TypeEnum.String;
            if (fieldName.StartsWith("DateTimeExField", StringComparison.Ordinal))
                return TypeEnum.DateTime;
            if (fieldName.EndsWith("AsView", StringComparison.Ordinal) || fieldName.EndsWith("Name", StringComparison.Ordinal)
                || fieldName.EndsWith("By", StringComparison.Ordinal) || fieldName.EndsWith("In", StringComparison.Ordinal))
                return TypeEnum.String;
            if (IntegerNames.Contains(fieldName))
                return TypeEnum.Integer;
            if (fieldName.IndexOf("Email", StringComparison.OrdinalIgnoreCase) >= 0)
                return TypeEnum.Email;
            if (fieldName.EndsWith("PAMID", StringComparison.Ordinal) || fieldName.EndsWith("FAMID", StringComparison.Ordinal))
                return TypeEnum.Decimal;
            if (fieldName == "TestTime" || fieldName == "ExpectedReceiptTime")
                return TypeEnum.Time;
            if (fieldName == "TestDate" || fieldName == "OnlyDate")
                return TypeEnum.Date;
            foreach (string part in DateParts)
                if (fieldName.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0 && !fieldName.StartsWith("Is", StringComparison.Ordinal))
                    return TypeEnum.DateTime;
            return TypeEnum.String;
        }
    }
}

using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Value of one extra field (TextExField, NumberExField, DateTimeExField) of a hierarchy element or
    /// document, kept in their ExtraFields dictionaries. GetValue gives the plain value (string, decimal
    /// or DateTime).
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(TextExtraField))]
    [KnownType(typeof(NumberExtraField))]
    [KnownType(typeof(DateTimeExtraField))]
    public abstract partial class HierarchyItemExtraField
    {
        public abstract object GetValue();

        public override string ToString()
        {
            object value = GetValue();
            return value == null ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Wraps a plain value in the extra field kind that fits it: numbers become NumberExtraField,
        /// dates DateTimeExtraField, everything else TextExtraField; null stays null.
        /// </summary>
        public static HierarchyItemExtraField Create(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            if (value is HierarchyItemExtraField extraField)
                return extraField;
            if (value is DateTime dateTime)
                return new DateTimeExtraField { Value = dateTime };
            if (value is decimal || value is int || value is long || value is short || value is double || value is float || value is byte)
                return new NumberExtraField { Value = Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture) };
            return new TextExtraField { Value = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) };
        }
    }
}

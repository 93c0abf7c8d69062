using System;
using System.Globalization;
using Nornenia.Unify.Common;

namespace inPoint.Fulltext
{
    /// <summary>
    /// One field of a format: the table column it is read from, the short name it is indexed under
    /// and its type, which chooses the index section (strings, dates, decimals).
    /// </summary>
    public partial class FieldSetting
    {
        public string ColumnName { get; set; }
        public string NameShort { get; set; }
        public TypeEnum FieldType { get; set; }

        /// <summary>Converts a stored value to the field's type (string, DateTime or decimal).</summary>
        public Func<object, object> ConvertFunc
        {
            get { return Convert; }
        }

        private object Convert(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            switch (FieldType)
            {
                case TypeEnum.DateTime:
                    return value is DateTime ? value : System.Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                case TypeEnum.Decimal:
                    return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                default:
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public override string ToString()
        {
            return $"FieldSetting: {ColumnName} -> {NameShort} ({FieldType})";
        }
    }
}

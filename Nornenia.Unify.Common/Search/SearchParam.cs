using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>
    /// One condition of a search: which property or field (node type and common name), how it takes part
    /// (occurance), how values are read (value type) and compared (operator), and the value(s).
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class SearchParam
    {
        [DataMember] public SearchNodeType NodeType { get; set; }
        [DataMember] public string CommonName { get; set; }
        [DataMember] public SearchOccurance Occurance { get; set; }
        [DataMember] public ValueType ValType { get; set; }
        [DataMember] public SearchOperator Operator { get; set; }
        /// <summary>The value, or the values (array or list) for operators such as In and Between.</summary>
        [DataMember] public object Values { get; set; }
        /// <summary>Boost of the leaf (field) query when the parameter searches all nodes; null: no boost.</summary>
        [DataMember] public double? BoostLeafNode { get; set; }

        /// <summary>The values as a sequence: none for null, one for a single value (text included), else the items.</summary>
        public IEnumerable<object> GetValueAsEnumerable()
        {
            if (Values == null)
                return Enumerable.Empty<object>();
            if (Values is string || !(Values is IEnumerable))
                return new[] { Values };
            return ((IEnumerable)Values).Cast<object>().ToList();
        }

        /// <summary>
        /// The two values of a range (Between): exactly two values are required (else ArgumentException).
        /// With <paramref name="convert"/> each value is converted to T (invariant culture; dates to text as
        /// "o"); without it each value must already be a T, apart from null.
        /// </summary>
        public T[] GetValuePair<T>(bool convert)
        {
            List<object> values = GetValueAsEnumerable().ToList();
            if (values.Count != 2)
                throw new ArgumentException(string.Format("Search parameter '{0}' needs two values for {1}, has {2}.", CommonName, Operator, values.Count));
            return values.Select(v => ConvertValue<T>(v, convert)).ToArray();
        }

        private T ConvertValue<T>(object value, bool convert)
        {
            if (value == null)
                return default(T);
            if (value is T typed)
                return typed;
            if (!convert)
                throw new InvalidCastException(string.Format("Value '{0}' of search parameter '{1}' is no {2}.", value, CommonName, typeof(T).Name));
            if (typeof(T) == typeof(string) && value is DateTime dateTime)
                return (T)(object)dateTime.ToString("o", CultureInfo.InvariantCulture);
            if (typeof(T) == typeof(DateTime) && value is string text)
                return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>Data type of the values by the value type (reverse of <see cref="FromTypeEnum"/>).</summary>
        public TypeEnum GetTypeEnum()
        {
            switch (ValType)
            {
                case ValueType.ValAndNumeric:
                    return TypeEnum.Decimal;
                case ValueType.ValAndSortDateTime:
                case ValueType.DateTime:
                    return TypeEnum.DateTime;
                case ValueType.Date:
                    return TypeEnum.Date;
                case ValueType.GeoPoint:
                    return TypeEnum.GeoPoint;
                case ValueType.GeoArea:
                    return TypeEnum.GeoArea;
                default:
                    return TypeEnum.String;
            }
        }

        /// <summary>
        /// The parameter ready for the query builder: a copy whose text values of a numeric or date value
        /// type are converted to decimal or DateTime (invariant culture); other values stay as they are.
        /// </summary>
        public SearchParam ConvertPredefined()
        {
            var copy = (SearchParam)MemberwiseClone();
            TypeEnum type = GetTypeEnum();
            if (type == TypeEnum.Decimal || type == TypeEnum.DateTime || type == TypeEnum.Date)
            {
                Func<object, object> convert = v =>
                {
                    if (!(v is string text) || text.Length == 0)
                        return v;
                    if (type == TypeEnum.Decimal)
                        return decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d) ? (object)d : v;
                    return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime dt) ? (object)dt : v;
                };
                if (Values is string || !(Values is IEnumerable))
                    copy.Values = convert(Values);
                else
                    copy.Values = GetValueAsEnumerable().Select(convert).ToArray();
            }
            return copy;
        }

        /// <summary>A condition that the item kind must be <paramref name="itemType"/> (All: any kind).</summary>
        public static SearchParam CreateItemTypeParam(ItemType itemType)
        {
            return new SearchParam
            {
                NodeType = SearchNodeType.Item,
                CommonName = ItemLuceneNames.FullTextCommonnamesNew,
                Occurance = SearchOccurance.Must,
                ValType = ValueType.ValAndExactString,
                Operator = itemType == ItemType.All ? SearchOperator.QueryMatchAll : SearchOperator.EqualCaseInsensitive,
                Values = itemType == ItemType.All ? (object)1 : itemType.ToString().ToLowerInvariant(),
            };
        }

        /// <summary>The search value type for a field data type: numbers numeric, dates sortable dates, the rest strings.</summary>
        public static ValueType FromTypeEnum(TypeEnum type)
        {
            switch (type)
            {
                case TypeEnum.Integer:
                case TypeEnum.Decimal:
                    return ValueType.ValAndNumeric;
                case TypeEnum.DateTime:
                case TypeEnum.Date:
                case TypeEnum.Time:
                    return ValueType.ValAndSortDateTime;
                case TypeEnum.GeoPoint:
                    return ValueType.GeoPoint;
                case TypeEnum.GeoArea:
                case TypeEnum.GeoRaster:
                    return ValueType.GeoArea;
                default:
                    return ValueType.String;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}:{1} {2} {3} {4} [{5}]", NodeType, CommonName, Occurance, Operator, ValType, Values);
        }
    }
}

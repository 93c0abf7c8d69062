using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Kind of a client search attribute: a field value, a free query, a category (facet) value, a
    /// file size / date range, a mail subject, a result type, a stored search form, or unspecified.
    /// </summary>
    [DataContract]
    public enum SearchAttributeType
    {
        [EnumMember] Unspecified = 0,
        [EnumMember] Value = 1,
        [EnumMember] Query = 2,
        [EnumMember] Category = 3,
        [EnumMember] FileSize = 4,
        [EnumMember] ReceivedSentDate = 5,
        [EnumMember] ModifiedDate = 6,
        [EnumMember] Subject = 7,
        [EnumMember] Result = 8,
        [EnumMember] SearchForm = 9,
    }

    /// <summary>
    /// One criterion of a client search (SearchURI.Attributes): the field or category name, its
    /// value, how it is shown and typed, its kind and operator.
    /// </summary>
    [DataContract]
    public partial class SearchAttribute
    {
        public SearchAttribute()
        {
        }

        public SearchAttribute(string name, object value, SearchAttributeDisplayType displayType, ValueType valueType,
            SearchAttributeType type, SearchAttributeOperator @operator, SearchFormFieldDisplayTypeEnum? formDisplayType)
        {
            Name = name;
            Value = value;
            DisplayType = displayType;
            ValueType = valueType;
            Type = type;
            Operator = @operator;
            FormDisplayType = formDisplayType;
        }

        [DataMember] public string Name { get; set; }
        [DataMember] public object Value { get; set; }
        [DataMember] public SearchAttributeDisplayType DisplayType { get; set; }
        [DataMember] public ValueType ValueType { get; set; }
        [DataMember] public SearchAttributeType Type { get; set; }
        [DataMember] public SearchAttributeOperator Operator { get; set; }
        [DataMember] public SearchFormFieldDisplayTypeEnum? FormDisplayType { get; set; }

        /// <summary>Same as <see cref="Type"/> (the resolver groups the criteria by it).</summary>
        public SearchAttributeType AttributeType
        {
            get { return Type; }
            set { Type = value; }
        }

        /// <summary>The criterion as the log shows it, e.g. "ModifiedDate &gt; 2026-01-01".</summary>
        public string DisplayForm
        {
            get { return $"{Name} {Operator} {Value}"; }
        }

        public override string ToString()
        {
            return $"Name={Name}, Value={Value}, Type={Type}, ValueType={ValueType}, Operator={Operator}, DisplayType={DisplayType}";
        }
    }
}

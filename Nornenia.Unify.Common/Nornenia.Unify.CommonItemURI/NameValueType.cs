using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Nornenia.Unify.CommonItemURI
{
    /// <summary>
    /// Name and value pair that keeps the value's type, so it can travel as text through a service
    /// contract: Value is the invariant text form, Type the .NET type name (empty for null), and
    /// ValueObject converts the text back to that type.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class NameValueType
    {
        public NameValueType() { }

        public NameValueType(string name, object value)
        {
            Name = name;
            ValueObject = value;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// The value in its own type. Setting stores text and type name; getting converts back
        /// (DateTime round-trips with "o"; a type that cannot be loaded gives the text).
        /// </summary>
        [IgnoreDataMember]
        public object ValueObject
        {
            get
            {
                if (Value == null) return null;
                if (string.IsNullOrEmpty(Type)) return Value;
                System.Type type = System.Type.GetType(Type, false);
                if (type == null || type == typeof(string)) return Value;
                if (type == typeof(DateTime))
                    return DateTime.Parse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                if (type == typeof(Guid)) return Guid.Parse(Value);
                if (type.IsEnum) return Enum.Parse(type, Value);
                return Convert.ChangeType(Value, type, CultureInfo.InvariantCulture);
            }
            set
            {
                if (value == null)
                {
                    Value = null;
                    Type = null;
                    return;
                }
                Type = value.GetType().FullName;
                if (value is DateTime dt)
                    Value = dt.ToString("o", CultureInfo.InvariantCulture);
                else if (value is IFormattable f)
                    Value = f.ToString(null, CultureInfo.InvariantCulture);
                else
                    Value = value.ToString();
            }
        }

        public override string ToString()
        {
            return String.Format("Name: {0}, Value: {1}, Type: {2}", Name, Value, Type);
        }
    }
}

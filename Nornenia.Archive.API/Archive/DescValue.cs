using System;
using System.Globalization;

namespace Nornenia.Archive
{
    /// <summary>
    /// A name and value of an index field, as passed to searches, look-ups by description and stores.
    /// Without a given type the type is taken from the value (object for null).
    /// </summary>
    [Serializable]
    public partial class DescValue : IDescValue
    {
        public DescValue(string name, object value)
            : this(name, value, value == null || value is DBNull ? typeof(object) : value.GetType())
        {
        }

        public DescValue(string name, object value, Type type)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A field name is needed.", nameof(name));
            }
            Name = name;
            Type = type ?? typeof(object);
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }

        public object Data
        {
            get { return Value; }
        }

        public Type Type { get; private set; }

        /// <summary>When set, <see cref="SetValue"/> without force refuses changes.</summary>
        public bool ReadOnly { get; set; }

        public bool HasValue
        {
            get
            {
                string text = Value as string;
                return Value != null && !(Value is DBNull) && (text == null || text.Length > 0);
            }
        }

        public void SetValue(object value, bool force)
        {
            if (ReadOnly && !force)
            {
                throw new InvalidOperationException(string.Format("The field '{0}' is read-only.", Name));
            }
            if (value == null || value is DBNull || Type == typeof(object) || Type.IsInstanceOfType(value))
            {
                Value = value;
                return;
            }
            Type target = Nullable.GetUnderlyingType(Type) ?? Type;
            Value = target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>A field value given as a name/value pair.</summary>
        public static explicit operator DescValue(Nornenia.API.NameValue nameValue)
        {
            return nameValue == null ? null : new DescValue(nameValue.Name, nameValue.Value);
        }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}

using System;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;

namespace Nornenia.Common
{
    /// <summary>
    /// Implements .NET TypeConverter to enable easy reference-type-to-reference-type conversion.
    /// Internally it opperates on reflection basis so references of types do not have to match.
    /// </summary>
    public class ReflectionTypeConverter<T> : TypeConverter where T : class, new()
    {
        public ReflectionTypeConverter() : base() { }

        /// <summary>
        /// Tests whether you can convert to the requested type
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(T);
        }

        /// <summary>
        /// Executes dynamic convertion from one reference type to another. 
        /// Target type is set in the template parameter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object sourcevalue, Type destinationType)
        {
            T convert = new T();
            // Only public instance fields are copied. Every source field must exist by name on T,
            // or GetField returns null and this throws NullReferenceException.
            foreach (FieldInfo fi in sourcevalue.GetType().GetFields())
            {
                typeof(T).GetField(fi.Name).SetValue(convert, fi.GetValue(sourcevalue));
            }

            return convert;
        }

        /// <summary>
        /// Performs conversion
        /// </summary>
        public static T ConvertFrom(object sourcevalue)
        {
            ReflectionTypeConverter<T> converter = new ReflectionTypeConverter<T>();
            // The destination type is always T, whatever CanConvertTo would say.
            return (T)converter.ConvertTo(sourcevalue, typeof(T));
        }
    }
}

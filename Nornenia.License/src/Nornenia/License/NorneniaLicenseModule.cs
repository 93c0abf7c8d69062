/*
 * Represents one named module of a license together with its key/value data. GetValue looks up a
 * key and converts the stored object to the requested type through ConvertValue; the supplied
 * default is returned only when the key is absent.
 */
using System;
using System.Collections.Generic;

namespace Nornenia.License
{
    public class NorneniaLicenseModule
    {
        internal NorneniaReadOnlyDictionary<string, object> moduleData;
        private string name;

        public NorneniaLicenseModule() { }

        public string Name { get { return name; } internal set { name = value; } }
        public IDictionary<string, object> Data { get { return moduleData; } }

        public T GetValue<T>(string name, T defValue)
        {
            object val = null;
            if (!moduleData.TryGetValue(name, out val))
                return defValue;

            return ConvertValue<T>(val);
        }

        internal static TValue ConvertValue<TValue>(object value)
        {
            Type t = typeof(TValue);

            if (t.IsGenericType)
            {
                // For Nullable<T>, a null value returns null; otherwise the conversion targets T.
                // E.g. a stored "42" read as int? is converted to the int 42 and then cast to
                // int?.
                if (t.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    if (value == null)
                        return default(TValue);
                    t = Nullable.GetUnderlyingType(t);
                }
            }
            return (TValue)System.Convert.ChangeType(value, t);
        }
    }
}

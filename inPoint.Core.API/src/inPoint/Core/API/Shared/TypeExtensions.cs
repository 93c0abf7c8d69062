using System;

namespace inPoint.Core.API.Shared
{
    public static partial class TypeExtensions
    {
        /// <summary>default(T) for the type: a new zero value for value types, null otherwise.</summary>
        public static object GetDefaultValue(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        }
    }
}

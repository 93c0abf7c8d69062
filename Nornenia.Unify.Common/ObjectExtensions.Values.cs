using System;

namespace Nornenia.Unify.Common
{
    public static partial class ObjectExtensions
    {
        /// <summary>
        /// Reads a value from an object that may be null: <paramref name="defaultValue"/> when the object is
        /// null, else the selector's result (e.g. <c>format.GetSetting(field).GetValue(s => s.MaxLength, 100)</c>).
        /// </summary>
        public static TResult GetValue<T, TResult>(this T obj, Func<T, TResult> selector, TResult defaultValue)
            where T : class
        {
            if (obj == null)
                return defaultValue;
            return selector(obj);
        }

        /// <summary>True when a flags value has any flag set (is not 0).</summary>
        public static bool HasAnyFlag(this Enum value)
        {
            return value != null && Convert.ToInt64(value) != 0;
        }
    }
}

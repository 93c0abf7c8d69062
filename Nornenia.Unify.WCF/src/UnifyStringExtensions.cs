using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;

namespace Nornenia.Unify.WCF
{
    /// <summary>String helpers of UnifyWcf: item uri texts and setting values.</summary>
    internal static class UnifyStringExtensions
    {
        /// <summary>The item uri without its share part (the plain item uri of an item reached through a share).</summary>
        public static string ItemUriRemoveShare(this string itemUri)
        {
            if (string.IsNullOrEmpty(itemUri))
                return itemUri;
            var uri = new Nornenia.API.ItemURI(itemUri);
            uri.RemoveShare();
            return uri.ToString();
        }

        /// <summary>
        /// A setting value converted to <typeparamref name="T"/> (invariant culture; enums by name or number);
        /// <paramref name="defaultValue"/> when it is empty or cannot be converted.
        /// </summary>
        public static T ConvertSetting<T>(this string value, T defaultValue)
        {
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            try
            {
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum)
                    return (T)Enum.Parse(type, value.Trim(), true);
                if (type == typeof(bool))
                {
                    bool b;
                    if (bool.TryParse(value.Trim(), out b))
                        return (T)(object)b;
                    return (T)(object)(Convert.ToInt32(value.Trim(), CultureInfo.InvariantCulture) != 0);
                }
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                return (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, value.Trim());
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    
        /// <summary>The entries of a comma-separated list, trimmed, without empty ones (UnifyWcf's workflow operations: the Ivy applications).</summary>
        public static List<string> ExtractFromCommaSeperated(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return new List<string>();
            return value.Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Unify.WCF
{
    /// <summary>Small list helpers of the Unify service.</summary>
    public static class UnifyCollectionExtensions
    {
        /// <summary>
        /// True when both lists hold the same items in the same order (two null lists are equal,
        /// a null and a non-null list are not). UnifyWcf.GlobalSite_Modify / ElementFormatManager compare user,
        /// group and plug-in lists with it.
        /// </summary>
        public static bool OrderedEquals<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (ReferenceEquals(first, second)) return true;
            if (first == null || second == null) return false;
            return first.SequenceEqual(second);
        }

        /// <summary>Text of a value for the trace log: the items of a list joined with ", ", anything else as ToString().</summary>
        public static string StringifyAll(this object value)
        {
            if (value == null) return "null";
            if (value is string) return (string)value;
            IEnumerable items = value as IEnumerable;
            if (items != null)
            {
                return "[" + string.Join(", ", items.Cast<object>().Select(i => i == null ? "null" : i.ToString())) + "]";
            }
            return value.ToString();
        }
    }

    /// <summary>Enum helpers of the Unify service.</summary>
    public static class EnumExtensions
    {
        /// <summary>The members of an enum as value -> name (ElementFormatManager: labels of the default formats and mail fields).</summary>
        public static Dictionary<int, string> GetEnumList<T>()
        {
            Dictionary<int, string> ret = new Dictionary<int, string>();
            if (!typeof(T).IsEnum) return ret;
            foreach (object value in Enum.GetValues(typeof(T)))
            {
                int key = Convert.ToInt32(value);
                if (!ret.ContainsKey(key))
                {
                    ret.Add(key, Enum.GetName(typeof(T), value));
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Item URIs of the lists the client builds itself (with the client-side default element
    /// format 0; ElementFormatManager.GetElementFormatIdByItemUri). Written in the "unify://"
    /// form of the other client lists (see UnifyWcf.DocListPage).
    /// </summary>
    public static class ItemURIExtensions
    {
        public const string ARCHIVE_INFORMATION = "unify://archive/information";
        public const string PUBLISHING_DATABASE = "unify://publishing/database";
        public const string NORNENIA_FOLDERTREE = "unify://nornenia/foldertree";
        public const string USER_DATABASE = "unify://user/database";
        public const string ARCHIVE_PAGES_ITEM_URI_PREFIX = "unify://archive/pages/";
    }
}

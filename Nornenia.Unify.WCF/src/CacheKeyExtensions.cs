using workplace;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// The server cache addressed by a key string (UnifyWcf.GetNameLengthLimit: key.Get&lt;T&gt;(), key.SetAbsolute(value, minutes)).
    /// </summary>
    internal static class CacheKeyExtensions
    {
        /// <summary>The cached value under the key, or default when there is none.</summary>
        public static T Get<T>(this string key)
        {
            return ServerCache.Get<T>(key);
        }

        /// <summary>Caches the value under the key for the given minutes (absolute expiry).</summary>
        public static void SetAbsolute(this string key, object value, double minutes)
        {
            ServerCache.SetAbsolute(key, value, minutes, null);
        }
    }
}

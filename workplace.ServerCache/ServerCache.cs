using System;
using System.Linq;
using System.Runtime.Caching;

namespace workplace
{
    /// <summary>
    /// Process-wide cache of the server modules over <see cref="MemoryCache.Default"/>.
    /// An entry may live in a named region (the same key in two regions are two entries) and may
    /// depend on other entries: it is removed as soon as one of them is changed or removed, and a
    /// dependency that is not in the cache when the entry is stored removes the entry at once (so
    /// callers first make sure their dependency keys exist, e.g. with
    /// <see cref="SetSlidingOrGetExisting"/>). The cache holds no null values.
    /// </summary>
    public static partial class ServerCache
    {
        private static MemoryCache Cache
        {
            get { return MemoryCache.Default; }
        }

        /// <summary>The key of an entry in a region: "region\u001fkey"; without a region the key itself.</summary>
        private static string CacheKey(object key, string region)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            string text = key.ToString();
            return string.IsNullOrEmpty(region) ? text : region + "\u001f" + text;
        }

        /// <summary>The cached value, or null.</summary>
        public static object Get(object key, string region = null)
        {
            return Cache.Get(CacheKey(key, region));
        }

        /// <summary>The cached value as <typeparamref name="T"/>; default(T) when missing or of another type.</summary>
        public static T Get<T>(object key, string region = null)
        {
            object value = Get(key, region);
            return value is T typed ? typed : default(T);
        }

        public static bool Exists(object key, string region = null)
        {
            return Cache.Contains(CacheKey(key, region));
        }

        /// <summary>Removes the entry and, through their dependencies, the entries depending on it.</summary>
        public static object Remove(object key, string region = null)
        {
            return Cache.Remove(CacheKey(key, region));
        }

        /// <summary>Stores a value that stays until removed.</summary>
        public static void SetPermanent(object key, object value, string region = null)
        {
            Cache.Set(CacheKey(key, region), value, new CacheItemPolicy());
        }

        /// <summary>Stores a value that expires when unused for <paramref name="minutes"/>.</summary>
        public static void SetSliding(object key, object value, double minutes, string region = null)
        {
            Cache.Set(CacheKey(key, region), value, SlidingPolicy(minutes));
        }

        /// <summary>
        /// Stores the value with sliding expiration only when the key is not cached yet. Returns the
        /// value already cached, or null when <paramref name="value"/> was stored.
        /// </summary>
        public static object SetSlidingOrGetExisting(object key, object value, double minutes, string region)
        {
            return Cache.AddOrGetExisting(CacheKey(key, region), value, SlidingPolicy(minutes));
        }

        /// <summary>
        /// Stores the value with sliding expiration, removed also when one of the entries
        /// <paramref name="dependencyKeys"/> (same region) changes or is removed.
        /// </summary>
        public static void SetSlidingDependencies(object key, object value, double minutes, string region, params string[] dependencyKeys)
        {
            CacheItemPolicy policy = SlidingPolicy(minutes);
            if (dependencyKeys != null && dependencyKeys.Length > 0)
            {
                policy.ChangeMonitors.Add(Cache.CreateCacheEntryChangeMonitor(dependencyKeys.Select(k => CacheKey(k, region)).ToArray()));
            }
            Cache.Set(CacheKey(key, region), value, policy);
        }

        private static CacheItemPolicy SlidingPolicy(double minutes)
        {
            return new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(minutes) };
        }
    }
}

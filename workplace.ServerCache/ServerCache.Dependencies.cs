using System;
using System.Linq;
using System.Runtime.Caching;

namespace workplace
{
    public static partial class ServerCache
    {
        /// <summary>Region of the cached user data.</summary>
        public const string CACHEAREA_USER = "User";

        /// <summary>Key prefix of a user's root flag by user id.</summary>
        public const string CACHEPREFIX_USER = "User:";

        /// <summary>Key prefix of a user by login name.</summary>
        public const string CACHEPREFIX_USERNAME = "User.name=";

        /// <summary>Key prefix of a user by user id.</summary>
        public const string CACHEPREFIX_USERID = "User.ID=";

        /// <summary>Key prefix of a user's tenant administrator flag by user id.</summary>
        public const string CACHEPREFIX_ADMINTA = "User.TenantAdmin=";

        /// <summary>
        /// A dependency that entries can be stored with (see
        /// <see cref="SetAbsolute(object, object, double, string, ServerCacheDependency[])"/> and
        /// <see cref="SetSlidingDependencies(object, object, double, string, ServerCacheDependency[])"/>);
        /// its <see cref="ServerCacheDependency.Invalidate"/> removes them all.
        /// </summary>
        public static ServerCacheDependency AddDependency(string name, string region = null)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            ServerCacheDependency dependency = new ServerCacheDependency(name, region);
            dependency.EnsureMarker();
            return dependency;
        }

        /// <summary>Stores a value that expires <paramref name="minutes"/> from now.</summary>
        public static void SetAbsolute(object key, object value, double minutes, string region, params ServerCacheDependency[] dependencies)
        {
            CacheItemPolicy policy = new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(minutes) };
            AddMonitor(policy, dependencies);
            Cache.Set(CacheKey(key, region), value, policy);
        }

        /// <summary>
        /// Stores the value with sliding expiration, removed also when one of the
        /// <paramref name="dependencies"/> is invalidated.
        /// </summary>
        public static void SetSlidingDependencies(object key, object value, double minutes, string region, params ServerCacheDependency[] dependencies)
        {
            CacheItemPolicy policy = SlidingPolicy(minutes);
            AddMonitor(policy, dependencies);
            Cache.Set(CacheKey(key, region), value, policy);
        }

        private static void AddMonitor(CacheItemPolicy policy, ServerCacheDependency[] dependencies)
        {
            if (dependencies == null || dependencies.Length == 0)
                return;
            foreach (ServerCacheDependency dependency in dependencies)
            {
                dependency.EnsureMarker();
            }
            policy.ChangeMonitors.Add(Cache.CreateCacheEntryChangeMonitor(dependencies.Select(d => d.MarkerKey).Distinct().ToArray()));
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Data;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using static Nornenia.DB.DBAccess;

namespace Messages
{
    /// <summary>
    /// Server-wide context of the Unify service (UnifyWcf, PermissionManager): the Unify settings stored as
    /// public user data of the tenant under the key typeof(UnifyUserData).FullName, the user's client settings,
    /// and a cache of values loaded from the database that ManagementRefreshConfiguration empties.
    /// </summary>
    public static partial class ServerContext
    {
        private static readonly ConcurrentDictionary<string, object> cache = new ConcurrentDictionary<string, object>();

        /// <summary>The stored Unify settings, or null when none were stored yet.</summary>
        public static UnifyUserData GetUserData(NorneniaWCF norneniaWcf)
        {
            if (norneniaWcf == null)
            {
                throw new ArgumentNullException(nameof(norneniaWcf));
            }

            return UnifyUserData.CreateFromByteArray(norneniaWcf.UserGetPublicData(typeof(UnifyUserData).FullName));
        }

        /// <summary>The stored Unify settings, or new empty settings to fill and store.</summary>
        public static UnifyUserData SettingsGet(NorneniaWCF norneniaWcf)
        {
            return GetUserData(norneniaWcf) ?? new UnifyUserData();
        }

        public static ServerSettings GetServerSettings(NorneniaWCF norneniaWcf)
        {
            return SettingsGet(norneniaWcf).ServerSettings ?? new ServerSettings();
        }

        /// <summary>The client settings of a user: the user's own language (empty when not chosen).</summary>
        public static ClientSettings GetClientSettings(NorneniaUser user)
        {
            return new ClientSettings { Language = user?.Language ?? string.Empty };
        }

        /// <summary>Empties the cache after the settings changed.</summary>
        public static void ManagementRefreshConfiguration()
        {
            cache.Clear();
        }

        /// <summary>
        /// The cached value under <paramref name="key"/>; loaded once with a connection of
        /// <paramref name="configuration"/> when missing.
        /// </summary>
        public static T GetOrAdd<T>(string key, Func<NorneniaDBConnection, IDbTransaction, T> load, UnifyWcfConfiguration configuration)
        {
            if (load == null)
            {
                throw new ArgumentNullException(nameof(load));
            }

            return (T)cache.GetOrAdd(key, k =>
            {
                using (NorneniaDBConnection connection = configuration.DbConnection)
                {
                    return load(connection, null);
                }
            });
        }
    }
}

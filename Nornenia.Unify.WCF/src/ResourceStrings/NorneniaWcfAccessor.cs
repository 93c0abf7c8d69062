using System;
using System.Collections.Concurrent;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.WCF;

namespace ResourceStrings
{
    /// <summary>
    /// Cached access to the Unify settings of a tenant (used by UnifyWcf and SearchManager.CategoryResolver).
    /// The settings are read once per tenant
    /// through <see cref="Messages.ServerContext.SettingsGet"/>; <see cref="ClearCache"/> (called after
    /// SetServerSettings stored new ones) drops them. GetUser gives a user's client settings.
    /// </summary>
    internal static partial class NorneniaWcfAccessor
    {
        private static readonly ConcurrentDictionary<int, UnifyUserData> settingsByTenant = new ConcurrentDictionary<int, UnifyUserData>();

        /// <summary>The Unify settings of the calling user's tenant.</summary>
        public static UnifyUserData GetUserData(NorneniaWCF norneniaWcf)
        {
            if (norneniaWcf == null)
            {
                throw new ArgumentNullException(nameof(norneniaWcf));
            }

            int tenantId = norneniaWcf.CurrentNorneniaUser.TenantId;
            return settingsByTenant.GetOrAdd(tenantId, id => Messages.ServerContext.SettingsGet(norneniaWcf));
        }

        public static UnifyUserData GetUnifyServer(NorneniaWCF norneniaWcf) => GetUserData(norneniaWcf);

        public static UnifyUserData GetContext(NorneniaWCF norneniaWcf) => GetUserData(norneniaWcf);

        /// <summary>The data of one user: the client settings (language) of that user.</summary>
        public static UnifyUserData GetUser(NorneniaUser user)
        {
            return new UnifyUserData { ClientSettings = Messages.ServerContext.GetClientSettings(user) };
        }

        public static void ClearCache()
        {
            settingsByTenant.Clear();
        }
    }
}

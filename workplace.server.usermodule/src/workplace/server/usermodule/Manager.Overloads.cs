using workplace.server.usermodule.ADSynchronisation;

namespace workplace.server.usermodule
{
    public partial class Manager
    {
        /// <summary>
        /// The AD synchroniser of a tenant for callers outside this assembly (the AD sync
        /// operations of the WCF service); the caller disposes it. Same as the internal CreateAdSync(int?).
        /// </summary>
        public AdSynchronizer CreateAdSync(int tenantId)
        {
            return CreateAdSync((int?)tenantId);
        }

        /// <summary>Removes the cached entries of the user with this id (the name is looked up; used by the NorneniaWCF service).</summary>
        public static void CacheClearUserInfo(int userId)
        {
            CacheClearUserInfo(userId, null);
        }
    }
}

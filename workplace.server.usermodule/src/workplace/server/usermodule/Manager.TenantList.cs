using System.Collections.Generic;

namespace workplace.server.usermodule
{
    // The tenant list that VersionCleanUpJob runs over.
    public partial class Manager
    {
        /// <summary>
        /// The configurations of all tenants (IP_TENANTS), each as <see cref="GetTenantConfig"/> gives it.
        /// With <paramref name="reload"/> the cached configurations are dropped first, so they are read again.
        /// </summary>
        public List<TenantConfig> ListTenantConfig(bool reload)
        {
            var result = new List<TenantConfig>();
            foreach (var tenant in ListAllTenants())
            {
                if (reload)
                {
                    RemoveTenantConfig(tenant.Id);
                }
                result.Add(GetTenantConfig(tenant.Id));
            }
            return result;
        }
    }
}

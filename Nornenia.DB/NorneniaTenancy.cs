namespace Nornenia.DB
{
    /// <summary>
    /// Tenancy constants of the Nornenia database. Tenant 0 is the public (SaaS) tenant: its
    /// repositories and hierarchies are shared by all tenants.
    /// </summary>
    public static partial class NorneniaTenancy
    {
        public const int PublicTenantId = 0;
    }
}

using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Archive.Config.Client
{
    /// <summary>A tenant as the admin API's tenant manager lists it (id and customer key).</summary>
    public partial class Tenant
    {
        public int ID { get; set; }

        /// <summary>The customer key of the tenant: its name.</summary>
        public string CustomerId { get; set; }
    }
}

namespace Nornenia.WCF
{
    /// <summary>What a tenant query asks for.</summary>
    public enum TenantInfo
    {
        All = 0
    }

    /// <summary>A query of the admin API: what (Info) and a value.</summary>
    public partial class InfoValueAction
    {
        public int Info { get; set; }
        public object Value { get; set; }
    }

    /// <summary>The failure part of an admin API response.</summary>
    public partial interface IFailedResponse
    {
        int ErrorCode { get; }
        string Text { get; }
    }

    /// <summary>An admin API response: success and data, or the error.</summary>
    public partial class ApiResponse : IFailedResponse
    {
        public bool IsSuccessStatusCode { get; set; }
        public object Data { get; set; }
        public int ErrorCode { get; set; }
        public string Text { get; set; }
    }

    /// <summary>Context of a server-side admin API call (no HTTP session).</summary>
    public partial class SimpleServicesContext
    {
    }

    /// <summary>Thread data of a server-side admin API call.</summary>
    public partial class ThreadData
    {
    }

    /// <summary>The tenants of the installation (user module).</summary>
    public partial class TenantManager
    {
        public ApiResponse GetTenants(InfoValueAction query)
        {
            var tenants = workplace.server.usermodule.UserModule.GetServices().GetAllTenants(null, null)
                .Select(t => new Nornenia.Archive.Config.Client.Tenant { ID = t.Id, CustomerId = t.Name })
                .ToList();
            return new ApiResponse { IsSuccessStatusCode = true, Data = tenants };
        }
    }

    /// <summary>The security API of the admin API: its tenant manager.</summary>
    public partial class SecurityProvider
    {
        public TenantManager TenantManager { get; private set; } = new TenantManager();

        public void SetupSecurityApiManager(SimpleServicesContext context)
        {
            TenantManager = new TenantManager();
        }
    }

    public static partial class SecurityProviderFactory
    {
        public static SecurityProvider Provider { get; } = new SecurityProvider();
    }

    /// <summary>Server-side commands of a tenant (admin API).</summary>
    public partial class CommandService
    {
        private readonly int _tenantId;

        private CommandService(int tenantId)
        {
            _tenantId = tenantId;
        }

        public static CommandService GetComandService(string customerId, int tenantId, SimpleServicesContext context, ThreadData threadData)
        {
            return new CommandService(tenantId);
        }

        /// <summary>The tenant's administrator as a session user (tenant only; no user id).</summary>
        public SessionUserInfo GetAdminUserInfo()
        {
            return new SessionUserInfo { TenantId = _tenantId };
        }
    }
}

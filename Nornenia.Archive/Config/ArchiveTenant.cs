using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Archive
{
    /// <summary>The parameters of a tenant.</summary>
    public partial class TenantParameters : ArchiveParameterSet
    {
        public const int TimeOffsetParameterId = 201;

        public TenantParameters(Func<int> tenantId)
            : base("T", tenantId)
        {
        }

        /// <summary>The tenant's offset from server time in minutes (restore times are given in tenant time).</summary>
        public int TimeOffset
        {
            get { return GetInt(TimeOffsetParameterId); }
            set { Set(TimeOffsetParameterId, value); }
        }
    }

    /// <summary>A tenant (row of IP_TENANTS) and its parameters.</summary>
    public partial class ArchiveTenant
    {
        public ArchiveTenant()
        {
            Parameters = new TenantParameters(() => ID);
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public TenantParameters Parameters { get; }
    }

    /// <summary>The tenants, read from IP_TENANTS.</summary>
    public partial class ArchiveTenantCollection
    {
        /// <summary>The tenant with this id (as text), or null.</summary>
        public ArchiveTenant GetByID(string id)
        {
            if (!int.TryParse(id, out int tenantId))
                return null;
            return ArchiveConfigDb.Rows("SELECT id, name FROM ip_tenants WHERE id = @id", "id", tenantId)
                .Select(r => new ArchiveTenant { ID = ArchiveConfigDb.Int(r, "id"), Name = ArchiveConfigDb.Str(r, "name") })
                .FirstOrDefault();
        }
    }
}

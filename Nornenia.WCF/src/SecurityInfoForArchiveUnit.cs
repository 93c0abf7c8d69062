/*
 * Holds the tenant, archive and archive unit ids of a unit and the repositories that use it, as a
 * data contract.
 */
using System.Runtime.Serialization;
using Nornenia.Common.Admin;

namespace Nornenia.WCF
{
    [DataContract]
    public class SecurityInfoForArchiveUnit
    {
        /// <summary>
        /// With EmitDefaultValue false, zero ids and a null repository array are left out of the
        /// serialized message.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public int TenantId { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public short ArchiveId { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public short ArchiveUnitId { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 5)]
        public RepositoryDTO[] UsedByRepositories { get; set; }
    }
}

/*
 * Defines the data contracts for user, role and tenant listings and for the version-information
 * answer. User listings convert each API user into a flat NorneniaUserInfo holding id, names,
 * e-mail and tenant. Role and tenant responses take their items as they are. Every listing
 * constructor turns a null input into an empty array instead of a null one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Nornenia.API;

namespace Nornenia.WCF
{
    /// <summary>One user of a user listing (the serializable part of <see cref="NorneniaUser"/>).</summary>
    [DataContract]
    public partial class NorneniaUserInfo
    {
        public NorneniaUserInfo()
        {
        }

        /// <summary>
        /// Maps UserID to Id and EmailAddress to Email; the other names match. A null user throws
        /// NullReferenceException.
        /// </summary>
        public NorneniaUserInfo(NorneniaUser user)
        {
            Id = user.UserID;
            Name = user.Name;
            FullName = user.FullName;
            Email = user.EmailAddress;
            TenantId = user.TenantId;
        }

        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string FullName { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public int TenantId { get; set; }
    }

    /// <summary>The users of GetAllUsers and GetUsersForRole.</summary>
    [DataContract]
    public partial class NorneniaUserResponse
    {
        public NorneniaUserResponse()
        {
            Users = new NorneniaUserInfo[0];
        }

        public NorneniaUserResponse(IEnumerable<NorneniaUser> users)
        {
            // Null users are skipped before conversion, because the NorneniaUserInfo constructor
            // dereferences its argument; [a, null, b] gives two entries.
            Users = users == null ? new NorneniaUserInfo[0] : users.Where(u => u != null).Select(u => new NorneniaUserInfo(u)).ToArray();
        }

        [DataMember]
        public NorneniaUserInfo[] Users { get; set; }
    }

    /// <summary>A role: a named set of users of a tenant (table WCF_ROLES, members in WCF_USERROLES).</summary>
    [DataContract]
    public partial class NorneniaRole
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int TenantId { get; set; }
    }

    /// <summary>The roles of GetAllRoles.</summary>
    [DataContract]
    public partial class NorneniaRoleResponse
    {
        public NorneniaRoleResponse()
        {
            Roles = new NorneniaRole[0];
        }

        public NorneniaRoleResponse(IEnumerable<NorneniaRole> roles)
        {
            // Unlike the user listing, null entries are not filtered, so Roles can contain null
            // elements.
            Roles = roles == null ? new NorneniaRole[0] : roles.ToArray();
        }

        [DataMember]
        public NorneniaRole[] Roles { get; set; }
    }

    /// <summary>A tenant (department) of IP_TENANTS.</summary>
    [DataContract]
    public partial class NorneniaTenant
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int Status { get; set; }
    }

    /// <summary>The tenants of GetAllTenants.</summary>
    [DataContract]
    public partial class NorneniaTenantResponse
    {
        public NorneniaTenantResponse()
        {
            Tenants = new NorneniaTenant[0];
        }

        public NorneniaTenantResponse(IEnumerable<NorneniaTenant> tenants)
        {
            // As with roles, a null sequence gives an empty array, but null tenants inside it are
            // copied into the array.
            Tenants = tenants == null ? new NorneniaTenant[0] : tenants.ToArray();
        }

        [DataMember]
        public NorneniaTenant[] Tenants { get; set; }
    }

    /// <summary>Server and database information of GetVersionInformation.</summary>
    [DataContract]
    public partial class NorneniaInformation
    {
        [DataMember] public string ServerVersion { get; set; }
        [DataMember] public string DatabaseVersion { get; set; }
        [DataMember] public string MachineName { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public int TenantId { get; set; }
    }

    /// <summary>The answer of GetVersionInformation.</summary>
    [DataContract]
    public partial class NorneniaResponseDTO
    {
        public NorneniaResponseDTO()
        {
        }

        public NorneniaResponseDTO(NorneniaInformation information)
        {
            // Stored as given; a null argument leaves Information null, as the parameterless
            // constructor does.
            Information = information;
        }

        [DataMember]
        public NorneniaInformation Information { get; set; }
    }
}

/*
 * Group data as sent back to clients, with links serialized under the "$links" key. The explicit
 * operator builds it from GroupDetails, and ToGroupDetails converts it back. The round trip is not
 * exact: a missing tenant returns as 1, and a null GUID returns as an empty GUID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using inPoint.Core.API.Shared;
using Newtonsoft.Json;
using Nornenia.API;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Groups
{
    [System.Diagnostics.DebuggerDisplay("Id: {Id}, Name: {Name}, TenantId: {TenantId}, Email: {Email}")]
    public class GroupResultDTO
    {
        public int Id { get; set; }
        [Required]
        public string Name { get; set; }
        public string DisplayName { get; set; }
        [Required]
        public int TenantId { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string Guid { get; set; }


        [JsonProperty(PropertyName = "$links")]
        public Hateoas[] links { get; set; }

        public static explicit operator GroupResultDTO(GroupDetails ug)
        {
            // A null GUID stays a null string instead of becoming the text of an empty GUID.
            var guid = ug.Guid?.ToString();

            // links is not set here, so it stays null until a caller fills it.
            var result = new GroupResultDTO()
            {
                Id = ug.Id,
                Name = ug.Name,
                DisplayName = ug.DisplayName,
                Email = ug.Email,
                Description = ug.Description,
                Guid = guid,

                TenantId = ug.TenantId ?? 1
            };
            return result;
        }

        public GroupDetails ToGroupDetails()
        {
            // A blank Guid parses to Guid.Empty, as in GroupRequestDTO. So a result built from a
            // GroupDetails whose Guid was null converts back with Guid.Empty, not null. A
            // malformed string throws a FormatException.
            var navGuid = (string.IsNullOrWhiteSpace(Guid) ? System.Guid.Empty : new System.Guid(Guid));

            var result = new GroupDetails()
            {
                Id = Id,
                Name = Name,
                DisplayName = DisplayName,
                Email = Email,
                Description = Description,
                Guid = navGuid,

                TenantId = TenantId
            };

            return result;
        }

        public override string ToString()
        { 
            return string.Format("{0}{1}: {2}, {3}: {4}, {5}: {6}, {7}: {8}, {9}: {10}, {11}: {12}, {13}: {14}",  $"{nameof(GroupResultDTO)}: ", 
                                 nameof(Id), this.Id, nameof(Name), Name.ToStringEx(), nameof(DisplayName), DisplayName.ToStringEx(), nameof(Email), Email.ToStringEx(), nameof(Description), Description.ToStringEx(), nameof(Guid), Guid.ToStringEx(), nameof(TenantId), TenantId);
        }
    }
}

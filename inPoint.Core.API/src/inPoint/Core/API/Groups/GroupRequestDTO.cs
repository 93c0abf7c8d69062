/*
 * Carries the fields a client sends to create or change a group and converts them into a
 * GroupDetails record. The request holds no id, so the caller supplies it when converting.
 * ToString lists every field as name/value pairs for logging.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Nornenia.API;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Groups
{
    [System.Diagnostics.DebuggerDisplay("Id: {Id}, Name: {Name}, TenantId: {TenantId}, Email: {Email}")]
    public class GroupRequestDTO
    {
        [Required]
        public string Name { get; set; }
        public string DisplayName { get; set; }
        [Required]
        public int TenantId { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string Guid { get; set; }

        public GroupDetails ToGroupDetails(int groupId)
        {
            // The property named Guid hides the type, so the type is written as System.Guid. A
            // null, empty or whitespace string gives Guid.Empty rather than null. Any other string
            // that is not a valid GUID makes the constructor throw a FormatException.
            var navGuid = (string.IsNullOrWhiteSpace(Guid) ? System.Guid.Empty : new System.Guid(Guid));

            var result = new GroupDetails()
            {
                Id = groupId,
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
            return string.Format("{0}{1}: {2}, {3}: {4}, {5}: {6}, {7}: {8}, {9}: {10}, {11}: {12}",  $"{nameof(GroupRequestDTO)}: ", 
                                 nameof(Name), Name.ToStringEx(), nameof(DisplayName), DisplayName.ToStringEx(), nameof(Email), Email.ToStringEx(), nameof(Description), Description.ToStringEx(), nameof(Guid), Guid.ToStringEx(), nameof(TenantId), TenantId);
        }
    }
}

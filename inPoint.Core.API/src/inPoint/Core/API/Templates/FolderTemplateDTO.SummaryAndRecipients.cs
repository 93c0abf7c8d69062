using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Templates
{
    public partial class FolderTemplateDTOWithSummary
    {
        /// <summary>Number of the template in its site's list.</summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public int Id { get; set; }

        /// <summary>Work (job) the template belongs to, if any.</summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string workId { get; set; }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public List<MessageRecipientById> CreatedBy { get; set; }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public List<MessageRecipientById> ModifiedBy { get; set; }
    }

    public partial class MessageRecipientByIdDTO
    {
        /// <summary>The recipients of a stored template as the API hands them out (a new list; null stays null).</summary>
        public static List<MessageRecipientById> FromBase(List<MessageRecipientById> recipients)
        {
            return recipients == null ? null : new List<MessageRecipientById>(recipients);
        }

        /// <summary>The recipients of a request as a template stores them (a new list; null stays null).</summary>
        public static List<MessageRecipientById> ToBase(List<MessageRecipientById> recipients)
        {
            return recipients == null ? null : new List<MessageRecipientById>(recipients);
        }
    }
}

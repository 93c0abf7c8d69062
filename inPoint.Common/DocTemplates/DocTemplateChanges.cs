using System;
using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>What a template operation changed; several flags may be set together.</summary>
    [Flags]
    [DataContract]
    public enum DocTemplateChanges
    {
        [EnumMember] None = 0,
        /// <summary>A template entry was created.</summary>
        [EnumMember] Created = 1,
        /// <summary>A template entry was updated.</summary>
        [EnumMember] Updated = 2,
        /// <summary>A template entry was deleted.</summary>
        [EnumMember] Deleted = 4,
        /// <summary>The state (active/inactive) of the item the template points at was changed.</summary>
        [EnumMember] UpdatedDefault = 8,
        /// <summary>After a delete, no status of the template item had to change.</summary>
        [EnumMember] DefaultWasSetToNull = 16,
        /// <summary>The template to update or delete does not exist in the database.</summary>
        [EnumMember] TemplateToUpdateNotFoundInDatabase = 32,
        /// <summary>The template asked for already existed (it had been created before).</summary>
        [EnumMember] WasCreated = 64,
        /// <summary>The template that already existed was brought up to date.</summary>
        [EnumMember] WasUpdated = 128,
    }
}

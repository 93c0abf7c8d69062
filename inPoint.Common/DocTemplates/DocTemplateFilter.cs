using System.Linq;
using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>Which templates a search returns; an unset criterion does not filter.</summary>
    [DataContract]
    public partial class DocTemplateFilter
    {
        [DataMember] public string[] IDs { get; set; }
        [DataMember] public bool? IsDefault { get; set; }
        /// <summary>Only templates for messages (document name ending in "_tmp.msg").</summary>
        [DataMember] public bool? IsMessage { get; set; }
        /// <summary>Regular expressions; a template matches when its name matches one of them.</summary>
        [DataMember] public string[] NamePatterns { get; set; }
        [DataMember] public string TemplatePath { get; set; }

        public bool HasIDs
        {
            get { return IDs != null && IDs.Length > 0; }
        }

        /// <summary>Some id is the id of a database (new-style) template.</summary>
        public bool HasNewIDs
        {
            get { return HasIDs && IDs.Any(DocTemplate.IsNewId); }
        }

        /// <summary>Some id is the id of an old-style template.</summary>
        public bool HasOldIDs
        {
            get { return HasIDs && IDs.Any(DocTemplate.IsOldId); }
        }

        public bool HasNamePatterns
        {
            get { return NamePatterns != null && NamePatterns.Any(p => !string.IsNullOrEmpty(p)); }
        }

        public bool HasTemplatePath
        {
            get { return !string.IsNullOrEmpty(TemplatePath); }
        }
    }
}

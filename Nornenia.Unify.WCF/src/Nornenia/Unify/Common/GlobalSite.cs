using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A global site with its name, repository, members and archive options (UnifyWcf.GlobalSite_Create,
    /// GlobalSite_Modify, GlobalSite_Get).
    /// </summary>
    [DataContract]
    public partial class GlobalSite
    {
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public string Name { get; set; }
        /// <summary>WebDAV name of the repository's site item.</summary>
        [DataMember] public string Repository { get; set; }
        [DataMember] public List<UnifyUser> Users { get; set; }
        [DataMember] public List<UnifyGroup> Groups { get; set; }
        /// <summary>null = the archive's own options.</summary>
        [DataMember] public ServerSettings.ArchiveOptions Options { get; set; }

        public override string ToString()
        {
            return $"ItemUri: {ItemUri}, Name: {Name}, Repository: {Repository}, Users: {Users?.Count}, Groups: {Groups?.Count}, Options: {Options}";
        }
    }
}

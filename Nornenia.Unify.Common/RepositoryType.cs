using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// How a repository stores its documents: in folders of the archive, or as plain files whose
    /// file name is the document name (the WebDAV name of a file-repository document is its file name).
    /// The numbers follow HierarchyCommon.RepositoryObjectType where the kinds meet (Folder = 1).
    /// </summary>
    [DataContract]
    public enum RepositoryType
    {
        [EnumMember] NotSet = 0,
        [EnumMember] Folder = 1,
        [EnumMember] Document = 3,
        [EnumMember] File = 10,
        // Lookup repositories of NorneniaWCF (own number).
        [EnumMember] Lookup = 9
    }
}

using System.Runtime.Serialization;

namespace Nornenia.Archive
{
    /// <summary>A storage scheme available in an archive unit.</summary>
    [DataContract]
    public partial class StorageSchemeInfo
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}

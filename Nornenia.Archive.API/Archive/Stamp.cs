using System.Runtime.Serialization;

namespace Nornenia.Archive
{
    /// <summary>An annotation stamp that can be put on documents of an archive unit.</summary>
    [DataContract]
    public partial class Stamp
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}

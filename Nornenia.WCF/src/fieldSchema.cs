using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>
    /// One field of a relation between two lookup repositories (NorneniaWCF:
    /// GetLookupRepositoryRelations).
    /// </summary>
    [DataContract]
    public partial class fieldSchema
    {
        [DataMember]
        public string SourceColumn { get; set; }

        [DataMember]
        public string TargetColumn { get; set; }
    }
}

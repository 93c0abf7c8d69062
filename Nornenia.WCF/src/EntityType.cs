using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>
    /// An entity type (document class) that can be assigned to the items of a hierarchy
    /// (NorneniaWCF: GetEntityTypes, SetEntityType, GetRepositoryEntities).
    /// </summary>
    [DataContract]
    public partial class EntityType
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}

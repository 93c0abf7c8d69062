using System.Runtime.Serialization;

namespace inPoint.Common
{
    /// <summary>
    /// Answer of a name check for a new or renamed item (document, element, share): the name to use
    /// when the asked one is taken or too long (null when it can be used as it is), and the item
    /// reference of the existing item that holds the asked name (null when none does).
    /// Replaces Nornenia.API.NameUniqueResult.
    /// </summary>
    [DataContract]
    public partial class NameUnique
    {
        [DataMember]
        public string RecommendedName { get; set; }

        [DataMember]
        public string FoundItemUri { get; set; }
    }
}

using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Value of a Result search attribute (radio choice, SearchAttributeType.Result): records
    /// (documents) or messages (elements). The Unify service's SearchManager turns it into a document or element filter.
    /// </summary>
    [DataContract]
    public enum ResultType
    {
        [EnumMember] Records = 0,
        [EnumMember] Messages = 1,
    }
}

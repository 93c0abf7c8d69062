using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// Kind of a template processing message. Scriban's ParserMessageType is mapped by member name,
    /// so <see cref="Error"/> and <see cref="Warning"/> keep Scriban's names.
    /// </summary>
    [DataContract]
    public enum ParserMessageType
    {
        [EnumMember] Error = 0,
        [EnumMember] Warning = 1,
        [EnumMember] Info = 2,
    }
}

using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>Short form of an element format for choosing one: id, caption and the element kind it is for.</summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ElementFormatInfoWithCount))]
    public partial class ElementFormatInfo
    {
        [DataMember] public int FormatId { get; set; }
        [DataMember] public string Caption { get; set; }
        [DataMember] public ElementType ElementType { get; set; }

        public override string ToString()
        {
            return string.Format("ElementFormatInfo {0} {1} ({2})", FormatId, Caption, ElementType);
        }
    }
}

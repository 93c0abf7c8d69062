using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary><see cref="ElementFormatInfo"/> with the number of elements that use the format.</summary>
    [Serializable]
    [DataContract]
    public partial class ElementFormatInfoWithCount : ElementFormatInfo
    {
        [DataMember] public int Count { get; set; }
    }
}

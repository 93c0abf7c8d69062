using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>Text extra field (TextExField0..) of a hierarchy element or document.</summary>
    [Serializable]
    [DataContract]
    public partial class TextExtraField : HierarchyItemExtraField
    {
        [DataMember]
        public string Value { get; set; }

        public override object GetValue()
        {
            return Value;
        }
    }
}

using System.Runtime.Serialization;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    /// <summary>The tooltip of an item (GetToolTipData): its name field, breadcrumb and the fields shown.</summary>
    [DataContract]
    public class ToolTipData
    {
        [DataMember] public ToolTipField Name { get; set; }
        [DataMember] public string Breadcrumb { get; set; }
        [DataMember] public ToolTipField[] Fields { get; set; }

        public override string ToString()
        {
            return (Name?.Value ?? "") + " (" + Breadcrumb + ", " + (Fields?.Length ?? 0) + " fields)";
        }
    }

    /// <summary>One field of a tooltip: its id and name, the caption to show and the value as text.</summary>
    [DataContract]
    public class ToolTipField
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Caption { get; set; }
        [DataMember] public TypeEnum FieldType { get; set; }
        [DataMember] public string Value { get; set; }

        public override string ToString()
        {
            return Caption + "=" + Value;
        }
    }
}

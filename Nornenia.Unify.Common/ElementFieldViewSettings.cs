using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>View settings of one ElementField in an element format.</summary>
    [Serializable]
    [DataContract]
    public partial class ElementFieldViewSettings : FieldViewSettings
    {
        [DataMember] public ElementField Field { get; set; }

        public override int Id => (int)Field;
        [DataMember] public ElementVisibility Visibility { get; set; }

        /// <summary>Default settings of a field: names from the field, type from HierarchyElement.Type.</summary>
        public static ElementFieldViewSettings CreateDefault(ElementField field)
        {
            string column = HierarchyElement.ColumnName(field);
            return new ElementFieldViewSettings
            {
                Field = field,
                CommonName = column,
                ColumnName = column,
                Name = column,
                Caption = field.ToString(),
                FieldType = HierarchyElement.Type(field),
            };
        }
    }
}

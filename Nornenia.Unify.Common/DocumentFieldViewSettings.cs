using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>View settings of one DocumentField in an element format.</summary>
    [Serializable]
    [DataContract]
    public partial class DocumentFieldViewSettings : FieldViewSettings
    {
        [DataMember] public DocumentField Field { get; set; }

        public override int Id => (int)Field;
        [DataMember] public DocumentVisibility Visibility { get; set; }

        /// <summary>Default settings of a field: names from the field, type from HierarchyDocument.Type.</summary>
        public static DocumentFieldViewSettings CreateDefault(DocumentField field)
        {
            string column = HierarchyDocument.ColumnName(field);
            return new DocumentFieldViewSettings
            {
                Field = field,
                CommonName = column,
                ColumnName = column,
                Name = column,
                Caption = field.ToString(),
                FieldType = HierarchyDocument.Type(field),
            };
        }
    }
}

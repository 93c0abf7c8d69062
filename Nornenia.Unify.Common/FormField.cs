using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A search form field of IUnifyWcf.GetFormFields: one common field name with its caption and
    /// the description of the field in every element format (and the mail fields) that has it.
    /// </summary>
    [DataContract]
    public partial class FormField
    {
        public FormField()
        {
        }

        public FormField(string caption, string fieldCommonName)
        {
            Caption = caption;
            FieldCommonName = fieldCommonName;
        }

        [DataMember] public string Caption { get; set; }
        [DataMember] public string FieldCommonName { get; set; }
        [DataMember] public List<ElementFormatFieldDescription> FieldDescriptions { get; set; } = new List<ElementFormatFieldDescription>();

        public override string ToString()
        {
            return $"FieldCommonName={FieldCommonName}, Caption={Caption}, FieldDescriptions={FieldDescriptions?.Count}";
        }
    }

    /// <summary>How one element format (id -1: the mail fields) describes a form field.</summary>
    [DataContract]
    public partial class ElementFormatFieldDescription
    {
        [DataMember] public int ElementFormatID { get; set; }
        [DataMember] public string ElementFormatCaption { get; set; }
        [DataMember] public TypeEnum FieldType { get; set; }
        [DataMember] public CustomFormats Format { get; set; }
        [DataMember] public int LocalizationID { get; set; }

        public override string ToString()
        {
            return $"ElementFormatID={ElementFormatID}, ElementFormatCaption={ElementFormatCaption}, FieldType={FieldType}, Format={Format}, LocalizationID={LocalizationID}";
        }
    }
}

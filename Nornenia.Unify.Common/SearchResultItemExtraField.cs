using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// One extra value of a search hit: which element, document or mail field it is (at most one of the
    /// three is set; values the index holds without a field have only a caption), its caption, display
    /// format and value.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class SearchResultItemExtraField
    {
        [DataMember] public ElementField? ElementField { get; set; }
        [DataMember] public DocumentField? DocumentField { get; set; }
        [DataMember] public MailField? MailField { get; set; }
        [DataMember] public string Caption { get; set; }
        [DataMember] public string CommonName { get; set; }
        [DataMember] public CustomFormats Format { get; set; }
        [DataMember] public object Value { get; set; }

        private string name;

        /// <summary>Name of the value (index name); <see cref="CommonName"/> unless set.</summary>
        [DataMember] public string Name { get => name ?? CommonName; set => name = value; }

        /// <summary>The format field settings the value was described from (empty until <see cref="SetFieldsFromViewSettings"/>).</summary>
        [DataMember] public FieldItem Item { get; set; } = new FieldItem();

        /// <summary>The field settings behind an extra value: exactly one of the three is set once described.</summary>
        [Serializable]
        [DataContract]
        public partial class FieldItem
        {
            [DataMember] public ElementFieldViewSettings ElementFieldViewSettings { get; set; }
            [DataMember] public DocumentFieldViewSettings DocumentFieldViewSettings { get; set; }
            [DataMember] public MailFieldViewSettings MailFieldViewSettings { get; set; }

            /// <summary>Column name of whichever settings are set (null when none).</summary>
            [IgnoreDataMember]
            public string ColumnName => ((FieldViewSettings)ElementFieldViewSettings ?? (FieldViewSettings)DocumentFieldViewSettings ?? MailFieldViewSettings)?.ColumnName;
        }

        /// <summary>Takes field, caption, common name, display format and the settings themselves (<see cref="Item"/>) from the format's field settings.</summary>
        public void SetFieldsFromViewSettings(FieldViewSettings settings)
        {
            if (settings == null)
                return;
            Caption = settings.Caption;
            CommonName = settings.CommonName;
            Format = settings.Format;
            Item = new FieldItem();
            if (settings is ElementFieldViewSettings element)
            {
                ElementField = element.Field;
                Item.ElementFieldViewSettings = element;
            }
            else if (settings is DocumentFieldViewSettings document)
            {
                DocumentField = document.Field;
                Item.DocumentFieldViewSettings = document;
            }
            else if (settings is MailFieldViewSettings mail)
            {
                MailField = mail.Field;
                Item.MailFieldViewSettings = mail;
            }
        }

        public override string ToString()
        {
            object field = (object)ElementField ?? (object)DocumentField ?? MailField;
            return string.Format("{0} ({1}): {2}", field ?? (object)CommonName, Caption, Value);
        }
    }
}

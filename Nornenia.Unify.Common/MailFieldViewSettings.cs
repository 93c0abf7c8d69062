using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// View settings of one field of archived mails. Mails have no element format of their own: they use
    /// the fixed settings of <see cref="GetDefaultMailViewSettings"/> under the format id
    /// <see cref="MailFormatId"/>.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class MailFieldViewSettings : FieldViewSettings
    {
        /// <summary>Format id under which search hits of mails are reported.</summary>
        public const int MailFormatId = -2;

        [DataMember] public MailField Field { get; set; }

        public override int Id => (int)Field;

        /// <summary>Name of the field in the mail index; the column name unless set.</summary>
        [DataMember] public string TechnicalName { get => technicalName ?? ColumnName; set => technicalName = value; }
        private string technicalName;
        /// <summary>Search category (attribute name) the field answers to; null for none.</summary>
        [DataMember] public string Category { get; set; }
        /// <summary>True when the field takes part in every category search.</summary>
        [DataMember] public bool IsCategory { get; set; }

        /// <summary>Data type of a mail field: the dates DateTime, size and time zone corrections Integer, the rest String.</summary>
        public static TypeEnum Type(MailField field)
        {
            switch (field)
            {
                case MailField.MailCheckInDate:
                case MailField.MailDocCreateDate:
                case MailField.CheckInDate:
                case MailField.DateSent:
                case MailField.Mail_MailCreationDate:
                    return TypeEnum.DateTime;
                case MailField.Size:
                case MailField.TimeZoneCorrHourMin:
                case MailField.TimeZoneCorrHourMax:
                    return TypeEnum.Integer;
                case MailField.SenderAddress:
                case MailField.RecipienAddress:
                case MailField.CopyRecipienAddress:
                case MailField.BlindRecipienAddress:
                    return TypeEnum.Email;
                default:
                    return TypeEnum.String;
            }
        }

        /// <summary>
        /// Settings for every mail field (each field value once, the "no field" value left out), in enum
        /// order; all are search fields, the body fields are hidden from the detail view.
        /// </summary>
        public static List<MailFieldViewSettings> GetDefaultMailViewSettings()
        {
            return Enum.GetValues(typeof(MailField)).Cast<MailField>().Where(f => f != MailField.None).Distinct()
                .Select((f, i) =>
                {
                    string column = MailBoxDocument.ColumnName(f);
                    return new MailFieldViewSettings
                    {
                        Field = f,
                        CommonName = column,
                        ColumnName = column,
                        Name = column,
                        Caption = f.ToString(),
                        FieldType = Type(f),
                        Format = Type(f) == TypeEnum.DateTime ? CustomFormats.DateWithTime : CustomFormats.None,
                        IsSearchField = true,
                        Visible = f != MailField.BodyHtml && f != MailField.BodyPlainText,
                        ReadOnly = true,
                        Order = i,
                        SortPosition = i,
                    };
                }).ToList();
        }
    }
}

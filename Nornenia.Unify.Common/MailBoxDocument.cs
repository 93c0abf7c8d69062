/*
 * Holds one archived mail with its stored properties and gives uniform access to them by
 * MailField. The indexer routes nine fields to eight typed properties, converting written values
 * through HierarchyFieldValues.ConvertTo, and keeps any other field unconverted in OtherValues.
 * ColumnName gives the archive property name for a field from a fixed table or, failing that, from
 * the field's name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// An archived mail of a mailbox hierarchy, with the mail properties the archive stores
    /// (Mail_Subject, Mail_FROM, Mail_TO, Mail_CC, Mail_BCC, Mail_ReceivedDate ...). The indexer reads and
    /// writes a <see cref="MailField"/>: Title/Subject = Mail_Subject, SenderAddress = Mail_FROM,
    /// RecipienAddress = Mail_TO, CopyRecipienAddress = Mail_CC, BlindRecipienAddress = Mail_BCC,
    /// DateSent = Mail_ReceivedDate, Name = DocName, Size = FileSize; other fields are kept aside.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class MailBoxDocument
    {
        [DataMember] public string ItemURI { get; set; }
        [DataMember] public string ArchiveID { get; set; }
        [DataMember] public string DocName { get; set; }
        [DataMember] public string WebDavName { get; set; }
        [DataMember] public long FileSize { get; set; }
        [DataMember] public int Version { get; set; }
        [DataMember] public int AttachmentCount { get; set; }
        [DataMember] public DateTime? ModifiedDate { get; set; }
        [DataMember] public ItemStatuses ItemStatus { get; set; }
        [DataMember] public List<string> CustomStatus { get; set; }
        [DataMember] public string Mail_Subject { get; set; }
        [DataMember] public string Mail_FROM { get; set; }
        [DataMember] public string Mail_TO { get; set; }
        [DataMember] public string Mail_CC { get; set; }
        [DataMember] public string Mail_BCC { get; set; }
        [DataMember] public DateTime? Mail_ReceivedDate { get; set; }

        /// <summary>Values of mail fields that have no property.</summary>
        [DataMember] public Dictionary<MailField, object> OtherValues { get; set; } = new Dictionary<MailField, object>();

        /// <summary>
        /// Title and Subject share Mail_Subject. Size names Content_Pdf_BytesInContent here
        /// although the indexer reads and writes FileSize for it, so column names and indexer
        /// properties do not match one to one.
        /// </summary>
        private static readonly Dictionary<MailField, string> Columns = new Dictionary<MailField, string>
        {
            { MailField.Title, "Mail_Subject" }, { MailField.Subject, "Mail_Subject" }, { MailField.SenderAddress, "Mail_FROM" },
            { MailField.RecipienAddress, "Mail_TO" }, { MailField.CopyRecipienAddress, "Mail_CC" },
            { MailField.BlindRecipienAddress, "Mail_BCC" }, { MailField.DateSent, "Mail_ReceivedDate" },
            { MailField.Name, "DocName" }, { MailField.Size, "Content_Pdf_BytesInContent" }, { MailField.Mail_MailCreationDate, "Mail_MailCreationDate" },
        };

        /// <summary>Archive property name of a mail field ("Mail_" and the field name unless listed above).</summary>
        public static string ColumnName(MailField field)
        {
            // A field missing from the table takes the enum's name after Mail_, so a field X gives
            // Mail_X. Mail_MailCreationDate is listed so that it stays Mail_MailCreationDate
            // rather than becoming Mail_Mail_MailCreationDate.
            return Columns.TryGetValue(field, out string column) ? column : "Mail_" + field;
        }

        /// <summary>
        /// Title and Subject read and write the same property, so setting Title changes what
        /// Subject returns.
        /// </summary>
        public object this[MailField field]
        {
            get
            {
                switch (field)
                {
                    case MailField.Title:
                    case MailField.Subject: return Mail_Subject;
                    case MailField.SenderAddress: return Mail_FROM;
                    case MailField.RecipienAddress: return Mail_TO;
                    case MailField.CopyRecipienAddress: return Mail_CC;
                    case MailField.BlindRecipienAddress: return Mail_BCC;
                    // Returns the boxed DateTime?, so an unset date reads as null.
                    case MailField.DateSent: return Mail_ReceivedDate;
                    case MailField.Name: return DocName;
                    case MailField.Size: return FileSize;
                    default:
                        // An absent key and a null OtherValues both read as null, the same as a
                        // stored null.
                        return OtherValues != null && OtherValues.TryGetValue(field, out object value) ? value : null;
                }
            }
            set
            {
                switch (field)
                {
                    case MailField.Title:
                    // Each string cast needs ConvertTo to return a string or null; any other type
                    // throws InvalidCastException.
                    case MailField.Subject: Mail_Subject = (string)HierarchyFieldValues.ConvertTo(value, typeof(string)); break;
                    case MailField.SenderAddress: Mail_FROM = (string)HierarchyFieldValues.ConvertTo(value, typeof(string)); break;
                    case MailField.RecipienAddress: Mail_TO = (string)HierarchyFieldValues.ConvertTo(value, typeof(string)); break;
                    case MailField.CopyRecipienAddress: Mail_CC = (string)HierarchyFieldValues.ConvertTo(value, typeof(string)); break;
                    case MailField.BlindRecipienAddress: Mail_BCC = (string)HierarchyFieldValues.ConvertTo(value, typeof(string)); break;
                    case MailField.DateSent: Mail_ReceivedDate = (DateTime?)HierarchyFieldValues.ConvertTo(value, typeof(DateTime?)); break;
                    case MailField.Name: DocName = (string)HierarchyFieldValues.ConvertTo(value, typeof(string)); break;
                    // Unboxing to long needs a boxed long back; a null result throws
                    // NullReferenceException.
                    case MailField.Size: FileSize = (long)HierarchyFieldValues.ConvertTo(value, typeof(long)); break;
                    default:
                        // DataContractSerializer does not run constructors or property
                        // initializers, so a deserialized object whose payload lacks OtherValues
                        // has null here.
                        if (OtherValues == null)
                            OtherValues = new Dictionary<MailField, object>();
                        // The value is stored unconverted and replaces any earlier value for the
                        // field.
                        OtherValues[field] = value;
                        break;
                }
            }
        }

        public override string ToString()
        {
            // A null subject or address prints as empty text.
            return string.Format("MailBoxDocument {0} ({1}), From: {2}, To: {3}", Mail_Subject, ItemURI, Mail_FROM, Mail_TO);
        }
    }
}

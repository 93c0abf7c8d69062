using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>One hit of a search: the item, its title, format, kind, breadcrumb, highlight and the extra field values.</summary>
    [Serializable]
    [DataContract]
    public partial class SearchResultItem
    {
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string Author { get; set; }
        [DataMember] public string FileExtension { get; set; }
        [DataMember] public int FormatId { get; set; }
        /// <summary>Kind of the element; null for hits that are no hierarchy element (documents, mails).</summary>
        [DataMember] public ElementType? ElementType { get; set; }
        [DataMember] public DateTime ModifiedDate { get; set; }
        [DataMember] public string Breadcrumb { get; set; }
        [DataMember] public string Highlight { get; set; }
        [DataMember] public List<SearchResultItemExtraField> ExtraFields { get; set; } = new List<SearchResultItemExtraField>();

        /// <summary>The extra value of an element field, or null.</summary>
        public SearchResultItemExtraField GetExtraField(ElementField field)
        {
            return ExtraFields?.FirstOrDefault(f => f.ElementField == field);
        }

        /// <summary>The extra value of a document field, or null.</summary>
        public SearchResultItemExtraField GetExtraField(DocumentField field)
        {
            return ExtraFields?.FirstOrDefault(f => f.DocumentField == field);
        }

        /// <summary>The extra value of a mail field, or null.</summary>
        public SearchResultItemExtraField GetExtraField(MailField field)
        {
            return ExtraFields?.FirstOrDefault(f => f.MailField == field);
        }

        public override string ToString()
        {
            return string.Format("SearchResultItem {0} ({1}), FormatId: {2}, ExtraFields: {3}", Title, ItemUri, FormatId, ExtraFields == null ? 0 : ExtraFields.Count);
        }
    }
}

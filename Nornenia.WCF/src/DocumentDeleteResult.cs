/*
 * Reports the outcome of a document delete as a serializable list of per-item entries, each with
 * an item URI and a WebDAV name. The subclass of an entry says whether the item was deleted,
 * purged or could not be purged; a failed purge also carries ProtectedUntil.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
#pragma warning disable IDE1006
#pragma warning disable CS1591 // Fehlende XML-Kommentare für öffentlich sichtbaren Typ oder Element
#pragma warning disable IDE0079 // Unnötige Unterdrückung entfernen

namespace Nornenia.WCF
{
    /// <summary>
    /// KnownType lets the data contract serializer send the three subclasses through the
    /// List&lt;BaseItem&gt; property.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DeletedItem))]
    [KnownType(typeof(PurgedItem))]
    [KnownType(typeof(FailedPurgedItem))]
    public class DocumentDeleteResult
    {
        [DataMember]
        public List<BaseItem> Items { get; set; }

        [DataContract]
        public class BaseItem
        {
            [DataMember]
            public string ItemUri { get; set; }

            [DataMember]
            public string WebDavName { get; set; }
        }

        [DataContract]
        public class DeletedItem : BaseItem
        {
        }

        [DataContract]
        public class PurgedItem : BaseItem
        {
        }

        [DataContract]
        public class FailedPurgedItem : BaseItem
        {
            [DataMember]
            public DateTime ProtectedUntil { get; set; }
        }
    }
}

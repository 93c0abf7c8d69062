using System;
using System.Runtime.Serialization;
using Nornenia.Archive;

namespace Nornenia.API
{
    /// <summary>
    /// One logically deleted item of an archive (an entry of the recycle bin): the document (Eid) or
    /// folder item (ItemUri only) with the user who deleted it and when. A deletion date of 1900-01-01
    /// marks an item already released for definite deletion.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class RecycleBinEntry
    {
        /// <summary>Id of the entry in the archive's recycle bin; entries are equal when their ids are.</summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>The deleted document, or null for a deleted folder item.</summary>
        [DataMember]
        public EID Eid { get; set; }

        /// <summary>The document id in text form (empty for a folder item).</summary>
        [DataMember]
        public string TextEid { get; set; }

        /// <summary>The item uri (short text form) the item had before it was deleted.</summary>
        [DataMember]
        public string ItemUri { get; set; }

        /// <summary>Display name of the item.</summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>Names of the path of the item, from the hierarchy down to the item itself.</summary>
        [DataMember]
        public string[] Breadcrumb { get; set; }

        /// <summary>Id of the user who deleted the item.</summary>
        [DataMember]
        public int UserId { get; set; }

        /// <summary>Name of the user who deleted the item.</summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>When the item was deleted (or is scheduled to be removed for good).</summary>
        [DataMember]
        public DateTime DeletionDate { get; set; }

        public override string ToString()
        {
            return Id + " " + (TextEid ?? ItemUri) + " " + Name;
        }
    }
}

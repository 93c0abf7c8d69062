using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// One comment (note) on an item or an answer to another comment. The lower-case member names are
    /// the JSON names the notes are stored and sent with (see Nornenia.API.ItemNotes).
    /// parent_id 0 means the comment belongs to the item itself.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class UserNote
    {
        [DataMember]
        public int comment_id { get; set; }

        [DataMember]
        public int parent_id { get; set; }

        [DataMember]
        public string text { get; set; }

        /// <summary>Kind of the note, as chosen by the client.</summary>
        [DataMember]
        public string type { get; set; }

        /// <summary>Text format of <see cref="text"/> (e.g. plain or html), as chosen by the client.</summary>
        [DataMember]
        public string format { get; set; }

        /// <summary>Free client data kept with the note.</summary>
        [DataMember]
        public string extras { get; set; }

        [DataMember]
        public int created_by { get; set; }

        [DataMember]
        public string fullname { get; set; }

        [DataMember]
        public DateTime posted_date { get; set; }

        [DataMember]
        public DateTime modified_date { get; set; }

        /// <summary>Answers to this note, oldest first; may be null after deserialization.</summary>
        [DataMember]
        public List<UserNote> childrens { get; set; }

        public override string ToString()
        {
            return "comment_id: " + comment_id + ", parent_id: " + parent_id + ", created_by: " + created_by
                + ", type: " + type + ", text: " + text + ", childrens: " + (childrens == null ? 0 : childrens.Count);
        }
    }
}

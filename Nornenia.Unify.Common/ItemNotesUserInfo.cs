using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// The "user" part of the notes of an item: who last changed the notes, and what the current user
    /// may do with them. JSON example:
    /// {"modified_date":"2015-06-10T17:40:33.29","modified_by":1,"created_date":"2000-01-01T00:00:00","created_by":0}
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class ItemNotesUserInfo
    {
        [DataMember]
        public int user_id { get; set; }

        [DataMember]
        public string fullname { get; set; }

        [DataMember]
        public bool is_logged_in { get; set; }

        [DataMember]
        public bool is_add_allowed { get; set; }

        [DataMember]
        public bool is_edit_allowed { get; set; }

        [DataMember]
        public DateTime modified_date { get; set; }

        [DataMember]
        public int modified_by { get; set; }

        [DataMember]
        public DateTime created_date { get; set; }

        [DataMember]
        public int created_by { get; set; }

        public override string ToString()
        {
            return "user_id: " + user_id + ", fullname: " + fullname + ", modified_by: " + modified_by + ", modified_date: " + modified_date;
        }
    }
}

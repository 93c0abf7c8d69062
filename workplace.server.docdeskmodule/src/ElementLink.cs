/*
 * Serializable data-contract record for a link to an element: its item and link type, name, URL,
 * creator and creation time, validity window from Start to Expiration, ACL id, and the desk user
 * and desk group it belongs to. Every property is a plain auto-property marked DataMember, so all
 * of them are carried when the object is serialized.
 */
using System;
using Nornenia.Archive.API;
using System.Runtime.Serialization;

namespace workplace.server.docdeskmodule
{
    [Serializable]
    [DataContract]
    public partial class ElementLink
    {
        public ElementLink()
        {
        }

        [DataMember]
        public LinkItemType LinkItemType
        {
            get;
            set;
        }

        [DataMember]
        public LinkType LinkType
        {
            get;
            set;
        }

        [DataMember]
        public DateTime CreatedOn
        {
            get;
            set;
        }

        [DataMember]
        public int ID
        {
            get;
            set;
        }

        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public string Url
        {
            get;
            set;
        }

        [DataMember]
        public int CreatorID
        {
            get;
            set;
        }

        [DataMember]
        public DateTime Start
        {
            get;
            set;
        }

        [DataMember]
        public DateTime Expiration
        {
            get; 
            set;
        }

        [DataMember]
        public int AclID
        {
            get;
            set;
        }

        [DataMember]
        public int DeskUserID
        {
            get;
            set;
        }

        [DataMember]
        public int DeskGroupID
        {
            get;
            set;
        }

        /// <summary>
        /// Shows the link by its name alone, so the result is null while Name is unset.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}

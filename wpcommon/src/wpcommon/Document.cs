/*
 * Document holds one document's name, content count, identifiers and checkout state as public
 * fields. DocumentCollection is an ArrayList whose indexer casts elements back to Document.
 */
using System;
using System.Collections;

namespace wpcommon
{

    [Serializable]
    public struct Document
    {
        public string name;
        public int contentcount;
        public string eid;
        public string uri;
        public bool checkedout;
        public string checkoutuserid;
        public string checkoutmachine;
        public wpcommon.EidUri eiduri()
        {
            return new wpcommon.EidUri(eid, uri);
        }

    }

    [Serializable]
    public class DocumentCollection:ArrayList
    {
        public DocumentCollection()
        {
        }

        /// <summary>
        /// Because Document is a struct, the getter unboxes a copy, so changing its fields does not
        /// alter the stored element. Assign it back through the setter instead.
        /// </summary>
        public new Document this[int index] 
        {
            get { 
                return (Document)base[index]; 
            }
            set { 
                base[index] = value; 
            }
        }

    }

}

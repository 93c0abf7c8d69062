/*
 * DraftCollection is an ArrayList of Draft objects with a typed indexer and an Eids view listing
 * each draft's eid in list order.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Nornenia;

namespace wpcommon
{
    [Serializable]
    public class DraftCollection:ArrayList
    {
        public DraftCollection()
        {
        }

        public new Draft this[int index] 
        {
            get { 
                return (Draft)base[index]; 
            }
            set { 
                base[index] = value; 
            }
        }

        /// <summary>
        /// Builds a fresh StringCollection on each read. An element that is not a Draft makes the
        /// foreach cast throw.
        /// </summary>
        public StringCollection Eids
        {
            get {
                StringCollection coll = new StringCollection();
                foreach (Draft doc in this) {
                    coll.Add(doc.eid);
                }
                return coll;
            }
        }
        

    }
}

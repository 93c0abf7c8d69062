/*
 * Non-generic ArrayList with an indexer that casts each element to ItemColumn2. Adding another
 * type succeeds, but reading that element back through this indexer throws InvalidCastException.
 */
using System;
using System.Collections;

namespace SearchBoxCommon
{
    [Serializable]
    public class ItemColumns : ArrayList
    {

        public ItemColumns()
        {
        }

        // typed accessor
        public ItemColumn2 this[int index]
        {
            get
            {
                return (ItemColumn2)base[index];
            }
            set
            {
                base[index] = value;
            }

        }
    }
}

/*
 * Non-generic ArrayList with an indexer that casts each element to GridColumn2. Adding another
 * type succeeds, but reading that element back through this indexer throws InvalidCastException.
 */
using System;
using System.Collections;

namespace SearchBoxCommon
{
    [Serializable]
    public class GridColumns : ArrayList
    {

        public GridColumns()
        {

        }

        // Typed accessor
        public GridColumn2 this[int index]
        {
            get
            {
                return (GridColumn2)base[index];
            }
            set
            {
                base[index] = value;
            }

        }
    }
}

/*
 * Serializable, strongly typed list of ItemColumn3 that adds no members of its own.
 */
using System;
using System.Collections.Generic;


namespace SearchBoxCommon
{
    [Serializable]
    public class ItemColumns3 : List<ItemColumn3>
    {
    }
}

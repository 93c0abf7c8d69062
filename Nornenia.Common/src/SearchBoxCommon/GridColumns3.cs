/*
 * Serializable, strongly typed list of GridColumn3 that adds no members of its own.
 */
using System;
using System.Collections.Generic;


namespace SearchBoxCommon
{
    [Serializable]
    public class GridColumns3 : List<GridColumn3>
    {
    }
}

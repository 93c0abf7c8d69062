/*
 * A serializable list of hierarchy levels with no added members.
 */
using System;
using System.Collections.Generic;

namespace HierarchyModule
{
    [Serializable()]
    public class HierarchyLevelList : List<HierarchyLevel>
    {
    }
}

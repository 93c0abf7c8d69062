using System;
using System.Collections.Generic;

namespace workplace.TreeNode
{
    /// <summary>
    /// The kids of a tree node, in display order.
    /// </summary>
    [Serializable]
    public partial class TreeNodeCollection : List<UserTreeNode>
    {
    }
}

using System;

namespace workplace
{
    /// <summary>
    /// A node of the workplace navigation tree: its data and its child nodes.
    /// </summary>
    [Serializable]
    public partial class UserTreeNode
    {
        public UserTreeNode()
        {
            kids = new TreeNode.TreeNodeCollection();
        }

        public UserTreeNode(UserNodeData data) : this()
        {
            this.data = data;
        }

        public UserNodeData data;

        public TreeNode.TreeNodeCollection kids;

        /// <summary>Adds a child node and returns it.</summary>
        public UserTreeNode Add(UserTreeNode kid)
        {
            kids.Add(kid);
            return kid;
        }
    }
}

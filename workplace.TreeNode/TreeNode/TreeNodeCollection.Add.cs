namespace workplace.TreeNode
{
    public partial class TreeNodeCollection
    {
        /// <summary>
        /// Adds the node at the end and returns its index, as the module code expects of a collection's Add
        /// (e.g. workplace.server.docdeskmodule.DocDeskModule.getkids keeps the index of a kid).
        /// </summary>
        public new int Add(UserTreeNode node)
        {
            base.Add(node);
            return Count - 1;
        }
    }
}

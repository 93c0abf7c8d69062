namespace workplace
{
    public partial class UserNodeData
    {
        /// <summary>True once the node's children have been fetched (the user module sets it on its root node).</summary>
        public bool fetched;
    }
}

namespace workplace.AccessControlModule
{
    using System.Collections.Specialized;

    /// <summary>
    /// The IModuleModel members getkids (by description id), dependentmodules and logoff.
    /// The ACL module shows no tree below its root node and keeps no state per session.
    /// </summary>
    public partial class AccessControlModule
    {
        /// <summary>No tree below the root node: an empty collection for every description id and key.</summary>
        public TreeNode.TreeNodeCollection getkids(Nornenia.API.NorneniaUserId norneniaUserId, string sessionId, string descid, string key)
        {
            return new TreeNode.TreeNodeCollection();
        }

        /// <summary>The module needs no other module to be loaded first.</summary>
        public StringCollection dependentmodules()
        {
            return new StringCollection();
        }

        /// <summary>Nothing is kept per session in memory, so nothing to release.</summary>
        public void logoff(Nornenia.API.NorneniaUserId norneniaUserId, string sessionId)
        {
        }
    }
}

using System.Collections;

namespace workplace.searchenginemodule
{
    /// <summary>
    /// The caches that every Searcher shares through SearchEngineModule.searchCache, with the
    /// member names and collection types the Searcher uses
    /// (Contains, indexer, Remove, Count on the tables; Add/RemoveAt on the LRU list of ACL keys).
    /// The tables are synchronized for writers; readers check and read without a lock, as the callers do.
    /// </summary>
    public partial class SearchCache
    {
        /// <summary>ACL read-rule restriction per user/repository/search-term key (Searcher.GetAclRuleRestrictionCached).</summary>
        public readonly Hashtable aclReadRuleRestr = Hashtable.Synchronized(new Hashtable());
        /// <summary>ACL name assigned with the restriction, same keys as aclReadRuleRestr.</summary>
        public readonly Hashtable assignedacl = Hashtable.Synchronized(new Hashtable());
        /// <summary>Keys of aclReadRuleRestr, oldest first, to drop the oldest entry over the cache limit.</summary>
        public readonly ArrayList aclReadRuleRestrLRU = ArrayList.Synchronized(new ArrayList());

        /// <summary>Repository per repository id.</summary>
        public readonly Hashtable repositories = Hashtable.Synchronized(new Hashtable());
        /// <summary>Associated repository field list per primary key (as string).</summary>
        public readonly Hashtable assocRepFieldList = Hashtable.Synchronized(new Hashtable());
        /// <summary>Repository field per table name/column id key.</summary>
        public readonly Hashtable repositoryFields = Hashtable.Synchronized(new Hashtable());
        /// <summary>Database field type per table/column key.</summary>
        public readonly Hashtable columnInfos = Hashtable.Synchronized(new Hashtable());
        /// <summary>Whether a table/alias column exists (bool) per key.</summary>
        public readonly Hashtable existsColumn = Hashtable.Synchronized(new Hashtable());

        public void ClearAclInfos()
        {
            lock (aclReadRuleRestr.SyncRoot)
            {
                aclReadRuleRestr.Clear();
                assignedacl.Clear();
                aclReadRuleRestrLRU.Clear();
            }
        }

        public void ClearHierarchyAndRepository()
        {
            repositories.Clear();
            assocRepFieldList.Clear();
            repositoryFields.Clear();
            columnInfos.Clear();
            existsColumn.Clear();
        }
    }
}

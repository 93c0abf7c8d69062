using System;

namespace inPoint.Fulltext
{
    /// <summary>
    /// The form of AclCache.GetACL that the folder indexer calls with named arguments: a share's
    /// rights are looked up by the share id (ignoreDups: the share link table), a folder's by its
    /// ACL id; a missing entry gives null when ignoremissing is set, otherwise an exception.
    /// </summary>
    public static class AclCacheExtensions
    {
        public static AllowedList GetACL(this AclCache cache, int id, DateTime lastModified, bool ignoremissing, bool ignoreDups)
        {
            AllowedList result = cache.GetACL(id, lastModified, true, ignoreDups);
            if (result == null && !ignoremissing)
            {
                throw new IndexingException($"The ACL {id} was not found!", IndexStatus.NotSet);
            }
            return result;
        }
    }
}

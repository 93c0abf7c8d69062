/*
 * Caches, per ACL id and per share link id, which groups and users hold the Read right on
 * documents and on folders, loading them from the Nornenia database on demand. GetACL and GetACLs
 * are the public entry points: they consult two concurrent dictionaries and fall through to
 * private loaders. The loaders run SQL and hand the reader to ReadAllowedListCaches, which builds
 * an AllowedListCache with separate Folder and Document lists. GetAllowedList then picks one of
 * those lists for the caller. ACL entries are reloaded when the caller's last-modified time is
 * newer than the cached one, while share entries are kept once cached.
 */
using Nornenia.DB;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using System.Security.Policy;

namespace inPoint.Fulltext
{
    public class AclCache
    {
        /// <summary>
        /// Keyed by ACL id; a value can be null when the ACL had no row in NORNENIA_ACLREF when it
        /// was loaded.
        /// </summary>
        private ConcurrentDictionary<int, AllowedListCache> _cacheACL;
        /// <summary>
        /// Keyed by share link id; GetACL fills it through GetOrAdd, and nothing in this class
        /// updates or removes an entry afterwards.
        /// </summary>
        private ConcurrentDictionary<int, AllowedListCache> _cacheLINKID;
        private string _dbConnectionString;
        private string _dbScheme;
        private DatabaseType _dbType;

        public AclCache(string dbConnectionString, string dbScheme, DatabaseType dbType)
        {
            this._dbConnectionString = dbConnectionString;
            this._dbScheme = dbScheme;
            this._dbType = dbType;
            this._cacheACL = new ConcurrentDictionary<int, AllowedListCache>();
            this._cacheLINKID = new ConcurrentDictionary<int, AllowedListCache>();
        }

        /// <summary>
        /// Returns the folder or document list for an ACL or, when isShare is true, for a share
        /// link id. lastModified only matters on the ACL path, where it decides whether a cached
        /// entry is stale. The result can be null when nothing could be loaded or the chosen list
        /// is absent.
        /// </summary>
        public AllowedList GetACL(int id, DateTime lastModified, bool isFolder = true, bool isShare = false)
        {
            if (isShare)
            {
                // GetOrAdd loads only on the first request for an id, so a null from GetLINKID
                // stays cached for that link; under concurrent first calls the loader may run more
                // than once, but a single value is kept.
                return GetAllowedList(this._cacheLINKID.GetOrAdd(id, key => GetLINKID(id)), isFolder);
            }
            else
            {
                // The add delegate loads on a miss, and the update delegate reloads only a stale
                // entry: cached 10:00 with lastModified 10:05 triggers a database read, while
                // cached 10:05 with lastModified 10:00 returns the cached entry.
                return GetAllowedList(this._cacheACL.AddOrUpdate(id, key => GetACL(id), (key, value) =>
                {
                    var oldValue = this._cacheACL[id];
                    // A cached null fails this check and is returned as it is, so a missing ACL is
                    // not queried again on this path.
                    if (oldValue != null && oldValue.LastModified < lastModified)
                    {
                        return GetACL(id);
                    }
                    return oldValue;
                }), isFolder);
            }
        }

        /// <summary>
        /// Batch form of the ACL path: it collects the ids whose cache entry is missing, null or
        /// older than the given time, and loads them all with one pair of queries.
        /// </summary>
        public Dictionary<int, AllowedList> GetACLs(IDictionary<int, DateTime> iDlastModified, bool isFolder = true)
        {
            Dictionary<int, AllowedList> retVal = new Dictionary<int, AllowedList>();
            List<int> wasLoaded = new List<int>();
            foreach (KeyValuePair<int, DateTime> pair in iDlastModified)
            {
                // Ids 0 and -1 are never loaded here and must already be in _cacheACL, because the
                // dictionary indexer throws KeyNotFoundException for a missing key.
                if (pair.Key == 0 || pair.Key == -1) 
                {
                    retVal[pair.Key] = GetAllowedList(this._cacheACL[pair.Key], isFolder);
                }
                else if (!this._cacheACL.ContainsKey(pair.Key) || this._cacheACL[pair.Key] == null || this._cacheACL[pair.Key].LastModified < pair.Value)
                {
                    wasLoaded.Add(pair.Key);
                }
            }
            if (wasLoaded.Count > 0)
            {
                // Ids the private GetACLs leaves out of its result (no NORNENIA_ACLREF row or no
                // Read right) keep their previous cache entry and do not appear in retVal.
                var x = GetACLs(wasLoaded);
                foreach (var item in x)
                {
                    // Writing through the indexer replaces the stale entry unconditionally,
                    // including one another thread may have stored in the meantime.
                    this._cacheACL[item.Key] = item.Value;
                    retVal[item.Key] = GetAllowedList(item.Value, isFolder);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Loads the Read holders of one share link; the query reads no timestamp, so the entry's
        /// LastModified is the current UTC time.
        /// </summary>
        private AllowedListCache GetLINKID(int linkId)
        {

            using (NorneniaDBConnection conn = DBAccess.ConnectNorneniaDB(this._dbConnectionString, this._dbType))
            using (NorneniaDBCommand cmd = conn.CreateCommand())
            {
                // The scheme is formatted into the SQL text at {0} and the value returned by
                // AddParameterIn at {1}, so the link id itself is bound through the command's
                // parameter.
                cmd.CommandText = string.Format("SELECT s.LINKID, s.GROUP_ID,s.USER_ID" +
                    ",otr.OBJECTTYPE_DESCRIPTION FROM {0}.NORNENIA_PERM_SHARE s, {0}.NORNENIA_RIGHTREF rr" +
                    ", {0}.NORNENIA_OBJECTTYPEREF otr WHERE s.LINKID={1} AND rr.RIGHT_SYNONYM='Read' AND rr.OBJECTTYPE_ID=otr.OBJECTTYPE_ID" +
                    " AND otr.OBJECTTYPE_DESCRIPTION IN ('Document', 'Folder') GROUP BY s.LINKID,s.GROUP_ID,s.USER_ID,otr.OBJECTTYPE_DESCRIPTION"
                    , this._dbScheme
                    , cmd.AddParameterIn("LINKID", DbType.Int32, linkId));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    Dictionary<int, AclCache.AllowedListCache> retVal = ReadAllowedListCaches(reader, new Dictionary<int, DateTime>()
                    {
                        {linkId, DateTime.UtcNow}
                    });
                    // ReadAllowedListCaches keys its result by the LINKID column, which the WHERE
                    // clause pins to linkId, so the first entry belongs to that link.
                    if (retVal != null && retVal.Count > 0)
                    {
                        KeyValuePair<int, AllowedListCache> pair = retVal.FirstOrDefault();
                        return pair.Value;
                    }
                    // No matching rows gives null, which GetOrAdd in GetACL then keeps for this
                    // link id.
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns null when the ACL has no row in NORNENIA_ACLREF, and this null is cached.
        /// </summary>
        private AllowedListCache GetACL(int aclId)
        {
            DateTime lastModified;
            using (NorneniaDBConnection conn = DBAccess.ConnectNorneniaDB(this._dbConnectionString, this._dbType))
            {
                using (NorneniaDBCommand cmd = conn.CreateSelect(null, 1, "LAST_MODIFIED_AT"
                       , this._dbScheme + ".NORNENIA_ACLREF", "ACL_ID", aclId))
                {
                    // ExecuteScalar yields null when the ACL has no NORNENIA_ACLREF row and DBNull
                    // when its timestamp is NULL; both end here before the rights query runs.
                    object res = cmd.ExecuteScalar();
                    if (res == null || res == DBNull.Value)
                    {
                        return null;
                    }
                    // SpecifyKind only labels the stored value as UTC and does not convert it.
                    lastModified = DateTime.SpecifyKind(DBAccess.ConvertValue(res, DateTime.UtcNow), DateTimeKind.Utc);
                }
                using (NorneniaDBCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format("SELECT omr.ACL_ID, omr.GROUP_ID, omr.USER_ID" +
                        ",otr.OBJECTTYPE_DESCRIPTION FROM {0}.NORNENIA_OBJECT_MODULE_RIGHTS omr, {0}.NORNENIA_RIGHTREF rr" +
                        ", {0}.NORNENIA_OBJECTTYPEREF otr WHERE omr.ACL_ID={1} AND omr.RIGHT_ID=rr.RIGHT_ID AND rr.RIGHT_SYNONYM='Read' AND rr.OBJECTTYPE_ID=otr.OBJECTTYPE_ID" +
                        " AND otr.OBJECTTYPE_DESCRIPTION IN('Document','Folder')"
                        , this._dbScheme
                        , cmd.AddParameterIn("ACL_ID", DbType.Int32, aclId));
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        Dictionary<int, AclCache.AllowedListCache> retVal = ReadAllowedListCaches(reader, new Dictionary<int, DateTime>()
                        {
                            {aclId, lastModified}
                        });
                        if (retVal != null && retVal.Count > 0)
                        {
                            KeyValuePair<int, AllowedListCache> pair = retVal.FirstOrDefault();
                            return pair.Value;
                        }
                        // An ACL that exists but grants Read to no one still gets an entry whose
                        // two lists carry the id and timestamp, so callers receive a non-null list
                        // instead of null.
                        return new AllowedListCache()
                        {
                            Document = new AllowedList()
                            {
                                LastModified = lastModified,
                                AclId = aclId
                            },
                            Folder = new AllowedList()
                            {
                                LastModified = lastModified,
                                AclId = aclId
                            },
                            LastModified = lastModified
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Ids missing from NORNENIA_ACLREF are dropped before the rights query. Ids with no Read
        /// row are absent from the result.
        /// </summary>
        private Dictionary<int, AclCache.AllowedListCache> GetACLs(IEnumerable<int> aclIds)
        {
            // Maps each ACL id to its NORNENIA_ACLREF timestamp; its keys also decide which ids
            // the second query asks for.
            Dictionary<int, DateTime> lastModified = new Dictionary<int, DateTime>();
            using (NorneniaDBConnection conn = DBAccess.ConnectNorneniaDB(this._dbConnectionString, this._dbType))
            using (IDbTransaction trx = conn.BeginTransaction())
            {
                // Both commands and both GetListConditionForIN calls take trx, so the two reads
                // run inside one transaction.
                using (NorneniaDBCommand cmd = conn.CreateCommand(trx))
                {
                    cmd.CommandText = string.Format("SELECT ACL_ID, LAST_MODIFIED_AT FROM {0} WHERE ACL_ID IN ({1})"
                        , this._dbScheme + ".NORNENIA_ACLREF", conn.GetListConditionForIN<int>(trx, this._dbScheme, aclIds.ToArray(), DbType.Int32));
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Add throws if NORNENIA_ACLREF returns the same ACL_ID twice.
                            lastModified.Add(DBAccess.ConvertValue(reader, 0, 0), DateTime.SpecifyKind(DBAccess.ConvertValue(reader, 1, DateTime.UtcNow), DateTimeKind.Utc));
                        }
                    }
                }
                using (NorneniaDBCommand cmd = conn.CreateCommand(trx))
                {
                    // Only ids found by the first query are requested, taken from
                    // lastModified.Keys rather than from aclIds.
                    cmd.CommandText = string.Format("SELECT omr.ACL_ID, omr.GROUP_ID, omr.USER_ID" +
                        ",otr.OBJECTTYPE_DESCRIPTION FROM {0}.NORNENIA_OBJECT_MODULE_RIGHTS omr, {0}.NORNENIA_RIGHTREF rr" +
                        ", {0}.NORNENIA_OBJECTTYPEREF otr WHERE omr.ACL_ID IN ({1}) AND omr.RIGHT_ID=rr.RIGHT_ID AND rr.RIGHT_SYNONYM='Read' AND rr.OBJECTTYPE_ID=otr.OBJECTTYPE_ID" +
                        " AND otr.OBJECTTYPE_DESCRIPTION IN('Document','Folder')"
                        , this._dbScheme, conn.GetListConditionForIN(trx, this._dbScheme, lastModified.Keys.ToArray(), DbType.Int32));
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        return ReadAllowedListCaches(reader, lastModified);
                    }
                }
            }
        }

        /// <summary>
        /// Groups reader rows of (id, GROUP_ID, USER_ID, OBJECTTYPE_DESCRIPTION) into one
        /// AllowedListCache per id. Every id the reader returns must be a key of lastModified,
        /// because the indexer lookups below throw otherwise.
        /// </summary>
        private Dictionary<int, AclCache.AllowedListCache> ReadAllowedListCaches(IDataReader reader, Dictionary<int, DateTime> lastModified)
        {
            Dictionary<int, AclCache.AllowedListCache> retVal = new Dictionary<int, AllowedListCache>();
            // Per id, Item1 collects group ids and Item2 collects user ids; the HashSets drop
            // duplicates that repeated rows would otherwise add.
            Dictionary<int, Tuple<HashSet<int>, HashSet<int>>> folder = new Dictionary<int, Tuple<HashSet<int>, HashSet<int>>>();
            Dictionary<int, Tuple<HashSet<int>, HashSet<int>>> document = new Dictionary<int, Tuple<HashSet<int>, HashSet<int>>>();
            HashSet<int> loadedIds = new HashSet<int>();
            while (reader.Read())
            {
                int id = DBAccess.ConvertValue(reader, 0, 0);
                loadedIds.Add(id);
                // A NULL description falls back to an empty string and matches neither branch
                // below, but its id still counts as loaded.
                string objectTypeDescription = DBAccess.ConvertValue(reader, 3, string.Empty);
                int groupId = DBAccess.ConvertValue(reader, 1, 0);
                int userId = DBAccess.ConvertValue(reader, 2, 0);
                if(string.Equals(objectTypeDescription, "Document", StringComparison.InvariantCultureIgnoreCase))
                {
                    if(!document.ContainsKey(id))
                    {
                        document.Add(id, new Tuple<HashSet<int>, HashSet<int>>(new HashSet<int>(), new HashSet<int>()));
                    }
                    // Zero stands for an absent group or user, so a row naming only a user adds
                    // nothing to the groups set.
                    if(groupId != 0) 
                    {
                        document[id].Item1.Add(groupId);
                    }
                    if(userId != 0) 
                    {
                        document[id].Item2.Add(userId);
                    }
                }
                else if(string.Equals(objectTypeDescription, "Folder", StringComparison.InvariantCultureIgnoreCase))
                {
                    if(!folder.ContainsKey(id))
                    {
                        folder.Add(id, new Tuple<HashSet<int>, HashSet<int>>(new HashSet<int>(), new HashSet<int>()));
                    }
                    if (groupId != 0)
                    {
                        folder[id].Item1.Add(groupId);
                    }
                    if (userId != 0)
                    {
                        folder[id].Item2.Add(userId);
                    }
                }
            }

            // For rows (5,10,0,Document), (5,0,7,Document) and (5,10,0,Folder), id 5 gets Document
            // Groups [10], Users [7] and Folder Groups [10], Users [].
            if (loadedIds.Count > 0)
            {
                foreach (int id in loadedIds)
                {
                    retVal.Add(id, new AllowedListCache()
                    {
                        LastModified = lastModified[id]
                    });

                    // FirstOrDefault yields a default pair with a null Value when the id has no
                    // folder rows, which leaves Folder null.
                    var f = folder.FirstOrDefault(key => key.Key == id);
                    if (f.Value != null)
                    {
                        retVal[id].Folder = new AllowedList()
                        {
                            LastModified = lastModified[id],
                            Groups = f.Value.Item1.ToList().ToArray(),
                            Users = f.Value.Item2.ToList().ToArray(),
                            AclId = id
                        };
                    }

                    // Likewise, Document stays null for an id with folder rows only, and
                    // GetAllowedList then hands that null to the caller.
                    var d = document.FirstOrDefault(key => key.Key == id);
                    if (d.Value != null)
                    {
                        retVal[id].Document = new AllowedList()
                        {
                            LastModified = lastModified[id],
                            Groups = d.Value.Item1.ToList().ToArray(),
                            Users = d.Value.Item2.ToList().ToArray(),
                            AclId = id
                        };
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Picks Folder or Document from a cache entry; a null entry passes through as null, and
        /// the picked list may itself be null.
        /// </summary>
        private AllowedList GetAllowedList(AclCache.AllowedListCache list, bool isFolder)
        {
            if (list == null)
            {
                return null;
            }
            else if (isFolder)
            {
                return list.Folder;
            }
            else
            {
                return list.Document;
            }
        }

        /// <summary>
        /// One cached ACL or share: the Read holders split by object type, plus the timestamp that
        /// GetACL compares against the caller's lastModified.
        /// </summary>
        internal class AllowedListCache
        {
            internal AllowedList Folder { get; set; }
            internal AllowedList Document { get; set; }
            internal DateTime LastModified { get; set; }

            public override string ToString()
            {
                return $"AllowedListCache: Folder='{Folder.ToStringEx()}', Document='{Document.ToStringEx()}', LastModified='{LastModified.ToStringEx()}'";
            }
        }
    }
}

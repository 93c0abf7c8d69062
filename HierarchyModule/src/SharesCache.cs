/*
 * Keeps an in-memory map from a hierarchy level, optionally joined with an entity ID, to the share
 * IDs attached there. AddAllSharesToCache fills it from the database, and Add, Remove and TryGet
 * then update and query it. The dictionary and its lock are static, so every instance shares one
 * map and each access holds the lock. Constructing an instance assigns a new empty dictionary to
 * that shared field, which drops anything loaded earlier.
 */
namespace HierarchyModule
{
  using Nornenia.API;
  using Nornenia.Common;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using wpcommon;

  public class SharesCache
  {
    public SharesCache()
    {
      sharesCache =
        new Dictionary<string, List<int>>();
    }
    static object lckCache = new object();
    private static Dictionary<string, List<int>> sharesCache { get; set; }
    public void Initialize()
    {
      AddAllSharesToCache();
    }
    /// <summary>
    /// The key is the level's name alone when eid is null or empty, otherwise the name, the
    /// separator and the eid, so one level with and without an eid gives two distinct entries.
    /// </summary>
    private string GetKey(ItemURI.HierarchyLevel hierarchyLevel, string eid)
    {
      var key = hierarchyLevel.ToString();
      var eidPart = !string.IsNullOrEmpty(eid) ? ItemURI.HierarchyLevel.separator + eid : ""; 
      key += eidPart;
      return key;
    }
    public void Add(ItemURI.HierarchyLevel hierarchyLevel, string eid, int shareId)
    {
      lock (lckCache)
      {
        var key = GetKey(hierarchyLevel, eid);
        // A share ID already listed under the key is not added a second time.
        if (sharesCache.ContainsKey(key))
        {
          if (!sharesCache[key].Contains(shareId))
          {
            sharesCache[key].Add(shareId);
          }
        }
        else
        {
          sharesCache.Add(key, new List<int> { shareId });
        }
      }
    }
    public bool Remove(ItemURI.HierarchyLevel hierarchyLevel, string eid, int shareId)
    {
      List<int> value = null;
      lock (lckCache)
      {
        var key = GetKey(hierarchyLevel, eid);
        // Returns false both when the key is absent and when the ID is not in its list; a list
        // emptied here stays in the map under its key.
        if (sharesCache.TryGetValue(key, out value))
        {
          return value.Remove(shareId);
        }
        return false;
      }
    }
    /// <summary>
    /// On a miss shareIds ends up null, not empty; on a hit it is a copy of the cached list, taken
    /// inside the lock.
    /// </summary>
    public bool TryGet(ItemURI.HierarchyLevel hierarchyLevel, string eid, out List<int> shareIds)
    {
      shareIds = new List<int>();
      lock (lckCache)
      {
        var key = GetKey(hierarchyLevel, eid);
        List<int> cached;
        var found = sharesCache.TryGetValue(key, out cached);
        shareIds = found ? new List<int>(cached) : null;
        return found;
      }
    }
    public void AddAllSharesToCache()
    {
      using (new Nornenia.NorneniaStopWatch(HierarchyModule.SwLog, "AddAllSharesToCache"))
      {
        using (var con = ConfigurationFileManager.NorneniaDbConnection)
        {
          using (var cmd = con.CreateCommand())
          {
            // @date is midnight at the start of tomorrow, so on any day the query keeps only
            // shares with no completion date or one later than that midnight.
            cmd.CommandText = string.Format("SELECT IDSHARE, HIERARCHYSTRING FROM {0}SHARE WHERE ENTITYTYPE={1} AND CACHEENABLED={2} AND DELETED={3} AND (COMPLETITIONDATE IS NULL OR COMPLETITIONDATE>@date)",
              (ConfigurationFileManager.NorneniaDbSchemaDot),
              0,
              1,
              0,
              cmd.AddParameterIn("@date", System.Data.DbType.DateTime, DateTime.Now.Date.AddDays(1))
            );

            using (var reader = cmd.ExecuteReader())
            {
              while (reader.Read())
              {
                var idShare = Nornenia.DB.DBAccess.ConvertValue<int>(reader, 0);
                var hierarchyString = Nornenia.DB.DBAccess.GetValue<string>(reader, 1);
                var itemUri = new ItemURI(hierarchyString);
                // Hierarchy strings without an eid are stored under the level-only key.
                if (itemUri.HasEid)
                {
                  this.Add(itemUri.Level, itemUri.Eid.TextEid, idShare);
                }
                else
                {
                  this.Add(itemUri.Level, null, idShare);
                }
              }
            }
          }
        }
      }
    }
  }
}

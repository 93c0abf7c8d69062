/*
 * Describes one configured indexer: its target index and credentials, batching and retry limits,
 * the sources it reads and the schedulers that decide when it runs. FindSource and GetScheduler
 * each return the first match in configuration order, or null. With no schedulers configured,
 * GetActiveScheduler substitutes a cached all-day scheduler, which GetNextScheduler then keeps
 * returning.
 */
using Nornenia.Config;
using System;
using System.Configuration;

namespace inPoint.Fulltext.Config
{
  public class Indexer : ConfigurationElementForCollection
  {
    /// <summary>
    /// Set only by GetActiveScheduler when the schedulers list is empty. GetNextScheduler compares
    /// against it to recognise that fallback.
    /// </summary>
    private Scheduler defaultScheduler;

    [ConfigurationProperty("name", IsRequired = true)]
    public string Name
    {
      get { return (string)this["name"]; }
      set { this["name"] = value; }
    }

    [ConfigurationProperty("indexName", IsRequired = true)]
    public string IndexName
    {
      get { return (string)this["indexName"]; }
      set { this["indexName"] = value; }
    }

    [ConfigurationProperty("indexAnalyzer", IsRequired = false, DefaultValue = "german")]
    public string IndexAnalyzer
    {
      get { return (string)this["indexAnalyzer"]; }
      set { this["indexAnalyzer"] = value; }
    }

    [ConfigurationProperty("indexUrl", IsRequired = true)]
    public string IndexUrl
    {
      get { return (string)this["indexUrl"]; }
      set { this["indexUrl"] = value; }
    }

    [ConfigurationProperty("indexUser", IsRequired = false)]
    public string IndexUser
    {
      get { return (string)this["indexUser"]; }
      set { this["indexUser"] = value; }
    }

    [ConfigurationProperty("indexPass", IsRequired = false)]
    public string IndexPass
    {
      get { return (string)this["indexPass"]; }
      set { this["indexPass"] = value; }
    }

    [ConfigurationProperty("schedulers", IsDefaultCollection = false, IsRequired = true)]
    [ConfigurationCollection(typeof(ConfigurationElementCollection<Scheduler>))]
    public ConfigurationElementCollection<Scheduler> Schedulers
    {
      get { return (ConfigurationElementCollection<Scheduler>)this["schedulers"]; }
      set { this["schedulers"] = value; }
    }

    [ConfigurationProperty("maxWorker", IsRequired = false, DefaultValue = 30)]
    public Int32 MaxWorker
    {
      get { return (Int32)this["maxWorker"]; }
      set { this["maxWorker"] = value; }
    }

    [ConfigurationProperty("source", IsDefaultCollection = false, IsRequired = false)]
    [ConfigurationCollection(typeof(IndexSource))]
    public ConfigurationElementCollection<IndexSource> Source
    {
      get { return (ConfigurationElementCollection<IndexSource>)this["source"]; }
      set { this["source"] = value; }
    }

    [ConfigurationProperty("disable", IsRequired = false, DefaultValue = false)]
    public bool Disable
    {
      get { return (bool)this["disable"]; }
      set { this["disable"] = value; }
    }

    [ConfigurationProperty("packetSize", IsRequired = false, DefaultValue = 100)]
    public Int32 PacketSize
    {
      get { return (Int32)this["packetSize"]; }
      set { this["packetSize"] = value; }
    }

    [ConfigurationProperty("bulkSizeFolder", IsRequired = false, DefaultValue = 100)]
    public Int32 BulkSizeFolder
    {
      get { return (Int32)this["bulkSizeFolder"]; }
      set { this["bulkSizeFolder"] = value; }
    }

    [ConfigurationProperty("bulkSizeDocument", IsRequired = false, DefaultValue = 200)]
    public Int32 BulkSizeDocument
    {
      get { return (Int32)this["bulkSizeDocument"]; }
      set { this["bulkSizeDocument"] = value; }
    }

    [ConfigurationProperty("maxRetries", IsRequired = false, DefaultValue = 2)]
    public Int32 MaxRetries
    {
      get { return (Int32)this["maxRetries"]; }
      set { this["maxRetries"] = value; }
    }

    [ConfigurationProperty("timeResolution", IsRequired = false, DefaultValue = inPoint.Fulltext.API.DateTimeResolution.QuaterHour)]
    public inPoint.Fulltext.API.DateTimeResolution TimeResolution
    {
      get { return (inPoint.Fulltext.API.DateTimeResolution)this["timeResolution"]; }
      set { this["timeResolution"] = value; }
    }

    /// <summary>
    /// Wraps IndexPass: reads decrypt the stored value and writes encrypt it. Null or empty maps to
    /// an empty string in both directions.
    /// </summary>
    public string IndexPassCleartext
    {
      get
      {
        if (String.IsNullOrEmpty(IndexPass)) return String.Empty;
        return Cryptography.Crypter.decrypt(IndexPass);
      }
      set
      {
        if (String.IsNullOrEmpty(value))
        {
          IndexPass = String.Empty;
        }
        else
        {
          IndexPass = Cryptography.Crypter.encrypt(value);
        }
      }
    }

    /// <summary>
    /// The first source whose IsMatch accepts the tenant and URI wins, so a broad source listed
    /// early shadows narrower ones after it. Null means no source covers the item.
    /// </summary>
    public IndexSource FindSource(int tenantId, string itemuri)
    {
      foreach (var source in this.Source)
      {
        if (source.IsMatch(tenantId, itemuri))
        {
          return source;
        }
      }

      return null;
    }

    /// <summary>
    /// Indexers in a collection are keyed by Name.
    /// </summary>
    public override object GetElementKey()
    {
      return Name;
    }


    /// <summary>
    /// Looks ahead by the given scheduler's recurrence. With a 15-minute RecurTimeSpan at 10:00, it
    /// returns whichever scheduler is in range at 10:15. That may be a different scheduler, or null
    /// if none covers that moment. The cached default skips this look-ahead and is returned as is.
    /// </summary>
    public Scheduler GetNextScheduler(Scheduler scheduler)
    {
      if (scheduler == null) return null;
      if (defaultScheduler == scheduler) return defaultScheduler; // Only one default scheduler configured.

      DateTime next = DateTime.Now.Add(scheduler.RecurTimeSpan);
      return GetScheduler(next);
    }

    /// <summary>
    /// The fallback is created once and reused, so repeated calls return the same instance, and
    /// GetNextScheduler depends on that.
    /// </summary>
    public Scheduler GetActiveScheduler()
    {
      if (Schedulers.Count == 0)
      {
        if (defaultScheduler == null) defaultScheduler = Scheduler.AllDayScheduler;
        return defaultScheduler;
      }

      return GetScheduler(DateTime.Now);
    }

    /// <summary>
    /// Overlapping ranges resolve to the earlier entry, and null means no scheduler covers the
    /// given time.
    /// </summary>
    public Scheduler GetScheduler(DateTime when)
    {
      Scheduler result = null;
      foreach (var scheduler in Schedulers)
      {
        if (scheduler.IsInRange(when))
        {
          result = scheduler;
          break;
        }
      }

      return result;
    }
  }
}

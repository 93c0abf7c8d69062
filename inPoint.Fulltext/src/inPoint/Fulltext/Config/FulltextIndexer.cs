/*
 * Maps the "inPoint.Fulltext" configuration section onto typed objects: named indexers, named
 * converter settings, content filters and a temp directory. Callers load it with LoadFromFile,
 * then look up an indexer by name and a converter setting by converter name and file-type string,
 * and both lookups throw on a miss. Each IndexSource answers the coverage question twice, in
 * memory through IsMatch and as a SQL WHERE fragment through GetWhereLimitation, and both cache
 * what they build on first use, so later edits to the source's collections are not seen.
 */
using Nornenia.Config;
using Nornenia.Unify.Common;
using System;
using System.Configuration;
using System.IO;
using System.Linq;

namespace inPoint.Fulltext.Config
{
  [NorneniaConfigSectionName("inPoint.Fulltext")]
  public class FulltextIndexer : NorneniaConfigSectionBase
  {
    [ConfigurationProperty("indexer", IsDefaultCollection = false, IsRequired = false)]
    [ConfigurationCollection(typeof(ConfigurationElementCollection<Indexer>))]
    public ConfigurationElementCollection<Indexer> Indexer
    {
      get { return (ConfigurationElementCollection<Indexer>)this["indexer"]; }
      set { this["indexer"] = value; }
    }

    [ConfigurationProperty("namedConverter", IsDefaultCollection = false, IsRequired = false)]
    [ConfigurationCollection(typeof(ConfigurationElementCollection<NamedConverterSettings>))]
    public ConfigurationElementCollection<NamedConverterSettings> Converter
    {
      get { return (ConfigurationElementCollection<NamedConverterSettings>)this["namedConverter"]; }
      set { this["namedConverter"] = value; }
    }

    [ConfigurationProperty("namedContentFilter", IsDefaultCollection = false, IsRequired = false)]
    [ConfigurationCollection(typeof(ConfigurationElementCollection<NamedContentFilter>))]
    public ConfigurationElementCollection<NamedContentFilter> ContentFilter
    {
      get { return (ConfigurationElementCollection<NamedContentFilter>)this["namedContentFilter"]; }
      set { this["namedContentFilter"] = value; }
    }

    [ConfigurationProperty("tempDir", IsRequired = false)]
    public string TempDirConfig
    {
      get { return (string)this["tempDir"]; }
      set { this["tempDir"] = value; }
    }

    /// <summary>
    /// Resolves the path on every read. An empty tempDir falls back to an "inPointFT" folder under
    /// the system temp path. Otherwise environment variables are expanded, so "%TEMP%\ft" becomes
    /// the temp folder plus "ft". A missing directory is created, so reading this property can
    /// touch the disk.
    /// </summary>
    public string TempDir
    {
      get
      {
        string tempDir;
        if (string.IsNullOrEmpty(TempDirConfig))
        {
          tempDir = Path.Combine(Path.GetTempPath(), "inPointFT");
        }
        else
        {
          tempDir = Environment.ExpandEnvironmentVariables(TempDirConfig);
        }

        if (!Directory.Exists(tempDir))
        {
          Directory.CreateDirectory(tempDir);
        }

        return PathHelper.GetExactPathName(tempDir);
      }
    }

    /// <summary>
    /// Matches names case-insensitively and returns the first hit, so with both "Main" and "main"
    /// configured only the earlier one is reachable. A miss throws KeyNotFoundException rather than
    /// returning null.
    /// </summary>
    public Indexer GetIndexerByName(string name)
    {
      Indexer indexer = Indexer.FirstOrDefault((x) => { return String.Equals(name, x.Name, StringComparison.InvariantCultureIgnoreCase); });
      if (indexer == null)
      {
        throw new System.Collections.Generic.KeyNotFoundException("The indexer with the name '" + name + "' was not found!");
      }

      return indexer;
    }

    /// <summary>
    /// Indexers and converters become empty collections, but content filters become null, which is
    /// the same state Clean leaves for an empty filter list.
    /// </summary>
    public void ClearAll()
    {
      this.Indexer = new ConfigurationElementCollection<Indexer>();
      this.Converter = new ConfigurationElementCollection<NamedConverterSettings>();
      this.ContentFilter = null;
    }

    public override void Clean()
    {
      if (this.ContentFilter != null && this.ContentFilter.Count == 0)
      {
        this.ContentFilter = null;
      }
    }

    /// <summary>
    /// A file that loads but has no section raises ArgumentException, so a returned value is never
    /// null.
    /// </summary>
    public static FulltextIndexer LoadFromFile(string configFile)
    {
      NorneniaConfigLoader<FulltextIndexer> loader = new NorneniaConfigLoader<FulltextIndexer>();
      loader.Load(configFile);
      FulltextIndexer ft = loader.NorneniaSection;
      if (ft == null)
      {
        throw new ArgumentException("The config file '" + configFile + "' does not contain the 'inPoint.Fulltext' section!", "string configFile");
      }
      return ft;
    }

    /// <summary>
    /// This is a two-step lookup. The converter name is matched ignoring case, and then that
    /// entry's FileTypes must equal extensions as a whole string, so "pdf" does not match
    /// "pdf;doc". A null Converter collection or either miss raises ArgumentException naming the
    /// config file.
    /// </summary>
    public ConverterSetting GetConverterSetting(string converterName, string extensions)
    {
      NamedConverterSettings cs = Converter?.FirstOrDefault((x)=> {return String.Equals(x.Name, converterName, StringComparison.InvariantCultureIgnoreCase);});

      if (cs == null)
      {
        throw new ArgumentException("The config file '" + CurrentConfiguration.FilePath + "' does not contain the converter '" + converterName + "'!", "string converterName");
      }

      ConverterSetting converter = cs.Converter.FirstOrDefault((x) => { return String.Equals(x.FileTypes, extensions, StringComparison.InvariantCultureIgnoreCase); });

      if (converter == null)
      {
        throw new ArgumentException("The config file '" + CurrentConfiguration.FilePath + "' does not contain the converter '" + converterName + "' for the types '" + extensions + "'!", "string extensions");
      }

      return converter;
    }
  }

  public class IndexSource : ConfigurationElementForCollection
  {
    private string _sqlWhere;
    /// <summary>
    /// These are lowered snapshots filled on the first IsMatch call, and a null _Tenants means they
    /// are not built yet.
    /// </summary>
    private System.Collections.Generic.HashSet<int> _Tenants;
    private System.Collections.Generic.List<string> _IncludeItemUri;
    private System.Collections.Generic.List<string> _ExcludeItemUri;

    [ConfigurationProperty("tenants", IsDefaultCollection = false, IsRequired = false)]
    [ConfigurationCollection(typeof(IntegerCollection))]
    public ConfigurationElementCollection<IntegerCollection> Tenants
    {
      get { return (ConfigurationElementCollection<IntegerCollection>)this["tenants"]; }
      set { this["tenants"] = value; }
    }

    [ConfigurationProperty("includeItemUri", IsDefaultCollection = false, IsRequired = false)]
    [ConfigurationCollection(typeof(StringElementCollection))]
    public StringElementCollection IncludeItemUri
    {
      get { return (StringElementCollection)this["includeItemUri"]; }
      set { this["includeItemUri"] = value; }
    }

    [ConfigurationProperty("excludeItemUri", IsDefaultCollection = false, IsRequired = false)]
    [ConfigurationCollection(typeof(StringElementCollection))]
    public StringElementCollection ExcludeItemUri
    {
      get { return (StringElementCollection)this["excludeItemUri"]; }
      set { this["excludeItemUri"] = value; }
    }

    [ConfigurationProperty("converter", IsRequired = true)]
    public string Converter
    {
      get { return (string)this["converter"]; }
      set { this["converter"] = value; }
    }

    [ConfigurationProperty("contentFilter", IsRequired = false)]
    public string ContentFilter
    {
      get { return (string)this["contentFilter"]; }
      set { this["contentFilter"] = value; }
    }

    /// <summary>
    /// The key joins converter, filter, tenants and URI lists, so sources differing in any of them
    /// stay distinct. For example, converter "c", filter "f" and tenants 1 and 2 give "c|f1|2|"
    /// before the "incl:" and "excl:" parts.
    /// </summary>
    public override object GetElementKey()
    {
      System.Text.StringBuilder key = new System.Text.StringBuilder(Converter);
      if (ContentFilter != null)
      {
        key.Append("|" + ContentFilter);
      }

      if (this.Tenants != null)
      {
        foreach (var tic in Tenants)
        {
          key.Append(tic.GetElementKey()?.ToString() + "|");
        }
      }
      if (this.IncludeItemUri != null)
      {
        key.Append("incl:");
        key.Append(String.Join("|", this.IncludeItemUri));
      }
      if (this.ExcludeItemUri != null)
      {
        key.Append("excl:");
        key.Append(String.Join("|", this.ExcludeItemUri));
      }

      return key.ToString();
    }

    /// <summary>
    /// The tenant check comes first, and an empty tenant list admits any tenant. Next, any exclude
    /// substring found anywhere in the lowered URI rejects it, and if include entries exist, one
    /// must appear. For example, include "/docs/" and exclude "/tmp/" reject "X/Docs/Tmp/a",
    /// because exclusion wins.
    /// </summary>
    public bool IsMatch(int tenant, string itemUri)
    {
      if (_Tenants == null)
      {
        _IncludeItemUri = IncludeItemUri.Count == 0 ? null : IncludeItemUri.Select(s=>s.ToLower()).ToList();
        _ExcludeItemUri = ExcludeItemUri.Count == 0 ? null : ExcludeItemUri.Select(s=>s.ToLower()).ToList();
        _Tenants = new System.Collections.Generic.HashSet<int>(Tenants.Select(ic=>ic.Value));
      }

      if (_Tenants.Count > 0 && !_Tenants.Contains(tenant))
      {
        return false;
      }

      if (_IncludeItemUri == null && _ExcludeItemUri == null)
      {
        return true;
      }

      // Both sides are lowered with the same ToLower call, so case never affects the substring
      // tests.
      string lowerUri = itemUri.ToLower();
      if (_ExcludeItemUri != null && _ExcludeItemUri.Exists(x=>lowerUri.Contains(x)))
      {
        return false;
      }

      if (_IncludeItemUri != null)
      {
        if(_IncludeItemUri.Exists(x=>lowerUri.Contains(x)))
        {
          return true;
        }

        return false;
      }

      return true;
    }

    /// <summary>
    /// Doubles single quotes, so a'b becomes a''b inside the quoted LIKE literal; null stays null.
    /// </summary>
    private static string EscapeSqlLiteral(string value)
    {
      return value?.Replace("'", "''");
    }

    /// <summary>
    /// The clause is built once and cached. Each fragment starts with " AND ", and the result is
    /// empty when no tenants or URIs are set. For example, tenants 3 and 7 with includes "a" and
    /// "b" give " AND TENANT_ID IN(3,7) AND (FT_ITEMURI LIKE 'a%' OR FT_ITEMURI LIKE 'b%')". Here
    /// URI entries act as prefixes, whereas IsMatch looks for substrings anywhere.
    /// </summary>
    public string GetWhereLimitation()
    {
      if (this._sqlWhere != null)
      {
        return this._sqlWhere;
      }

      System.Text.StringBuilder whereClause = new System.Text.StringBuilder();

      if (Tenants != null && Tenants.Count > 0)
      {
        if (Tenants.Count == 1)
        {
          whereClause.AppendFormat(" AND TENANT_ID={0}", Tenants[0].Value);
        }
        else
        {
          whereClause.AppendFormat(" AND TENANT_ID IN({0})", String.Join(",", Tenants.Select(t=>t.Value)));
        }
      }

      if (IncludeItemUri != null && IncludeItemUri.Count > 0)
      {
        if (IncludeItemUri.Count == 1)
        {
          whereClause.AppendFormat(" AND FT_ITEMURI LIKE '{0}%'", EscapeSqlLiteral(IncludeItemUri.ElementAt<string>(0)));
        }
        else
        {
          whereClause.AppendFormat(" AND (FT_ITEMURI LIKE '{0}%'{1})", EscapeSqlLiteral(IncludeItemUri.ElementAt<string>(0)), String.Concat(IncludeItemUri.Skip(1).Select(i=>String.Format(" OR FT_ITEMURI LIKE '{0}%'",EscapeSqlLiteral(i)))));
        }
      }

      if (ExcludeItemUri != null && ExcludeItemUri.Count > 0)
      {
        if (ExcludeItemUri.Count == 1)
        {
          whereClause.AppendFormat(" AND FT_ITEMURI NOT LIKE '{0}%'", EscapeSqlLiteral(ExcludeItemUri.ElementAt<string>(0)));
        }
        else
        {
          // Several excludes are joined with AND, so a URI must avoid every prefix.
          whereClause.AppendFormat(" AND (FT_ITEMURI NOT LIKE '{0}%'{1})", EscapeSqlLiteral(ExcludeItemUri.ElementAt<string>(0)), String.Concat(ExcludeItemUri.Skip(1).Select(i => String.Format(" AND FT_ITEMURI NOT LIKE '{0}%'", EscapeSqlLiteral(i)))));
        }
      }

      _sqlWhere = whereClause.ToString();

      return _sqlWhere;
    }
  }

  /// <summary>
  /// A single integer entry used for tenant lists, keyed by its value.
  /// </summary>
  public class IntegerCollection : ConfigurationElementForCollection
  {
    [ConfigurationProperty("value", IsRequired = true)]
    public Int32 Value
    {
      get { return (Int32)this["value"]; }
      set { this["value"] = value; }
    }

    public override object GetElementKey()
    {
      return Value;
    }
  }

}

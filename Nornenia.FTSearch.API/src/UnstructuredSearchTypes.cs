/*
 * Data contracts for the full-text search API. ContextorValue pairs a value, either a scalar or
 * one of the listed array types, with a count. FtPropertyInfo describes an indexed property by
 * name, data type and flags for tokenizing and global-search exclusion, and derives document-level
 * status and the unprefixed name from Name.
 */
namespace Nornenia.FTSearch.API
{
  using System;
	using System.Runtime.Serialization;
  using D = System.Diagnostics;

  [DataContract,
   KnownType(typeof(string[])),
   KnownType(typeof(short[])),
   KnownType(typeof(int[])),
   KnownType(typeof(long[])),
   KnownType(typeof(float[])),
   KnownType(typeof(double[])),
   KnownType(typeof(decimal[])),
   KnownType(typeof(DateTime[]))]
  public class ContextorValue
  {
    private object _Value;
    private int _Count;

    [DataMember]
    public object Value
    {
      get { return this._Value; }
      set { this._Value = value; }
    }

    [DataMember]
    public int Count
    {
      get { return this._Count; }
      set { this._Count = value; }
    }
  }

  [DataContract]
  public class FtPropertyInfo
  {
    private bool tokenize;

    public FtPropertyInfo()
    {
    }

    public FtPropertyInfo(string name, bool tokenize, bool excludeGlobalSearch, FtDataType type)
    {
      this.Name = name;
      this.Tokenize = tokenize;
      this.ExcludeGlobalSearch = excludeGlobalSearch;
      this.Type = type;
    }

    private string _Name;
    [DataMember]
    public string Name
    {
      get { return this._Name; }
      set { this._Name = value; }
    }

    private FtDataType _Type;
    [DataMember]
    public FtDataType Type
    {
      get { return this._Type; }
      set { this._Type = value; }
    }

    [DataMember]
    public bool Tokenize
    {
      // Tokenize reads true only for String or Unknown types; for other types the stored flag is
      // kept but reported as false.
      get { return ((Type == FtDataType.String) || (Type == FtDataType.Unknown)) ? tokenize : false; }
      set { tokenize = value; }
    }

    private bool _ExcludeGlobalSearch;
    [DataMember]
    public bool ExcludeGlobalSearch
    {
      get { return this._ExcludeGlobalSearch; }
      set { this._ExcludeGlobalSearch = value; }
    }

    public bool IsDocLevel
    {
      // Name must not be null. The check is case-sensitive, so "doc.x" does not count as document
      // level.
      get { return this.Name.StartsWith("DOC."); }
    }

    public string NameWithoutPrefix
    {
      get
      {
        // "DOC.Title" gives "Title". When there is no dot, or the only dot is at index 0, Name is
        // returned unchanged.
        int lastPoint = this.Name.LastIndexOf('.');
        if (lastPoint > 0)
          return this.Name.Substring(lastPoint + 1);

        return this.Name;
      }
    }

    public override string ToString()
    {
      // Name and Type are left-aligned in 20 and 8 columns to form table rows.
      return String.Format("{0,-20}|{1,-8}|{2,-8}", this.Name, this.Type, this.Tokenize ? "tokenize" : "");
    }
  }
}

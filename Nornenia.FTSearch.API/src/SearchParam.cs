namespace Nornenia.FTSearch.API
{
  using System;
  using System.Runtime.Serialization;
  using System.Text;
  using A = Nornenia.Archive;

  /// <summary>
  /// This class is used to apply parameters to a search context. They are evaluated in the order they are added to the context.
  /// You have two possibilities to create a SearchParam, either by the public constructor or with the static <see cref="SearchParam.Create<T>"/> method.
  /// </summary>
	[DataContract, Serializable,
   KnownType(typeof(string[])),
   KnownType(typeof(short[])),
   KnownType(typeof(int[])),
   KnownType(typeof(long[])),
   KnownType(typeof(float[])),
   KnownType(typeof(double[])),
   KnownType(typeof(decimal[])),
   KnownType(typeof(DateTime[]))
  ]
  public class SearchParam
  {
    private string _Name;
    private SearchOccurance _Occurance;
    private SearchOperator _SearchOp;
    private object _Values;

    [DataMember]
    public string Name
    {
      get { return this._Name; }
      set { this._Name = value; }
    }

    [DataMember]
    public SearchOccurance Occurance
    {
      get { return this._Occurance; }
      set { this._Occurance = value; }
    }

    [DataMember]
    public SearchOperator SearchOp
    {
      get { return this._SearchOp; }
      set { this._SearchOp = value; }
    }

    [DataMember]
    public object Values
    {
      get { return this._Values; }
      set { this._Values = value; }
    }

    /// <summary>
    /// Creates a search parameter that starts a group. Every search parameter
    /// that applies to the group must then be added until a corresponding
    /// <see cref="P:SearchParam.CreateGroupEnd"/> statement closes the group.
    /// </summary>
    /// <param name="occurance">Use SearchOccurance.Must, if the group must return a TRUE result for all included elements. If the group must return TRUE if at least one of the included elements is TRUE, the SearchOccurance.Should has to be used.</param>
    /// <returns></returns>
    public static SearchParam CreateGroupBegin(SearchOccurance occurance)
    {
      // Group markers skip the value-count check, so the empty value passes. Nothing here reads
      // the name "begin".
      return new SearchParam(@"begin", occurance, SearchOperator.GroupBegin, String.Empty);
    }

    /// <summary>
    /// Creates a search parameter that closes a group started with SearchParam.CreateGroupBegin(SearchOccurance occurance).
    /// </summary>
    /// <returns></returns>
    public static SearchParam CreateGroupEnd()
    {
      // The closing marker is always built with Must, whatever the opening group used.
      return new SearchParam("end", SearchOccurance.Must, SearchOperator.GroupEnd, String.Empty);
    }

    /// <summary>
    /// Factory method to create a SearchParam based on a generic type.
    /// </summary>
    /// <typeparam name="T">The type of the query values.</typeparam>
    /// <param name="name"></param>
    /// <param name="occurance"></param>
    /// <param name="op"></param>
    /// <param name="values"></param>
    /// <returns></returns>
    public static SearchParam Create<T>(string name, SearchOccurance occurance, SearchOperator op, params T[] values)
    {
      // A null params array counts as zero values, so only group operators accept it.
      if (! CheckValueNumber(op, (values == null) ? 0 : values.Length))
        throw new ArgumentException(@"The arguments for operator and values do not match!");

      SearchParam sp = new SearchParam();
      sp.Name = name;
      sp.Occurance = occurance;
      sp.SearchOp = op;
      // A single value is stored as the bare element rather than a one-element array. For example,
      // Equal with 7 stores 7, while Between with 1 and 5 stores int[] {1, 5}.
      if (values == null)
        sp.Values = null;
      else if (values.Length == 1)
        sp.Values = values[0];
      else
        sp.Values = values;

      return sp;
    }

    /// <summary>
    /// Constructor that takes the parameters of SearchParam as a parameter list.
    /// </summary>
    /// <param name="name">The name of the property to perform the search on, or "UnstructuredText" for a full text search.</param>
    /// <param name="occurance">Must, if the SearchParam has to return TRUE, Should, if the it has to return TRUE in addition to at least one other Should-SearchParam, MustNot, if the SearchParam has to return FALSE.</param>
    /// <param name="op">The operator to use for the comparison of values.</param>
    /// <param name="value">The value to test the property against.</param>
    public SearchParam(string name, SearchOccurance occurance, SearchOperator op, object value)
    {
      this.Name = name;
      this.Occurance = occurance;
      this.SearchOp = op;
      this.Values = value;

      // An array value is checked by its length. Any other non-null object counts as one value,
      // and null counts as zero.
      var arr = value as Array;

      if (arr == null)
      {
        if (! CheckValueNumber(op, (value == null) ? 0 : 1))
          throw new ArgumentException(@"The arguments for operator and value do not match!");
      }
      else
      {
        if (! CheckValueNumber(op, arr.Length))
          throw new ArgumentException(@"The arguments for operator and value do not match!");
      }   
    }

    /// <summary>
    /// Constructor that takes the parameters of SearchParam as a parameter list.
    /// </summary>
    /// <param name="name">The name of the property to perform the search on, or "UnstructuredText" for a full text search.</param>
    /// <param name="occurance">Must, if the searchparam has to return TRUE, Should, if the it has to return TRUE in addition to at least one other Should-SearchParam, MustNot, if the SearchParam has to return FALSE.</param>
    /// <param name="op">The operator to use for the comparison of values.</param>
    /// <param name="values">An array of object values to query against.</param>
    public SearchParam(string name, SearchOccurance occurance, SearchOperator op, Array values)
    {
      this.Name = name;
      this.Occurance = occurance;
      this.SearchOp = op;
      this.Values = values;

      if (! CheckValueNumber(op, (values == null) ? 0 : values.Length))
        throw new ArgumentException(@"The arguments for operator and values do not match!");
    }

    /// <summary>
    /// Constructor that takes the parameters of SearchParam as a parameter list.
    /// </summary>
    /// <param name="name">The name of the property to perform the search on, or "UnstructuredText" for a full text search.</param>
    /// <param name="occurance">Must, if the SearchParam has to return TRUE, Should, if the it has to return TRUE in addition to at least one other Should-SearchParam, MustNot, if the SearchParam has to return FALSE.</param>
    /// <param name="op">The operator to use for the comparison of values.</param>
    /// <param name="values">An array of string values to query against.</param>
    public SearchParam(string name, SearchOccurance occurance, SearchOperator op, string[] values)
    {
      this.Name = name;
      this.Occurance = occurance;
      this.SearchOp = op;
      this.Values = values;

      if (! CheckValueNumber(op, (values == null) ? 0 : values.Length))
        throw new ArgumentException(@"The arguments for operator and values do not match!");
    }

    /// <summary>
    /// Constructor that takes the parameters of SearchParam as a parameter list.
    /// </summary>
    /// <param name="name">The name of the property to perform the search on, or "UnstructuredText" for a full text search.</param>
    /// <param name="occurance">Must, if the SearchParam has to return TRUE, Should, if the it has to return TRUE in addition to at least one other Should-SearchParam, MustNot, if the SearchParam has to return FALSE.</param>
    /// <param name="op">The operator to use for the comparison of values.</param>
    /// <param name="value">A string value to query against.</param>
    public SearchParam(string name, SearchOccurance occurance, SearchOperator op, string value)
    {
      this.Name = name;
      this.Occurance = occurance;
      this.SearchOp = op;
      this.Values = value;

      // An empty string counts as zero values, so Equal with "" throws here. The object overload
      // would accept it as one value.
      if (! CheckValueNumber(op, (String.IsNullOrEmpty(value)) ? 0 : 1))
        throw new ArgumentException(@"The arguments for operator and values do not match!");
    }

    /// <summary>
    /// Used by Create&lt;T&gt;, which checks the value count before calling it.
    /// </summary>
    private SearchParam()
    {
    }
    
    public override string ToString()
    {
      // Group markers print only their bracket, so a list of parameters reads as a bracketed
      // expression.
      if (this.SearchOp == SearchOperator.GroupBegin)
        return String.Format("{0} (", Occurance);

      if (this.SearchOp == SearchOperator.GroupEnd)
        return ")";

      // Array elements are joined by commas without spaces, and null prints as "<null>". Between
      // with {1, 5} on Price gives "( Must Price BETWEEN '1,5' )".
      string valueString = String.Empty;
      if (this.Values != null)
      {
        Array arr = this.Values as Array;
        if (arr != null)
        {
          StringBuilder sb = new StringBuilder();
          for (int i = 0; i < arr.Length; i++)
          {
            if (i > 0)
              sb.Append(",");

            sb.Append(arr.GetValue(i));
          }

          valueString = sb.ToString();
        }
        else
        {
          valueString = this.Values.ToString();
        }
      }
      else
      {
        valueString = "<null>";
      }

      return String.Format("( {0} {1} {2} '{3}' )", this.Occurance, this.Name, QueryOperator(this.SearchOp), valueString);
    }

    public string ValuesAsString
    {
      get
      {
        // Unlike ToString, a null value yields an empty string here.
        if (this.Values != null)
        {
          var arr = this.Values as Array;

          if (arr != null)
          {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < arr.Length; i++)
            {
              if (i > 0)
                sb.Append(",");

              sb.Append(arr.GetValue(i));
            }

            return sb.ToString();
          }
          else
          {
            return this.Values.ToString();
          }
        }
        else
        {
          return String.Empty;
        }
      }
    }

    public static string QueryOperator(SearchOperator op)
    {
      switch (op)
      {
        case SearchOperator.Equal:
          return @"=";
        case SearchOperator.GreaterOrEqual:
          return @">=";
        case SearchOperator.Greater:
          return @">";
        case SearchOperator.LessOrEqual:
          return @"<=";
        case SearchOperator.Less:
          return @"<";
        case SearchOperator.Like:
          return @"LIKE";
        case SearchOperator.In:
          return @"IN";
        case SearchOperator.Between:
          return @"BETWEEN";
        case SearchOperator.GroupBegin:
          return @"(";
        case SearchOperator.GroupEnd:
          return @")";
      }
      // Any operator not listed above falls back to "=".
      return @"=";
    }

    internal static SearchOperator ConvertSO(A.SearchOperator op)
    {
      switch (op)
      {
        case A.SearchOperator.Equal:
          return SearchOperator.Equal;
        case A.SearchOperator.Like:
          return SearchOperator.Like;
        case A.SearchOperator.Greater:
          return SearchOperator.Greater;    
        case A.SearchOperator.GreaterOrEqual:
          return SearchOperator.GreaterOrEqual;   
        case A.SearchOperator.Less:
          return SearchOperator.Less;    
        case A.SearchOperator.LessOrEqual:
          return SearchOperator.LessOrEqual;  
        case A.SearchOperator.In:
          return SearchOperator.In;    
        case A.SearchOperator.Between:
          return SearchOperator.Between;
        // Archive operators with no full-text counterpart throw. Group operators are never
        // produced by this mapping.
        default:
          throw new ArgumentException(string.Format(@"The operator '{0}' is not supported for fulltext-searches.", op), "op");
      }
    }

    /// <summary>
    /// The rules are: groups accept any count, Between needs exactly 2, In needs at least 1, and
    /// every other operator needs exactly 1.
    /// </summary>
    private static bool CheckValueNumber(SearchOperator op, int parameterCount)
    {
      if ((op == SearchOperator.GroupBegin) || (op == SearchOperator.GroupEnd))
        return true;

      if (op == SearchOperator.Between)
        return (parameterCount == 2);

      if (op == SearchOperator.In)
        return (parameterCount >= 1);

      return (parameterCount == 1);
    }
  }
}

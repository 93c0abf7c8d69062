/*
 * Turns form search fields into SQL condition fragments plus the parameter values that go with
 * them. MakeSqlCondition is the entry point. It works out the column key and a base parameter
 * name, then passes SearchParameterField instances to MakeSqlConditionSearchParameterField and
 * SearchDateField instances to queryStringForDateSearch; it handles all other fields by their
 * operator string. Every search value goes through parameter, which adds a Param to the caller's
 * list and returns the placeholder name written into the SQL text, so the text and the list stay
 * in step. The remaining helpers map operators, join conditions with and/or, and create group
 * markers.
 */
using inPoint.Common;
using Nornenia.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Nornenia.Forms.Search
{
    public static class SearchFieldExtensions
    {
        /// <summary>
        /// Separator between the values of an "in" search, e.g. "a,b,c" becomes three parameters in
        /// MakeSqlCondition and queryStringForDateSearch.
        /// </summary>
        public static char SplitCharIn => ',';
        /// <summary>
        /// Separator between the two bounds of a "between" value in MakeSqlCondition, e.g.
        /// "1990|2000"; date searches split on the same '|' literal.
        /// </summary>
        public static char SplitCharBetween => '|';

        /// <summary>
        /// Gives the same ',' as SplitCharIn for any field, so callers can ask a field instance for
        /// its separator.
        /// </summary>
        public static char GetSplitCharIn(this IFormSearchField searchField)
        {
            return ',';
        }

        /// <summary>
        /// Gives the same '|' as SplitCharBetween for any field.
        /// </summary>
        public static char GetSplitCharBetween(this IFormSearchField searchField)
        {
            return '|';
        }

        /// <summary> Returns true if the search operator compares strings ("like" or "ilike").
        /// </summary>
        public static bool IsStringComparison(this IFormSearchField searchField)
        {
            // The comparison is exact and case-sensitive, so "LIKE" is not treated as a string
            // comparison; the result decides whether GetValueForNonDates keeps numeric input as
            // text.
            return (searchField.SearchOperator == "like" || searchField.SearchOperator == "ilike");
        }

        /// <summary>
        /// returns true for instances of SearchFTContextorField and SearchFTField
        /// </summary>
        public static bool IsFulltextField(this IFormSearchField searchField)
        {
            return (searchField is SearchFTContextorField) || (searchField is SearchFTField);
        }

        /// <summary> Extends IFormSearchField objects with a parenthesis starting marker instance 
        /// </summary>
        public static IFormSearchField CreateGroupBegin(this IFormSearchField searchField, SearchFieldOccurance occurance)
        {
            // The marker is a new SearchTextField that doesn't depend on the extended field;
            // GroupBegin is stored both as column and operator text, and the given occurrence
            // decides how the group joins what precedes it.
            SearchTextField searchFieldMarker = new SearchTextField();
            searchFieldMarker.ColumnName = SearchFieldOperator.GroupBegin.ToString();
            searchFieldMarker.SearchOperator = SearchFieldOperator.GroupBegin.ToString();
            searchFieldMarker.Occurance = occurance;
            return searchFieldMarker;
        }

        /// <summary> Extends IFormSearchField objects with a parenthesis closing marker instance
        /// </summary>
        public static IFormSearchField CreateGroupEnd(this IFormSearchField searchField)
        {
            SearchTextField searchFieldMarker = new SearchTextField();
            searchFieldMarker.ColumnName = SearchFieldOperator.GroupEnd.ToString();
            searchFieldMarker.SearchOperator = SearchFieldOperator.GroupEnd.ToString();
            // A closing marker always carries the And occurrence.
            searchFieldMarker.Occurance = SearchFieldOccurance.And;
            return searchFieldMarker;
        }

        /// <summary>
        /// Translates SearchFieldOperator values to their SQL operator string.
        /// Operators without an own translation return "=".
        /// </summary>
        public static string QueryOperator(this SearchFieldOperator op)
        {
            // IsNull maps to "is" only; the "null" or "not null" part must be added by the code
            // that builds the condition.
            switch (op)
            {
                case SearchFieldOperator.Equal:
                    return "=";
                case SearchFieldOperator.Greater:
                    return ">";
                case SearchFieldOperator.GreaterOrEqual:
                    return ">=";
                case SearchFieldOperator.Less:
                    return "<";
                case SearchFieldOperator.LessOrEqual:
                    return "<=";
                case SearchFieldOperator.Like:
                    return "like";
                case SearchFieldOperator.In:
                    return "in";
                case SearchFieldOperator.Between:
                    return "between";
                case SearchFieldOperator.GroupBegin:
                    return "(";
                case SearchFieldOperator.IsNull:
                    return "is";
                case SearchFieldOperator.GroupEnd:
                    return ")";
                default:
                    return "=";
            }
        }

        /// <summary> Translates a query string to a proper SearchFieldOperator enum value.
        /// </summary>
        public static SearchFieldOperator QueryOperatorFromString(this string op)
        {
            // Matching is exact and case-sensitive; null, "LIKE" or any unknown text all give
            // Equal, so such input can't be told apart from "=". Each string produced by
            // QueryOperator maps back to the same enum value here.
            if (op != null)
            {
                switch (op)
                {
                    case "=":
                        return SearchFieldOperator.Equal;
                    case ">":
                        return SearchFieldOperator.Greater;
                    case ">=":
                        return SearchFieldOperator.GreaterOrEqual;
                    case "<":
                        return SearchFieldOperator.Less;
                    case "<=":
                        return SearchFieldOperator.LessOrEqual;
                    case "like":
                        return SearchFieldOperator.Like;
                    case "in":
                        return SearchFieldOperator.In;
                    case "between":
                        return SearchFieldOperator.Between;
                    case "is":
                        return SearchFieldOperator.IsNull;
                    case "(":
                        return SearchFieldOperator.GroupBegin;
                    case ")":
                        return SearchFieldOperator.GroupEnd;
                    default:
                        return SearchFieldOperator.Equal;
                }
            }
            return SearchFieldOperator.Equal;
        }

        public static string QueryOccurance(this IFormSearchField searchField)
        {
            // Same as the two-argument overload with skipOccurance false.
            return QueryOccurance(searchField, false);
        }

        /// <summary>
        /// Translates SearchFieldOccurance values to their SQL query string.
        /// </summary>
        public static string QueryOccurance(this IFormSearchField searchField, bool skipOccurance)
        {
            // And gives " and ", Or gives " or ", and any other occurrence gives ""; skipOccurance
            // true gives "" whatever the occurrence. The spaces on both sides let the result go
            // straight between two conditions.
            return skipOccurance ? "" : (searchField.Occurance != SearchFieldOccurance.And
                                        ? (searchField.Occurance != SearchFieldOccurance.Or
                                            ? ""
                                            : " or " )
                                        : " and " );
        }

        /// <summary>
        /// Returns the fulltext search field of the form, or a null reference if 
        /// the form contains no or more than one SearchFTField.
        /// </summary>
        public static SearchFTField GetSearchFTField(this BaseFormData baseForm)
        {
            // All SearchFTField controls are collected first, so a form with two of them gives
            // null just like a form with none.
            var searchFields = baseForm.GetControlsByType<SearchFTField>().ToArray();
            if (searchFields.Length == 1)
                return searchFields[0];
            else
                return null;
        }

        /// <summary>
        /// Builds a condition from the typed Operator and Values array. Parameter names are
        /// paramName plus the field's Index plus an optional suffix, e.g. paramName "bookYear",
        /// Index 2, In with three values gives bookYear20, bookYear21 and bookYear22 before prefix
        /// handling.
        /// </summary>
        public static string MakeSqlConditionSearchParameterField(this SearchParameterField searchField, string fieldName, string paramName, DBAccess.FieldType dataType, DatabaseType dbType, ref List<Param> dbParams)
        {
            var op = searchField.Operator;
            var searchVals = searchField.Values;
            bool useNot = searchField.UseNotOperator;
            StringBuilder sbQueryString = new StringBuilder();

            // When IsNull() reports true for Equal or Like, the result is a null test with no
            // parameter; other operators continue below with the field's values.
            if ((searchField.IsNull()))
            {
                // For Equal or Like a null value becomes a null test on the column fieldName.
                if (op == SearchFieldOperator.Equal || op == SearchFieldOperator.Like)
                {                    
                    sbQueryString.AppendFormat("wb.{0} IS {1} NULL",
                        fieldName,                        
                        useNot ? "not " : "");
                    return sbQueryString.ToString();
                }
            }


            var index = searchField.Index;
            if (op == SearchFieldOperator.In)
            { 
                // With useNot the "not " goes before the column, e.g. "not wb.col in (p0, p1)"; ix
                // is pre-incremented, so the first value gets suffix "0".
                sbQueryString.AppendFormat("{0}wb.{1} {2} (", useNot ? "not " : "", fieldName, QueryOperator(op));
                var i = 0;
                var ix = -1;
                foreach (var value in searchField.Values)
                {
                    if (i != 0)
                        sbQueryString.Append(", ");

                    sbQueryString.Append(parameter(dbType, dbParams, addIndex(paramName, index, (++ix).ToString()), value));
                    i++;
                }
                sbQueryString.AppendFormat(")");
            }
            else if (op == SearchFieldOperator.Between)
            {
                // Between needs exactly two values, which get suffixes "1" and "2", e.g.
                // bookYear21 and bookYear22 for Index 2.
                if (searchField.Values.Length != 2)
                    throw new ApplicationException("Field " + fieldName + " must have exactly two search properties.");

                sbQueryString.AppendFormat("{0}wb.{1} BETWEEN {2} AND {3}",
                    useNot ? "not " : "", fieldName, 
                    parameter(dbType, dbParams, addIndex(paramName, index, "1"), searchField.Values[0]),
                    parameter(dbType, dbParams, addIndex(paramName, index, "2"), searchField.Values[1]));
            }
            else if (op == SearchFieldOperator.IsNull)
            {
                // Adds no parameter; Values is not read for this operator.
                sbQueryString.AppendFormat("wb.{1} IS {0} NULL",
                    (useNot ? "not " : ""),
                    fieldName);
            }
            else 
            {
                // Every other operator needs exactly one value, otherwise an ApplicationException
                // names the field and operator.
                if (searchField.Values.Length != 1)
                    throw new ApplicationException($"Field {fieldName} must have exactly one search property for operator {op.ToString()}.");

                // A value that is not a string gives null here, so the wildcard check below only
                // ever sees text values.
                string stringValue = searchField.Values[0] as string;
                if (op == SearchFieldOperator.Like && stringValue != null)
                {
                    //Convert for wildcards

                    if (stringValue.Contains(Constants.tmpWildcardExtensionBack) ||
                        stringValue.Contains(Constants.tmpWildcardExtensionFront) ||
                        stringValue.Contains(Constants.tmpWildcardExtensionBoth) ||
                        stringValue.Contains("*") && dbType == DatabaseType.PostgreSql)
                    {
                        // Because && binds tighter than ||, a plain '*' only leads here on
                        // PostgreSQL, while the temporary wildcard markers lead here on any
                        // database. The like condition is then written with ESCAPE '*', and the
                        // parameter name has no extra suffix, e.g. bookYear2.
                        sbQueryString.AppendFormat("{0}wb.{1} {2} {3} {4}",
                            useNot ? "not " : "", fieldName, QueryOperator(op),
                            parameter(dbType, dbParams, addIndex(paramName, index, null), searchField.Values[0]),
                            "ESCAPE '*'");
                        return sbQueryString.ToString();
                    }
                }

                // With useNot, the whole comparison is negated as "NOT wb.col op param"; the
                // parameter gets the name paramName plus Index with no further suffix.
                sbQueryString.AppendFormat(
                    useNot
                    ? (op == SearchFieldOperator.IsNull
                        ? "wb.{0} {1} not null" 
                        : "NOT wb.{0} {1} {2}"
                      )
                    : "wb.{0} {1} {2}",
                    fieldName, QueryOperator(op), parameter(dbType, dbParams, addIndex(paramName, index, null), searchField.Values[0])
                    );
            }
            return sbQueryString.ToString();
        }

        /// <summary> builds the SQL condition string for this searchField and adds its values to dbParams,
        /// e.g. 'wb.bookYear = @bookYear0'.
        /// A non-empty prefix is joined to the column name with a '.'.
        /// </summary>
        public static string MakeSqlCondition(this IFormSearchField searchField, string prefix, DBAccess.FieldType dataType, DatabaseType dbType, ref List<Param> dbParams, bool allowSearchFromLink)
        {
            // The column key is derived here. With allowSearchFromLink, column "sysJoinID" and a
            // prefix such as "L3", the key becomes "RelEntryID3". Otherwise a prefix "t" and
            // column "bookYear" give "t.bookYear", and an empty prefix gives "bookYear". In the
            // first case prefix must be non-empty, because prefix[0] is read.
            var fieldKey = allowSearchFromLink && searchField.ColumnName == "sysJoinID" && prefix[0] == 'L'
              ? ("RelEntryID" + prefix.Substring(1))
              : string.IsNullOrEmpty(prefix) ? searchField.ColumnName : (prefix + '.' + searchField.ColumnName);
          // parameter names must not contain dots
          string paramFieldName = fieldKey.Replace('.', '_');
          // On Oracle a name longer than 27 characters is cut to 23 and given a four-digit random
          // suffix, padded with zeros, giving exactly 27 characters. The per-parameter index
          // digits from addIndex come after that.
          if (dbType.IsOracle() && paramFieldName.Length > 27)
          {
            var shortParamField = paramFieldName.Substring(0, 23);
            var randomSuffix = new Random().Next(9999); // hope that there are no more than 9999 identically shortened searchField columnnames
            paramFieldName = shortParamField + randomSuffix.ToString().PadLeft(4, '0'); 
          }
          
          // The counter is shared by all parameters of this condition; addIndex pre-increments it,
          // so the first name ends in 0 and the next in 1, e.g. bookYear0 and bookYear1 for a
          // between search.
          var sqlParamIndex = -1;

          // Parameter fields get the unprefixed-by-wb key and the name after dot replacement and
          // any Oracle shortening.
          if (searchField is SearchParameterField searchParameterField)
            return MakeSqlConditionSearchParameterField(searchParameterField, fieldKey, paramFieldName, dataType, dbType, ref dbParams);

          // case for date-search with from day X to day Y
          if (searchField is SearchDateField)
          {
            // A null Value is passed on as an empty string; the date search gets the key but
            // builds its own parameter base name.
            var dateParamValue = searchField.Value == null ? "" : searchField.Value.ToString();
            return queryStringForDateSearch(searchField, fieldKey, dateParamValue, dbType, ref dbParams);
          }
          // The operator text is written into the SQL as given, so it must be one the database
          // understands or one of the special values handled below.
          switch (searchField.SearchOperator)
          {
            // "is" means "has a value". For text-like types an empty string also counts as no
            // value, so both '' and NULL are excluded; other types only exclude NULL. No parameter
            // is added.
            case "is":
              switch (dataType)
              {
                case DBAccess.FieldType.Memo:
                case DBAccess.FieldType.String:
                case DBAccess.FieldType.CascadingList:
                case DBAccess.FieldType.MultipleValues:
                case DBAccess.FieldType.Hyperlink:
                case DBAccess.FieldType.Attachment:
                  return string.Format("(wb.{0} <> '' and wb.{0} is not null)", fieldKey);
                default:
                  return string.Format("(wb.{0} is not null)", fieldKey, searchField.SearchOperator);
              }
            case "like":
            case "ilike":
              {
                  // Fields that are not SearchTextField use a back wildcard and a case-insensitive
                  // search.
                  var searchTextField = searchField as SearchTextField;

                  var wildcardExtension = LikeSearchWildCard.Back;
                  var caseSensitive = false;
                  if (searchTextField != null)
                  {
                      wildcardExtension = searchTextField.WildcardExtension;
                      caseSensitive = searchTextField.IsCaseSensitive;
                  }

                  // Because like and ilike count as string comparisons, numeric types keep their
                  // text here, with ',' turned into '.'. The wildcard marker is then added
                  // according to wildcardExtension.
                  var paramFieldValue = GetValueForNonDates(searchField.Value.ToString(), dataType, searchField.IsStringComparison()).ToString();
                  paramFieldValue = addWildCard(paramFieldValue, wildcardExtension);
                  string query = string.Empty;
                  // The case-sensitive path compares the column as it is. The other path
                  // upper-cases both the column in SQL and the value with the current culture's
                  // ToUpper, so "smith" matches "Smith".
                  if (caseSensitive)
                  {
                      if (searchField is SearchNumericField)
                          query = string.Format("wb.{0} {1} {2}", fieldKey, searchField.SearchOperator, parameter(dbType, dbParams, addIndex(paramFieldName, ref sqlParamIndex), paramFieldValue));
                      else
                          query = string.Format("wb.{0} {1} {2}",
                                              fieldKey,
                                              searchField.SearchOperator,
                                              parameter(dbType, dbParams, addIndex(paramFieldName, ref sqlParamIndex), paramFieldValue));
                  }
                  else
                  {
                      query = string.Format("UPPER(wb.{0}) {1} {2}",
                                              fieldKey,
                                              searchField.SearchOperator,
                                              parameter(dbType, dbParams, addIndex(paramFieldName, ref sqlParamIndex), paramFieldValue.ToUpper()));
                  }
                  // In this method "ilike" gives the same comparison as "like", wrapped in NOT
                  // (...).
                  if (searchField.SearchOperator == "ilike")
                    return string.Format("NOT ({0})", query, fieldKey);
                  else
                    return query;
              }   
            case "between":
              // Example: value "1990|2000" on a Long column gives "wb.bookYear between bookYear0
              // and bookYear1", with the longs 1990 and 2000 as parameter values. A value without
              // exactly one '|' throws.
              string[] testDateValue = searchField.Value.ToString().Split(SplitCharBetween);
              if (testDateValue.Length != 2)
                throw new ApplicationException("Field " + fieldKey + " must have exactly two values: " + searchField.Value.ToString() + ".");
                  
              return string.Format("wb.{0} between {1} and {2}", fieldKey,
                parameter(dbType, dbParams, addIndex(paramFieldName, ref sqlParamIndex), GetValueForNonDates(testDateValue[0], dataType, searchField.IsStringComparison())),
                parameter(dbType, dbParams, addIndex(paramFieldName, ref sqlParamIndex), GetValueForNonDates(testDateValue[1], dataType, searchField.IsStringComparison())));                      
            case "in":
            case Constants.SearchOperator_NotIn:
               // Each comma-separated item becomes its own parameter, numbered in order by the
               // shared counter; the not-in operator wraps the whole list in NOT (...).
               string[] multiValues = searchField.Value.ToString().Split(SplitCharIn);
                StringBuilder inStatement = null;
                foreach (var item in multiValues)
                {
                  if (inStatement == null)
                  {
                    inStatement = new StringBuilder(string.Concat(fieldKey, " ", searchField.SearchOperator, " ("));
                  }
                  else
                  {
                    inStatement.Append(", ");
                  }
                  inStatement.Append(parameter(dbType, dbParams, addIndex(paramFieldName, ref sqlParamIndex), GetValueForNonDates(item, dataType, searchField.IsStringComparison())));
                }
                inStatement.Append(")");
                if (searchField.SearchOperator == Constants.SearchOperator_NotIn)
                  return string.Format("NOT ({0})", inStatement.ToString(),fieldKey);
                else
                  return inStatement.ToString();
            default:
              // Any other operator text, e.g. ">=", is placed between column and parameter. The
              // NotEquals constant is written as given and the result is wrapped in NOT (...).
              string rtnVal = string.Format("wb.{0} {1} {2}", fieldKey, searchField.SearchOperator,
                parameter(dbType, dbParams, addIndex(paramFieldName, ref sqlParamIndex), GetValueForNonDates(searchField.Value.ToString(), dataType, searchField.IsStringComparison())));
              if (searchField.SearchOperator == Constants.SearchOperator_NotEquals)
                return string.Format("NOT ({0})", rtnVal, fieldKey);
              else
                return rtnVal;
          }
        }

        /// <summary> creates a query string for date value searches and date ranges.
        /// The value holds up to three parts split by '|': the first date, the second date and the date pattern.
        /// </summary>
        /// <exception cref="ApplicationException"></exception>
        static string queryStringForDateSearch(this IFormSearchField searchField
                                              , string fieldKey
                                              , string dateParamValue
                                              , DatabaseType dbType
                                              , ref List<Param> dbParams)
        {
          // The parameter base name is derived again from the key without Oracle shortening, and
          // the counter restarts at -1, so names end in 0, 1, 2 and so on.
          var paramFieldName = fieldKey.Replace('.', '_');          
          var sqlParamIndex = -1;
          // "is" tests only for NULL on dates and adds no parameter.
          if (searchField.SearchOperator == "is")
            return string.Format("(wb.{0} is not null)", fieldKey);

          // The value holds up to three '|'-separated parts: first date, second date, pattern. The
          // pattern picks the culture for Convert.ToDateTime through CultureInfoForString, and a
          // fourth part throws.
          string[] dateValues = dateParamValue.Split('|');
          string minValue = dateValues[0];
          string maxValue = dateValues.Length > 1 ? dateValues[1] : null;
          CultureInfo clt = CultureInfoForString(dateValues.Length > 2 ? dateValues[2] : null);
          if (dateValues.Length > 3)
            throw new ApplicationException("Date search field " + fieldKey + " must have exactly two values: " + dateParamValue + ".");

          // Between and NotEquals both become day ranges. NotEquals uses the first date as both
          // bounds and prefixes "not ", so it excludes that whole day; between needs a non-empty
          // second date.
          if (searchField.SearchOperator == "between" || searchField.SearchOperator == Constants.SearchOperator_NotEquals)
          {
            if (searchField.SearchOperator == Constants.SearchOperator_NotEquals)
              maxValue = minValue;
            if (string.IsNullOrEmpty(maxValue))
              throw new ApplicationException("Date search field " + fieldKey + " must have exactly two values: " + dateParamValue + ".");

            // The upper bound is moved to the end of its day, so records at any time on the last
            // day still match.
            DateTime maxDate = dateAtTheEndOfDay(Convert.ToDateTime(maxValue, clt));
            return (searchField.SearchOperator == Constants.SearchOperator_NotEquals ? "not " : "")
              + dateRangeQueryString(fieldKey, Convert.ToDateTime(minValue, clt), maxDate, paramFieldName, ref sqlParamIndex, dbType, dbParams);
          }

          // "=" on a date matches the whole day, from the parsed value up to 23:59:59 of that day.
          if (searchField.SearchOperator == "=")
          {
            DateTime date = Convert.ToDateTime(minValue, clt);
            return dateRangeQueryString(fieldKey, date, dateAtTheEndOfDay(date), paramFieldName, ref sqlParamIndex, dbType, dbParams);
          }

          // Each comma-separated date in the first part becomes its own day range, and the ranges
          // are joined with " or " in parentheses. With three dates this uses parameters ending in
          // 0 to 5, and not-in puts "not " before the parentheses.
          if (searchField.SearchOperator == "in" || searchField.SearchOperator == Constants.SearchOperator_NotIn)
          {
            StringBuilder inStatement = null;
            foreach (var item in minValue.Split(SplitCharIn))
            {
              if (inStatement == null)
              {
                inStatement = new StringBuilder((searchField.SearchOperator == Constants.SearchOperator_NotIn ? "not " : "") + "(");
              }
              else
              {
                inStatement.Append(" or ");
              }

              DateTime date = Convert.ToDateTime(item, clt);
              inStatement.Append(dateRangeQueryString(fieldKey, date, dateAtTheEndOfDay(date), paramFieldName, ref sqlParamIndex, dbType, dbParams));
            }
            inStatement.Append(")");
            return inStatement.ToString();
          }

          // ">" and "<=" compare with the end of the day, so ">" skips the whole given day and
          // "<=" includes all of it; "<" and ">=" use the parsed value, which is midnight for a
          // date-only text.
          DateTime searchDate = Convert.ToDateTime(minValue, clt);
          if (searchField.SearchOperator == ">" || searchField.SearchOperator == "<=")
            searchDate = dateAtTheEndOfDay(searchDate);
          return string.Format("wb.{0} {1} {2}", fieldKey, searchField.SearchOperator,
            parameter(dbType, dbParams, addIndex(paramFieldName, ref sqlParamIndex), searchDate));
        }

        /// <summary>
        /// With a pattern, the invariant culture is cloned, because InvariantCulture itself is
        /// read-only, and its ShortDatePattern is set to the pattern. Without one, the current
        /// culture is used for parsing.
        /// </summary>
        public static CultureInfo CultureInfoForString(string datePattern)
        {
            CultureInfo cultureInfo = null;
            if (!string.IsNullOrEmpty(datePattern))
            {
                cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                cultureInfo.DateTimeFormat.ShortDatePattern = datePattern;
            }
            else
                cultureInfo = CultureInfo.CurrentCulture;
            return cultureInfo;
        }



        static DateTime dateAtTheEndOfDay(DateTime thisDate)
        {
          // The time is dropped first and 86399 seconds are added, giving 23:59:59 of the same
          // day.
          return thisDate.Date.AddSeconds(86399);
        }

        /// <summary>
        /// The two bounds take two consecutive numbers from the shared counter, e.g. a counter at
        /// -1 gives names ending in 0 and 1 and leaves the counter at 1.
        /// </summary>
        static string dateRangeQueryString(string fieldKey, DateTime minDate, DateTime maxDate, string paramFieldName, ref int sqlParamIndex, DatabaseType dbType, List<Param> dbParams)
        {
          return String.Format("wb.{0} between {1} and {2}", fieldKey,
               parameter(dbType, dbParams, addIndex(paramFieldName, ref sqlParamIndex), minDate),
               parameter(dbType, dbParams, addIndex(paramFieldName, ref sqlParamIndex), maxDate)
               );
        }

        /// <summary>
        /// converts search value strings into values of the field's data type to pass them as SQL parameters.
        /// Numeric values are returned unconverted for string comparisons.
        /// </summary>
        public static object GetValueForNonDates(string value, DBAccess.FieldType dataType, bool useStringComparison)
        {
            // Floating types accept both ',' and '.' as decimal separator, e.g. "3,5" becomes 3.5.
            // Integer types are parsed with long.Parse after the same replacement, so their input
            // must be whole numbers such as "42". Text types and unlisted types come back
            // unchanged.
            switch (dataType)
            {
                case DBAccess.FieldType.String:
                case DBAccess.FieldType.Memo:
                case DBAccess.FieldType.CascadingList:
                case DBAccess.FieldType.MultipleValues:
                    return value;
                case DBAccess.FieldType.Double:
                case DBAccess.FieldType.TimeSpan:
                case DBAccess.FieldType.Currency:
                case DBAccess.FieldType.Float:
                    value = value.Replace(',', '.');
                    if (useStringComparison)
                        return value;
                    else
                        return double.Parse(value, CultureInfo.InvariantCulture.NumberFormat);
                case DBAccess.FieldType.Long:
                case DBAccess.FieldType.Integer:
                case DBAccess.FieldType.YesNo:
                case DBAccess.FieldType.Byte:
                case DBAccess.FieldType.Short:
                    value = value.Replace(',', '.');
                    if (useStringComparison)
                        return value;
                    else
                        return long.Parse(value, CultureInfo.InvariantCulture.NumberFormat);
                case DBAccess.FieldType.Date:
                case DBAccess.FieldType.Time:
                    // Date and Time fields must be routed to queryStringForDateSearch, which
                    // MakeSqlCondition does for SearchDateField; any other path with these types
                    // ends here.
                    throw new ArgumentOutOfRangeException("Dates are not yet implemented in MakeSqlSearchValue()", "MakeSqlSearchValue() must be extended to implement proper conversion of search values with automatic parsing of ExactDateTime values into records of least hit lists.");
                default:
                    return value;
            }
        }

        /// <summary>
        /// CheckParamPrefix may change the name; that adjusted name is stored in the Param and also
        /// returned for the SQL text, so the two always match. Params are appended in the order the
        /// conditions are built.
        /// </summary>
        static string parameter(DatabaseType dbType, List<Param> dbParams, string paramName, object paramValue)
        {
            var paramStr = paramName;
            DBAccess.CheckParamPrefix(ref paramStr, false, dbType);
            dbParams.Add(new Param(paramStr, paramValue));
            return paramStr;
        }

        /// <summary>
        /// Null and non-string values pass through unchanged; strings go to the string overload.
        /// </summary>
        static object addWildCard(object value, LikeSearchWildCard wb)
        {
            if (value == null)
                return value;
            if (value is string)
                return addWildCard(value as string, wb);
            else
                return value;
        }

        static string addWildCard(string value, LikeSearchWildCard wb)
        {
            // A value that already contains the marker is returned as it is, so the marker isn't
            // added twice. Otherwise Back puts it after the text, Front before it and Both on both
            // sides, while None or an undefined enum value leaves the text unchanged.
            if(value.Contains(Constants.tmpWildcardExtensionBoth))
            {
                return value;
            }
            switch(wb)
            {
                case LikeSearchWildCard.Back:
                    return value + Constants.tmpWildcardExtensionBoth;
                case LikeSearchWildCard.Front:
                    return Constants.tmpWildcardExtensionBoth + value;
                case LikeSearchWildCard.Both:
                    return Constants.tmpWildcardExtensionBoth + value + Constants.tmpWildcardExtensionBoth;
                case LikeSearchWildCard.None:
                    return value;
            }
            return value;
        }

        /// <summary>
        /// Joins base name, the field's index and an optional suffix, e.g. ("bookYear", 2, "1")
        /// gives "bookYear21" and ("bookYear", 2, null) gives "bookYear2".
        /// </summary>
        static string addIndex(string prefix, int parentIndex, string index)
        {
            if (index != null)
                return prefix + parentIndex.ToString() + index;
            else
                return prefix + parentIndex.ToString();
        }

        /// <summary>
        /// Increments the caller's counter before use, so a counter at -1 gives "bookYear0" and
        /// leaves the counter at 0 for the next call.
        /// </summary>
        static string addIndex(string prefix, ref int sqlParamIndex)
        {
            sqlParamIndex++;
            return prefix + sqlParamIndex.ToString();
        }
    }
}

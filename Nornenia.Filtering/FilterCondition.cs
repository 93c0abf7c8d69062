/*
 * Evaluates one condition against a content's value: IsMatch asks the caller's getValue delegate
 * for the value of Name, Compare tests it, and Not flips the outcome. Compare settles Exists and
 * missing values first, then compares Number, DateTime and Boolean values as those types, and
 * otherwise compares case-insensitive invariant-culture text, ending in CompareResult.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Nornenia.Filtering
{
    /// <summary>
    /// One condition: the value of the property Name (read from the content) compared with Value by
    /// Operator as ValueType; Not negates the result. A missing value (null) matches only a negated
    /// condition, except for Exists.
    /// </summary>
    public partial class FilterCondition
    {
        public FilterCondition() { }

        public FilterCondition(string name, bool not, FilterOperator op, FilterValueType valueType, string value)
        {
            Name = name;
            Not = not;
            Operator = op;
            ValueType = valueType;
            Value = value;
        }

        public string Name { get; set; }
        public bool Not { get; set; }
        public FilterOperator Operator { get; set; }
        public FilterValueType ValueType { get; set; }
        public string Value { get; set; }

        public bool IsMatch(Func<string, object> getValue)
        {
            // The delegate is called once per evaluation and may return null or DBNull for a
            // missing value.
            object actual = getValue(Name);
            bool result = Compare(actual);
            return Not ? !result : result;
        }

        private bool Compare(object actual)
        {
            if (Operator == FilterOperator.Exists)
            {
                // An empty string counts as missing, while a string of spaces counts as present.
                return actual != null && actual != DBNull.Value && !(actual is string s && s.Length == 0);
            }
            if (actual == null || actual == DBNull.Value)
            {
                return false;
            }

            int cmp;
            switch (ValueType)
            {
                // Value must parse with the invariant culture or this throws FormatException; for
                // example actual 5 and Value "10" give cmp -1, so Less matches.
                case FilterValueType.Number:
                    cmp = Convert.ToDecimal(actual, CultureInfo.InvariantCulture).CompareTo(decimal.Parse(Value, CultureInfo.InvariantCulture));
                    return CompareResult(cmp);
                case FilterValueType.DateTime:
                    cmp = Convert.ToDateTime(actual, CultureInfo.InvariantCulture).CompareTo(DateTime.Parse(Value, CultureInfo.InvariantCulture));
                    return CompareResult(cmp);
                case FilterValueType.Boolean:
                    // false sorts before true, so Greater matches only an actual true against
                    // Value "false".
                    cmp = Convert.ToBoolean(actual, CultureInfo.InvariantCulture).CompareTo(bool.Parse(Value));
                    return CompareResult(cmp);
            }

            string text = Convert.ToString(actual, CultureInfo.InvariantCulture);
            // A null Value acts as empty, so Contains, BeginsWith and EndsWith then match any
            // present value.
            string value = Value ?? string.Empty;
            switch (Operator)
            {
                case FilterOperator.Contains:
                    return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                case FilterOperator.BeginsWith:
                    return text.StartsWith(value, StringComparison.OrdinalIgnoreCase);
                case FilterOperator.EndsWith:
                    return text.EndsWith(value, StringComparison.OrdinalIgnoreCase);
                case FilterOperator.Regex:
                    return Regex.IsMatch(text, value, RegexOptions.IgnoreCase);
            }
            // Text compares character by character, so "10" is less than "9" here.
            return CompareResult(string.Compare(text, value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Contains, BeginsWith, EndsWith and Regex get here only from the typed branches, so on a
        /// Number, DateTime or Boolean condition they throw.
        /// </summary>
        private bool CompareResult(int cmp)
        {
            switch (Operator)
            {
                case FilterOperator.Equal: return cmp == 0;
                case FilterOperator.NotEqual: return cmp != 0;
                case FilterOperator.Greater: return cmp > 0;
                case FilterOperator.GreaterOrEqual: return cmp >= 0;
                case FilterOperator.Less: return cmp < 0;
                case FilterOperator.LessOrEqual: return cmp <= 0;
            }
            throw new NotSupportedException("The operator '" + Operator + "' is not supported for " + ValueType + " values.");
        }

        public override string ToString()
        {
            // For example Name "Status", Not set, Equal, Value "Open", String gives "Status not
            // Equal 'Open' (String)".
            return $"{Name}{(Not ? " not" : "")} {Operator} '{Value}' ({ValueType})";
        }
    }
}

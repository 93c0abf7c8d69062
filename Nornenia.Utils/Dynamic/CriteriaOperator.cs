namespace Nornenia.Utils.Dynamic
{
    /// <summary>
    /// Comparison operators of query conditions, as the SQL text the command builders take
    /// (<c>update.AddCondition(column, CriteriaOperator.EqualTo, value)</c>).
    /// </summary>
    public static partial class CriteriaOperator
    {
        public const string EqualTo = "=";
        public const string NotEqualTo = "<>";
        public const string LessThan = "<";
        public const string LessThanOrEqualTo = "<=";
        public const string GreaterThan = ">";
        public const string GreaterThanOrEqualTo = ">=";
    }
}

namespace Nornenia.Archive
{
    /// <summary>
    /// Comparison of a search parameter against an index field in archive searches. Several callers use
    /// other names for the same comparison; each points at one value. GroupBegin/GroupEnd open and close
    /// a bracket and carry no field.
    /// </summary>
    public enum SearchOperator
    {
        Equal = 1,
        Equals = Equal,
        eqAND = Equal,
        Like = 2,
        Greater = 3,
        GreaterThan = Greater,
        GreaterOrEqual = 4,
        /// <summary>Same as GreaterOrEqual (as UnifyWcf names it).</summary>
        GreaterThanEqual = GreaterOrEqual,
        Less = 5,
        LessThan = Less,
        LessOrEqual = 6,
        In = 7,
        Between = 8,
        IsNull = 9,
        NotEquals = 10,
        NotIn = 11,
        /// <summary>Same calendar day as the given date.</summary>
        Date = 12,
        GroupBegin = 100,
        GroupEnd = 101,
    }
}

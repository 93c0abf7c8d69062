namespace Nornenia.Filtering
{
    /// <summary>How a filter condition compares a content's value with the configured value.</summary>
    public enum FilterOperator
    {
        Equal,
        NotEqual,
        Contains,
        BeginsWith,
        EndsWith,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
        Exists,
        Regex
    }
}

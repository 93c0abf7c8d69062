namespace Nornenia.Filtering
{
    /// <summary>The type the configured value and the content's value are compared as.</summary>
    public enum FilterValueType
    {
        String,
        Number,
        DateTime,
        Boolean
    }
}

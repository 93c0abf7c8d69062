namespace Nornenia.Archive.Jobs
{
    /// <summary>Product a job belongs to; the job lists of the manager are filtered by it.</summary>
    public enum Product
    {
        schema_nornenia = 0,
        Custom = 1,
    }
}

namespace Nornenia.Archive
{
    /// <summary>Electronic form type of a content.</summary>
    public enum EFormType
    {
        Unknown = 0,
    }
}

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Names of the metadata values of items (data-contract side): PATH is the item's folder path
    /// as stored with in-memory items and in document descriptions.
    /// </summary>
    public static partial class MetadataDC
    {
        public const string PATH = "PATH";
    }
}

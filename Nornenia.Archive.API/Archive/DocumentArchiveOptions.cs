namespace Nornenia.Archive
{
    /// <summary>
    /// Storage options for a document that is stored or copied: an explicit storage scheme (0 = the unit's
    /// default) and an explicit retention time (null = the unit's default).
    /// </summary>
    public partial class DocumentArchiveOptions
    {
        public int ExplicitStorageSchemeId { get; set; }

        public int? ExplicitRetentionTimeMonths { get; set; }
    }
}

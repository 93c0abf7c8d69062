namespace HierarchyCommon
{
    /// <summary>
    /// Members of the repository that the hierarchy module (HierarchyModule) reads: the recycle-bin flag column and
    /// the template origin of the repository.
    /// </summary>
    public partial class Repository
    {
        /// <summary>
        /// Column of the repository table that marks a row as moved to the recycle bin (1) or live (0 / NULL);
        /// the hierarchy module sets it when items are recycled and restored.
        /// </summary>
        public string ValidFlagName { get; set; } = "FL_DELETED";

        /// <summary>Type code of the template the repository was created from (for example "DOC").</summary>
        public string OriginTemplateTypeCode { get; set; } = string.Empty;

        /// <summary>Access type of the repository's schema (for example "SCH_DATA_RO" for read-only data).</summary>
        public string AccessType { get; set; } = string.Empty;
    }
}

namespace HierarchyCommon
{
    /// <summary>Kind of a repository field for NorneniaWCF's admin API: a data column or a file (attachment) column.</summary>
    public enum FieldTypes
    {
        Data = 0,
        File = 1
    }

    public partial class AbstractRepositoryField
    {
        /// <summary>The kind of the field; data columns unless a derived field says otherwise.</summary>
        public virtual FieldTypes Type => FieldTypes.Data;
    }
}

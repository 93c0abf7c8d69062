namespace inPoint.Core.API.Folders
{
    public partial class FoldersAdapter
    {
        /// <summary>ETag of a folder: its hash code in quotes (format argument 0).</summary>
        public const string ETAGTEMPLATE = "\"{0}\"";
    }
}

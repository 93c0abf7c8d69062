namespace Nornenia.Common.Admin
{
    public partial class RepositoryDTO
    {
        // Members the WCF service (NorneniaWCF.AdminListGSRs) reads; not data members.

        /// <summary>Same as ComponentId.</summary>
        public string CompId => ComponentId;

        /// <summary>Component id of the site the repository belongs to (null unless a caller sets it).</summary>
        public string SiteCompId { get; set; }

        /// <summary>
        /// Database owner (schema) of the repository's table, for the kinds that have one
        /// (document, folder and lookup repositories); null for the others.
        /// </summary>
        public string Owner => (this as DocumentRepository)?.Owner ?? (this as FolderRepository)?.Owner ?? (this as LookupRepository)?.Owner;
    }
}

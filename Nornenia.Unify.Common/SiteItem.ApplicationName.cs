namespace Nornenia.Unify.Common
{
    // Added for the callers in part 014 (Nornenia.Unify.WCF.2.cs BuildSearchParams, helper unify2).
    public partial class SiteItem
    {
        /// <summary>
        /// Name of the client application that shows this site item (compared with the name of the
        /// calling application); null for sites every application shows.
        /// </summary>
        public string ApplicationName { get; set; }
    }
}

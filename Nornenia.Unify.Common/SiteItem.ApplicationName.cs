namespace Nornenia.Unify.Common
{
    // Read by UnifyWcf.BuildSearchParams.
    public partial class SiteItem
    {
        /// <summary>
        /// Name of the client application that shows this site item (compared with the name of the
        /// calling application); null for sites every application shows.
        /// </summary>
        public string ApplicationName { get; set; }
    }
}

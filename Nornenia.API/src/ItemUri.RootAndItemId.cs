namespace Nornenia.API
{
    public partial class ItemURI
    {
        /// <summary>
        /// Site-owner check that the WCF service (NorneniaWCF.IsSiteAdmin) hands to
        /// Manager.IsSiteAdmin: true only for the root item of a hierarchy. IsSiteAdmin passes the
        /// site (first level) of the uri, so the check grants no site rights by itself; root and
        /// tenant admins are checked separately by the service.
        /// </summary>
        public static bool IsGetRoot(ItemURI uri)
        {
            return uri != null && uri.IsRoot;
        }

        /// <summary>
        /// The numeric id of the addressed item: its first primary key (0 for a root uri or a
        /// key that is not a number). NorneniaWCF compares parent folders by it.
        /// </summary>
        public int ItemID
        {
            get
            {
                string key = FirstPrimaryKeyAsString;
                int id;
                return key != null && int.TryParse(key, out id) ? id : 0;
            }
        }
    }
}

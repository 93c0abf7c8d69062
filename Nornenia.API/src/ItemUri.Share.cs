namespace Nornenia.API
{
    public partial class ItemURI
    {
        /// <summary>
        /// Turns the URI of a shared document into the URI of the shared element: the EID (with its
        /// version and link) is removed, the share levels stay. The share table is keyed by the
        /// element, so this is the form its lookups take (CleanUpJob, share clean-up).
        /// </summary>
        public void ConvertToShare()
        {
            this.Eid = null;
            this.eidVersion = 0;
        }
    }
}

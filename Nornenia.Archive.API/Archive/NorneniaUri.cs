namespace Nornenia.Archive
{
    /// <summary>
    /// Parts of the "nornenia:" links to archive objects: protocol prefix and the object type tags
    /// (for a content: protocol + TPCe_CTL + ":" + content id).
    /// </summary>
    public static partial class NorneniaUri
    {
        public const string NORNENIA_URI_PROTOCOL = "nornenia://";

        /// <summary>Type tag of a content.</summary>
        public const string TPCe_CTL = "ctl";
    }
}

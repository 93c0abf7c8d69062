using ItemURI = Nornenia.API.ItemURI;

namespace Nornenia.Unify.UnifyApi
{
    /// <summary>
    /// Item-URI helpers of namespace Nornenia.Unify.UnifyApi (FoldersController imports it and not Nornenia.API).
    /// The work is done once, by Nornenia.API.ItemUriStringExtensions, which Nornenia.Unify.WCF and Nornenia.API use.
    /// </summary>
    public static partial class UnifyApiStringExtensions
    {
        /// <summary>The item URI of the text, or null when the text is empty or not an item URI.</summary>
        public static ItemURI ToItemURIOrDefault(this string itemUri)
        {
            return Nornenia.API.ItemUriStringExtensions.ToItemURIOrDefault(itemUri);
        }
    }
}

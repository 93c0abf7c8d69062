using Nornenia.API;

namespace Nornenia.Unify.WCF
{
    /// <summary>Item URI helpers of the Unify service.</summary>
    internal static class CommonHelper
    {
        /// <summary>The URI of the shared item itself: the share part of a share URI dropped. Null or empty stays as it is.</summary>
        internal static string ItemUriRemoveShare(string itemUri)
        {
            if (string.IsNullOrEmpty(itemUri))
            {
                return itemUri;
            }
            ItemURI uri = new ItemURI(itemUri);
            uri.RemoveShare();
            return uri.ToString();
        }
    }
}

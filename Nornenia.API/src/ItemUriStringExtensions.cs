using System;

namespace Nornenia.API
{
    public static class ItemUriStringExtensions
    {
        /// <summary>The item URI of the text, or null when the text is empty or not an item URI.</summary>
        public static ItemURI ToItemURIOrDefault(this string itemUri)
        {
            if (string.IsNullOrWhiteSpace(itemUri)) return null;
            try
            {
                return new ItemURI(itemUri);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace inPoint.Core.API.Docs
{
    /// <summary>Short forms of item URIs the document API names in its logs.</summary>
    public static partial class ShortUrl
    {
        /// <summary>Label of document URIs given by their archive id (EID).</summary>
        public const string EID_Prefix = Nornenia.API.ItemURI.PARAM_EID + ":";
    }
}

namespace soch.Common
{
    /// <summary>Item URI texts of the client framework (Extensions.CreateDocumentFromRecycleBinEntry).</summary>
    public static class Constants
    {
        /// <summary>Parameter that appends a document's EID to an item URI ("...@eid=&lt;eid&gt;"), as Nornenia.API.ItemURI writes it.</summary>
        public const string QueryParameterEID = "@" + Nornenia.API.ItemURI.PARAM_EID + "=";
    }
}

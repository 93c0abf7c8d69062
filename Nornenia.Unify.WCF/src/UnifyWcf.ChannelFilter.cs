namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf
    {
        /// <summary>
        /// The channel filter of the EMM module for element lists (ElementListResultBuilder's provider,
        /// DocListGetPostionForJumpTo). No EMM channel module is part of this build: there is no filter (null)
        /// for any request.
        /// </summary>
        private object FetchChannelDetail_EMMChannelsFilter(object request)
        {
            return null;
        }
    }
}

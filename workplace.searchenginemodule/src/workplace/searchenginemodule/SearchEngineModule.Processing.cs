using wpcommon.communication;

namespace workplace.searchenginemodule
{
    /// <summary>
    /// Link in the module chain (search box -> search engine -> result box) that the manager sets up;
    /// like the search box, the search engine does its work when called directly, not on messages.
    /// </summary>
    public partial class SearchEngineModule
    {
        protected override void DownstreamWork(ref Message m)
        {
        }

        protected override void UpstreamWork(ref Message m)
        {
        }
    }
}

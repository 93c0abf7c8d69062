namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    // NorneniaFTSearchWcf (Nornenia.Unify.WCF) attaches its Faulted handler to the proxy.
    public partial class NorneniaFTSearchClient
    {
        /// <summary>The channel's Faulted event (ClientBase implements ICommunicationObject.Faulted explicitly).</summary>
        public event System.EventHandler Faulted
        {
            add { ((System.ServiceModel.ICommunicationObject)this).Faulted += value; }
            remove { ((System.ServiceModel.ICommunicationObject)this).Faulted -= value; }
        }
    }
}

namespace Nornenia.WCF
{
    // UnifyWcf reads NorneniaWcfService.NorneniaHelper.WPManager.ServerSettings.ImageDocumentName.
    public partial class NorneniaWCF
    {
        /// <summary>Helper view of this service instance (its workplace manager side).</summary>
        public NorneniaWcfHelper NorneniaHelper
        {
            get { return new NorneniaWcfHelper(this); }
        }
    }

    /// <summary>
    /// What NorneniaWCF.NorneniaHelper gives: the workplace manager, i.e. the service instance itself, whose
    /// ServerSettings are the tenant's stored Unify server settings.
    /// </summary>
    public sealed class NorneniaWcfHelper
    {
        internal NorneniaWcfHelper(NorneniaWCF service)
        {
            WPManager = service;
        }

        public NorneniaWCF WPManager { get; private set; }
    }
}

using Nornenia.API;

namespace Nornenia.Unify.WCF
{
    /// <summary>A site as ListAdministrableSites returns it (UnifyWcf): the short item url of its root item.</summary>
    internal sealed class Site
    {
        public Site(ItemURI uri)
        {
            Uri = uri;
        }

        public ItemURI Uri { get; }

        /// <summary>The site's short item url (null for no uri).</summary>
        public string ItemUri => Uri?.ShortItemUrl;

        public override string ToString() => ItemUri;
    }
}

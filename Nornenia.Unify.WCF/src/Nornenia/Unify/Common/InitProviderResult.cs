using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// What a client gets when it starts (UnifyWcf.Bundle_InitProvider):
    /// sites, user, root/tenant-admin flags, server and client settings, and unless slim the favourite
    /// item URIs, the mail field settings and the search forms.
    /// </summary>
    [DataContract]
    public partial class InitProviderResult
    {
        [DataMember] public List<SiteItem> SiteItems { get; set; }
        [DataMember] public UnifyUser User { get; set; }
        [DataMember] public bool IsRoot { get; set; }
        [DataMember] public bool IsTenantAdmin { get; set; }
        [DataMember] public ServerSettings ServerSettings { get; set; }
        [DataMember] public ClientSettings ClientSettings { get; set; }
        [DataMember] public List<string> FavoriteItemUris { get; set; }
        [DataMember] public List<MailFieldViewSettings> MailFields { get; set; }
        [DataMember] public List<SearchFormInfo> SearchForms { get; set; }

        public override string ToString()
        {
            return $"User: {User?.ToString()}, IsRoot: {IsRoot}, IsTenantAdmin: {IsTenantAdmin}, SiteItems: {SiteItems?.Count}, "
                + $"FavoriteItemUris: {FavoriteItemUris?.Count}, MailFields: {MailFields?.Count}, SearchForms: {SearchForms?.Count}, "
                + $"ClientSettings: {ClientSettings}";
        }
    }
}

using Nornenia.API;
using Nornenia.Unify.WCF;
using Nornenia.WCF;

namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    /// <summary>
    /// What FolderTemplateUtils needs of the request besides Element_Get: the item the request names, the user,
    /// and the two services (UriInfos already carries all four).
    /// </summary>
    public partial interface IUriInfos
    {
        string ItemUri { get; }

        IPrincipalInfo Principal { get; }

        INorneniaWCF NorneniaWcf { get; }

        IUnifyWcf UnifyWcf { get; }
    }
}

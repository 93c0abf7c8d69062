using System.Threading.Tasks;
using Nornenia.Unify.Common;

namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    /// <summary>
    /// The folder a folder-template request is about, with the user and services it is read with.
    /// </summary>
    public partial interface IUriInfos
    {
        /// <summary>The element the item URI names (through the request's services).</summary>
        Task<HierarchyElement> Element_Get(string itemUri);
    }
}

using System.Threading.Tasks;
using Nornenia.API;

namespace inPoint.Core.API
{
    /// <summary>Rights checks of moving and copying items (source and target).</summary>
    public partial interface IItemValidations
    {
        Task<bool> CanMoveFolder(ItemURI sourceFolder, ItemURI targetFolder);

        bool CanMoveDocument(ItemURI sourceDocument, ItemURI targetFolder);

        bool CanCopyDocument(ItemURI sourceDocument, ItemURI targetFolder);
    }
}

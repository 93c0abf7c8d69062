using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using inPoint.Common;
using Nornenia.API;
using Nornenia.Security;
using Nornenia.Unify.Common;
using DocumentRights = Nornenia.Security.DocumentRights;

namespace Nornenia.ServiceModule
{
    /// <summary>
    /// What the item validations (move/copy of folders and documents) read and do through the
    /// services, and how they report: each service call returns its result or the exception it
    /// ended with; Show* report warnings, failures and missing rights to the caller
    /// (PampamWebServiceCallbacks: as ApiException).
    /// </summary>
    public partial interface IItemValidationsUtils_Callbacks
    {
        Task<(HierarchyElement, Exception)> Element_GetAsync(string itemUri);

        Task<(int, Exception)> Element_GetLevelCountAsync(string itemUri);

        Task<(List<ItemLink>, Exception)> ItemLinks_GetLinksInFolder(ItemURI targetFolderItemUriOrLink);

        Task<(NameUnique, Exception)> Document_ValidateNameForCreateAsync(string webDavName, string parentElementItemUri);

        Task<(HierarchyDocument, Exception)> Document_GetByItemUriAsync(string documentItemUri, bool returnDeleted = false);

        Task<(ElementFormat, Exception)> ElementFormat_GetByIdAsync(int ownerFormatId);

        Task<(NameUnique, Exception)> Element_ValidateNameForCreateAsync(string webDavName, string parentElementItemUri, int elementFormatId);

        Task<(string, Exception)> Document_MoveAsync(HierarchyDocument sourceDocument, string targetItemUri);

        Task<(string, Exception)> Document_CopyAsync(HierarchyDocument sourceDocument, string targetItemUri);

        Task<(string, Exception)> Element_MoveAsync(HierarchyElement sourceFolder, HierarchyElement targetFolder);

        bool Security_IsAllowed(string docUriOrLink, DocumentRights right);

        bool Security_IsAllowed(string itemUri, FolderRights right);

        void ShowWarning(string message, string caption, object payload);

        void ShowFailure(string message, string caption, object payload);

        void ShowNoRight(FolderRights folderRight, string caption, object payload);

        void ShowNoRight(DocumentRights documentRight, string caption, object payload);

        HierarchySiteType? GetSiteType(ItemURI itemUri);
    }
}

using System.Threading.Tasks;
using inPoint.Common;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Unify.Common;

namespace inPoint.Core.API
{
    /// <summary>
    /// The reads, checks and moves of a move/copy: Fetch* give null (after reporting a failure)
    /// when the item cannot be read; the (bool, ...) checks give true first when the operation must
    /// not go on.
    /// </summary>
    public partial interface IItemValidationUtils
    {
        Task<HierarchyElement> FetchHierarchyElement(ItemURI itemUri, string what);

        Task<HierarchyDocument> FetchHierarchyDocument(ItemURI itemUri, string what);

        Task<ElementFormat> FetchElementFormatById(int formatId, string what);

        /// <summary>
        /// A copy of the document whose field values are carried from the source format's fields
        /// to the target format's fields of the same common name; <paramref name="fieldFilter"/>
        /// (optional) names the common names to carry.
        /// </summary>
        HierarchyDocument MapByCommonName(HierarchyDocument document, ElementFormat sourceFormat, ElementFormat targetFormat, System.Collections.Generic.ICollection<string> fieldFilter);

        /// <summary>True when an element of <paramref name="childType"/> may NOT be placed below <paramref name="parentType"/>.</summary>
        bool VerifyChildTypeIsAllowed(ElementType parentType, ElementType childType);

        /// <summary>(true, link) when the target folder already holds a link to the source.</summary>
        Task<(bool, ItemLink)> VerifyLinkAlreadyExists(ItemURI targetFolder, ItemURI source, string webDavName);

        Task<(bool, ItemLink)> VerifyLinkAlreadyExists(ItemURI targetFolder, EID source, string webDavName);

        /// <summary>(true, null) when the name could not be checked; otherwise (false, the service's answer or null when unique).</summary>
        Task<(bool, NameUnique)> CheckUniqueElementName(string webDavName, int formatId, ItemURI targetFolder);

        Task<(bool, NameUnique)> CheckUniqueDocumentName(string webDavName, ItemURI targetFolder);

        Task<string> MoveElement(HierarchyElement source, HierarchyElement target);

        Task<string> MoveDocument(HierarchyDocument document, string targetFolderItemUri);

        Task<string> CopyDocument(HierarchyDocument document, string targetFolderItemUri);
    }
}

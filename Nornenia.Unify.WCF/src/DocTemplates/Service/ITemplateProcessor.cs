/*
 * Declares the newer template processing steps: turning a template work file into a document for a
 * target element and format, and replacing placeholders in a single string against that same
 * target context.
 */
using CommonHierarchyDocument = Nornenia.Unify.Common.HierarchyDocument;
using CommonHierarchyElement = Nornenia.Unify.Common.HierarchyElement;
using CommonElementFormat = Nornenia.Unify.Common.ElementFormat;
using System.Threading.Tasks;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    public interface ITemplateProcessor
    {
        /// <summary> 
        /// something may change inside archivedDocument argument
        /// </summary>
        Task<TemplateProcessor_CreateDocumentResult> CreateDocument(FileDetails templateWorkFile, string targetDocName, string currentUserDisplayName, CommonHierarchyElement targetElement, CommonElementFormat targetElementFormat, CommonHierarchyDocument archivedDocument);
        /// <summary>
        /// Unlike CreateDocument, this takes no archived document and returns only the resulting
        /// text.
        /// </summary>
        Task<string> ReplacePlaceholders(string value, string targetDocName, string currentUserDisplayName, CommonHierarchyElement targetElement, CommonElementFormat targetElementFormat);
    }
}

/*
 * Declares the data access the template service depends on, adding hierarchy document, element
 * format, template and content fetching plus element updates to the tokenizer backend contract.
 */
using inPoint.Common.DocTemplates;
using Nornenia.API;
using Nornenia.Unify.Common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    public interface IServiceBackend : IDocTemplateTokenizerReplacerBackend
    {
        Task<HierarchyDocument> fetchHierarchyDocument(string itemUri);
        Task<ElementFormat> fetchElementFormat(int formatId, Action<string, Exception> addError = null);
        Task updateHierarchyElement(HierarchyElement element);
        Task<DocTemplate> fetchDocTemplate(string pluginVersion, string templateId);

        /// <summary>
        /// The cancellation token, progress reporter and overwrite flag are all optional.
        /// </summary>
        Task<string> fetchDocumentContent(NorneniaUser user, ItemURI itemUri, string optionalPath, CancellationToken? cancelToken = null, IProgress<int> progress = null, bool? overwriteDownloadFiles = null);
    }
}

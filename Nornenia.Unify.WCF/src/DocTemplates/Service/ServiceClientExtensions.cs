using System.Threading.Tasks;
using inPoint.Common.DocTemplates;
using Nornenia.API;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    /// <summary>
    /// The doc-template operations under the names UnifyWcf's DocTemplate_* operations call them by (the client
    /// names of the doc-template service), each forwarding to the IService operation that does the same.
    /// </summary>
    public static class ServiceClientExtensions
    {
        /// <summary>
        /// One template, looked up by the first key given: its id, else its path, else the document it belongs to
        /// (created from the default template when the document has none yet).
        /// </summary>
        public static async Task<DocTemplate> GetDocTemplateAsync(this IService service, int tenantId, string templateId,
            string templatePath, string documentItemUri, string pluginVersionForOldStyleTemplates)
        {
            if (!string.IsNullOrEmpty(templateId))
            {
                return await service.GetByTemplateId(tenantId, templateId, pluginVersionForOldStyleTemplates).ConfigureAwait(false);
            }
            if (!string.IsNullOrEmpty(templatePath))
            {
                return await service.GetByTemplatePath(tenantId, templatePath, pluginVersionForOldStyleTemplates).ConfigureAwait(false);
            }
            DocTemplateInfoFull full = await service.GetOrCreate(tenantId, documentItemUri, pluginVersionForOldStyleTemplates).ConfigureAwait(false);
            return full == null ? null : full.Template;
        }

        public static Task<DocTemplate[]> FindDocTemplatesAsync(this IService service, int tenantId, DocTemplateFilter searchFilter,
            string pluginVersionForOldStyleTemplates)
        {
            return service.Find(tenantId, searchFilter, pluginVersionForOldStyleTemplates);
        }

        public static Task<DocTemplateInfoFull> UpdateDocTemplateAsync(this IService service, int tenantId, DocTemplate template)
        {
            return service.Update(tenantId, template);
        }

        public static Task<DocTemplateChanges> DeleteDocTemplateAsync(this IService service, int tenantId, string templateId)
        {
            return service.Delete(tenantId, templateId);
        }

        public static Task<CreateDocumentResponse> CreateDocumentsAsync(this IService service, NorneniaUser user, CreateDocumentRequest request)
        {
            return service.CreateFromDocTemplate(request, user);
        }

        public static Task<ReplacePlaceholdersResponse> ReplacePlaceholdersAsync(this IService service, ReplacePlaceholderRequest request)
        {
            return service.ReplacePlaceholders(request);
        }

        public static Task<ReplaceDocumentNameResponse> ReplaceDocumentNameAsync(this IService service, string documentName,
            ReplacePlaceholderRequest request)
        {
            return service.ReplacePlaceholderValue(documentName, request);
        }
    }
}

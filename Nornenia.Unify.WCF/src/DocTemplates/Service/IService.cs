/*
 * Declares the asynchronous document-template operations, mostly scoped by tenant id: looking
 * templates up by item, id, path or filter, updating, deleting, creating documents from templates
 * and replacing placeholders. The lookups also take a plugin version, which is used for old-style
 * templates.
 */
using inPoint.Common.DocTemplates;
using Nornenia.API;
using System.Threading.Tasks;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    public interface IService
    {
        Task<DocTemplateInfoFull> GetOrCreate(int tenantId, string documentItemUriOrLink, string pluginVersionForOldStyleTemplates);
        Task<DocTemplate> GetByTemplateId(int tenantId, string templateId, string pluginVersionForOldStyleTemplates);
        Task<DocTemplate> GetByTemplatePath(int tenantId, string templatePath, string pluginVersionForOldStyleTemplates);
        Task<DocTemplate[]> Find(int tenantId, DocTemplateFilter searchFilter, string pluginVersionForOldStyleTemplates);
        Task<DocTemplateInfoFull> Update(int tenantId, DocTemplate existingTemplate);
        Task<DocTemplateChanges> Delete(int tenantId, string templateId);
        /// <summary>
        /// This is the only operation that takes the requesting user instead of a tenant id.
        /// </summary>
        Task<CreateDocumentResponse> CreateFromDocTemplate(CreateDocumentRequest request, NorneniaUser user);
        Task<ReplacePlaceholdersResponse> ReplacePlaceholders(ReplacePlaceholderRequest request);
        Task<ReplaceDocumentNameResponse> ReplacePlaceholderValue(string value, ReplacePlaceholderRequest request);
    }
}

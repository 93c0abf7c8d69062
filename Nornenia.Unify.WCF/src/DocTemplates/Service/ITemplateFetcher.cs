using inPoint.Common.DocTemplates;
using Nornenia.API;
using System.Threading.Tasks;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    // implementing classes should be stateless (= safe to call methods in parallel)
    public interface ITemplateFetcher
    {
        // used in the background to fill the list of recently used document names
        Task<string> CalculateTargetDocumentName(string targetDocumentName, DocTemplate template, string pluginVersion, int tenantId);
        // called after the user has confirmed the kind of new document to be created
        Task<FileDetails> CreateTemplateWorkFile(NorneniaUser user, DocTemplate template, string pluginVersion, int tenantId);
    }
}

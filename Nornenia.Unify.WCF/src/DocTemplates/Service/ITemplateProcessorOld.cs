/*
 * Declares old-style document creation from a template work file within a placeholder scope,
 * returning the created file's details.
 */
using inPoint.Common.DocTemplates;
using System.Threading.Tasks;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    public interface ITemplateProcessorOld
    {
        Task<FileDetails> CreateDocument(ReplacePlaceholdersScope scope, FileDetails templateWorkFile, DocTemplate selectedTemplate);
    }
}

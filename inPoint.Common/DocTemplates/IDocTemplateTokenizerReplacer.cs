using System.Threading.Tasks;
using Nornenia.Unify.Common;

namespace inPoint.Common.DocTemplates
{
    /// <summary>Computes the value of a placeholder expression (or a document name) of a template.</summary>
    public interface IDocTemplateTokenizerReplacer
    {
        Task<string> ReplacePlaceholders(string value, ReplacePlaceholdersScope scope, DocTemplate template = null,
            HierarchyDocument archivedDocument = null, string[] attachmentFileNames = null);
    }
}

using System;
using System.Threading.Tasks;
using Nornenia.Unify.Common;

namespace inPoint.Common.DocTemplates
{
    /// <summary>The service calls the placeholder computation needs.</summary>
    public interface IDocTemplateTokenizerReplacerBackend
    {
        Task<HierarchyElement> fetchHierarchyElement(string itemUriOrLink, Action<string, Exception> addError = null);

        Task<ElementFormat> fetchElementFormat(string itemUriOrLink);

        /// <summary>Display name of the user the service works for.</summary>
        string CurrentUserDisplayName { get; }
    }
}

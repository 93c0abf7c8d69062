/*
 * Declares how a Scriban TemplateContext is assembled from template content, its file path and
 * extension, document and user names, and the target hierarchy element with its format.
 */
using CommonHierarchyDocument = Nornenia.Unify.Common.HierarchyDocument;
using CommonHierarchyElement = Nornenia.Unify.Common.HierarchyElement;
using CommonElementFormat = Nornenia.Unify.Common.ElementFormat;
using Scriban;
using System;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    public interface IScribanContextBuilder
    {
        /// <summary>
        /// Callers pass a callback that takes two strings per added context entry.
        /// </summary>
        TemplateContext Build(string content, string contentFilePath, string fileExt, string docName, string userName, CommonHierarchyElement targetElement, CommonElementFormat targetElementFormat, CommonHierarchyDocument archivedDocument, Action<string, string> addContext);
    }
}

/*
 * Checks that TemplateFetcher writes the content of a template's DocumentToUse document into the
 * work file it returns. The static DocTemplates.DocumentResolver is replaced so that any URI
 * resolves to a bare HierarchyDocument. ContentBackend serves the content. In finally, the
 * resolver is restored and the created file is deleted.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using inPoint.Common.DocTemplates;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF.DocTemplates.Service;
using Xunit;
using DocTemplates = inPoint.Common.DocTemplates.DocTemplates;

namespace UnifySearch.Tests
{
    public class TemplateFetcherTests
    {
        [Fact]
        public void WorkFileTakesTheContentOfTheDocumentToUse()
        {
            const string documentUri = "nornenia-item://hierarchy=1@path=2$5@eid=0.3.1.000123";
            var oldResolver = DocTemplates.DocumentResolver;
            // Any URI resolves to a document whose ItemUri is that same URI, with no archive
            // lookup.
            DocTemplates.DocumentResolver = (uri, tenant) => Task.FromResult<HierarchyDocument>(new HierarchyDocument { ItemUri = uri });
            string workFile = null;
            try
            {
                var template = new DocTemplate { Id = "old_letter", TemplatePath = "letter.txt", DocumentToUse = documentUri };
                // .Result blocks until the task ends; the null arguments are not needed on this
                // path.
                workFile = new TemplateFetcher(new ContentBackend("Dear {{name}}")).CreateTemplateWorkFile(null, template, null, 1).Result.Path;

                // The file holds the backend's text unchanged, placeholder included.
                Assert.Equal("Dear {{name}}", File.ReadAllText(workFile));
            }
            finally
            {
                DocTemplates.DocumentResolver = oldResolver;
                // Delete only when a path came back; a failure before that leaves workFile null.
                if (workFile != null) File.Delete(workFile);
            }
        }

        // Answers a document's content as the archive would: written to the path it is given.
        private class ContentBackend : IServiceBackend
        {
            private readonly string content;
            public ContentBackend(string content) { this.content = content; }

            public Task<string> fetchDocumentContent(NorneniaUser user, ItemURI itemUri, string optionalPath, CancellationToken? cancelToken = null, IProgress<int> progress = null, bool? overwriteDownloadFiles = null)
            {
                // CreateNew fails on an existing file; only an explicit overwrite request switches
                // to Create.
                using (var output = File.Open(optionalPath, overwriteDownloadFiles == true ? FileMode.Create : FileMode.CreateNew))
                using (var writer = new StreamWriter(output))
                {
                    writer.Write(content);
                }
                // Returns the path it wrote to as the fetched file's location.
                return Task.FromResult(optionalPath);
            }

            /// <summary>
            /// Members this test never reaches throw, so an unexpected call fails the test.
            /// </summary>
            public Task<HierarchyDocument> fetchHierarchyDocument(string itemUri) => throw new NotSupportedException();
            public Task<ElementFormat> fetchElementFormat(int formatId, Action<string, Exception> addError = null) => throw new NotSupportedException();
            public Task updateHierarchyElement(HierarchyElement element) => throw new NotSupportedException();
            public Task<DocTemplate> fetchDocTemplate(string pluginVersion, string templateId) => throw new NotSupportedException();
            public Task<HierarchyElement> fetchHierarchyElement(string itemUriOrLink, Action<string, Exception> addError = null) => throw new NotSupportedException();
            public Task<ElementFormat> fetchElementFormat(string itemUriOrLink) => throw new NotSupportedException();
            public string CurrentUserDisplayName => throw new NotSupportedException();
        }
    }
}

/*
 * Builds a working copy of a document template on disk and works out the name of the document it
 * becomes. CalculateTargetDocumentName evaluates the template's TargetDocumentName expression with
 * a plugin script. The script's variables are "target" plus those copied from the template's
 * source document. CreateTemplateWorkFile first creates an empty temp file with the template's
 * extension. It then fills that file by copying the template file, or by downloading the source
 * document's content through the service backend. Temp-file creation and the plugin-folder lookup
 * go through backendForTesting, which defaults to this class's own explicit interface
 * implementations, so another implementation can replace both.
 */
using inPoint.Common.DocTemplates;
using Nornenia.API;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using System.IO;
using Nornenia.Unify.Common.TempFileManagers;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    using DocTemplates = global::inPoint.Common.DocTemplates.DocTemplates;
    public class TemplateFetcher : ITemplateFetcher, IITemplateFetcherBackend
    {
        readonly IServiceBackend backend;
        /// <summary>
        /// Handles temp-file creation and plugin-file lookup; the constructor sets it to this
        /// instance when none is passed, so it is never null afterwards.
        /// </summary>
        readonly IITemplateFetcherBackend backendForTesting;
        public TemplateFetcher(IServiceBackend backend, IITemplateFetcherBackend backendForTesting = null)
        {
            if (backend == null) throw new ArgumentNullException("backend");
            this.backend = backend;
            this.backendForTesting = backendForTesting ?? this;
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TemplateFetcher));

        /// <summary>
        /// The passed name is returned unchanged when the template has no TargetDocumentName or the
        /// script yields null or an empty string; for example an expression evaluating to "" keeps
        /// the caller's name.
        /// </summary>
        public async Task<string> CalculateTargetDocumentName(string targetDocumentName, DocTemplate template, string pluginVersion, int tenantId)
        {
            if (!string.IsNullOrEmpty(template.TargetDocumentName))
            {
                string value = null;
                try
                {
                    // With no document to use, an empty HierarchyDocument stands in so the
                    // variable copy below still runs.
                    var d = await DocTemplates.GetDocumentToUse(template.DocumentToUse, tenantId) ?? new HierarchyDocument();
                    
                    InPoint.CorePlugin.Script script = DocTemplates.GetCorePluginInstance(pluginVersion, tenantId);
                    var argvars = new Dictionary<string, string>();
                    argvars.Add("target", targetDocumentName);
                    if (d != null)
                    {
                        DocTemplates.CopyDocumentToVariables(d, argvars);
                    }
                    value = script.EvaluateAsIs(template.TargetDocumentName, argvars);
                    if (!string.IsNullOrEmpty(value))
                    {
                        targetDocumentName = value;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Failed to calculate new filename from template.TargetDocumentName " + template.TargetDocumentName + " resulting in name '" + value + "'", ex);
                    // The error is logged and then rethrown; value in the message is still null if
                    // the failure happened before evaluation.
                    throw;
                }
            }
            return targetDocumentName;
        }

        private string CreateTempFileImpl(string extension)
        {
            var workFile = backendForTesting.createTempFile(extension);

            // Guarantees a real file at the returned path even if the backend only produced a
            // name; Dispose releases the handle so the later copy or download can write to it.
            if (!File.Exists(workFile))
            {
                File.Create(workFile).Dispose();
            }
            return workFile;
        }

        string IITemplateFetcherBackend.createTempFile(string preferedExtension)
        {
            return GlobalTempFileManager.Instance.CreateFile(preferedExtension, preferedExtension, 0);
        }

        string IITemplateFetcherBackend.findPluginFile(string pluginVersion, int tenantId, string pluginFile)
        {
            if (string.IsNullOrEmpty(pluginFile)) return null;
            // The folder list is searched from its end, so a match in a later folder wins over
            // earlier ones; a null or empty file name returns null without searching.
            foreach (var rootDir in Enumerable.Reverse(DocTemplates.FindPluginFolders(pluginVersion, tenantId)))
            {
                var file = System.IO.Path.Combine(rootDir, pluginFile);
                if (System.IO.File.Exists(file)) return file;
            }
            return null;
        }

        public async Task<FileDetails> CreateTemplateWorkFile(NorneniaUser user, DocTemplate selectedTemplate, string pluginVersion, int tenantId)
        {
            // The work file exists before the source is chosen, so every branch writes to the same
            // path.
            var workFile = CreateTempFileImpl(Path.GetExtension(selectedTemplate.Path));

            // With no source document the template file is copied. Otherwise the work file takes the
            // source document's content.
            var d = await DocTemplates.GetDocumentToUse(selectedTemplate.DocumentToUse, tenantId);
            if (d == null)
            {
                // copy template only
                if (System.IO.File.Exists(selectedTemplate.Path))
                {
                    // Overwrite must be true because the work file was already created empty.
                    System.IO.File.Copy(selectedTemplate.Path, workFile, true);
                }
                else
                {
                    // Last resort - search for file lying around
                    string templatePath = backendForTesting.findPluginFile(pluginVersion, tenantId, selectedTemplate.Path);
                    if (templatePath != null)
                    {
                        System.IO.File.Copy(templatePath, workFile, true);
                    }
                    else
                    {
                        // A missing template is only logged; the caller still receives the empty
                        // work file.
                        backend.LogError("Template file not found: " + selectedTemplate.Path);
                    }
                }
                return new FileDetails { Path = workFile, Name = Path.GetFileName(selectedTemplate.Path) };
            }

            // The document content replaces the empty work file, which is why overwriting is
            // enabled; Name still comes from the template path.
            await backend.fetchDocumentContent(user, new ItemURI(d.ItemUri), workFile, overwriteDownloadFiles: true);
            return new FileDetails { Path = workFile, Name = Path.GetFileName(selectedTemplate.Path) };
        }
    }
}

/*
 * Renders a template work file in place with Scriban against a context that IScribanContextBuilder
 * builds for the target element, its format, the user and the document name. Office Open XML
 * packages are opened as zip archives in update mode. Every .xml part that contains "{{" is
 * rendered, and a part is rewritten only when its output differs. Any other file is read whole,
 * rendered and written back as UTF-8 without a BOM. In CreateDocument a parse error is recorded in
 * the result and leaves that text unchanged, while ReplacePlaceholders throws on a parse error.
 * Both methods return tasks that are already completed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Scriban;
using CommonHierarchyDocument = Nornenia.Unify.Common.HierarchyDocument;
using CommonHierarchyElement = Nornenia.Unify.Common.HierarchyElement;
using CommonElementFormat = Nornenia.Unify.Common.ElementFormat;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    /// <summary>
    /// Fills new-style templates with Scriban. Text files are rendered as one template; Office
    /// Open XML packages (.docx, .xlsx, .pptx, ...) part by part (every XML part that holds a
    /// Scriban tag). Parse errors are collected in the result and leave the affected text
    /// unchanged.
    /// </summary>
    public partial class TemplateProcessor : ITemplateProcessor
    {
        /// <summary>
        /// The list is compared with the lowercased extension, dot included. Any extension not
        /// listed, for example .odt, takes the plain-text path.
        /// </summary>
        private static readonly string[] PackageExtensions = { ".docx", ".docm", ".dotx", ".dotm", ".xlsx", ".xlsm", ".xltx", ".pptx", ".pptm", ".potx" };

        private readonly IScribanContextBuilder contextBuilder;

        public TemplateProcessor(IScribanContextBuilder contextBuilder)
        {
            if (contextBuilder == null) throw new ArgumentNullException(nameof(contextBuilder));
            this.contextBuilder = contextBuilder;
        }

        /// <summary>
        /// The file at templateWorkFile.Path is overwritten, and the result refers to the same
        /// FileDetails object that was passed in.
        /// </summary>
        public Task<TemplateProcessor_CreateDocumentResult> CreateDocument(FileDetails templateWorkFile, string targetDocName, string currentUserDisplayName, CommonHierarchyElement targetElement, CommonElementFormat targetElementFormat, CommonHierarchyDocument archivedDocument)
        {
            var result = new TemplateProcessor_CreateDocumentResult { WorkFile = templateWorkFile };
            string path = templateWorkFile.Path;
            // An extension is lowercased before the lookup, so "Report.DOCX" gives ".docx", and a
            // name without an extension gives "".
            string ext = (Path.GetExtension(path) ?? string.Empty).ToLowerInvariant();

            if (PackageExtensions.Contains(ext))
            {
                // A package has no single text, so no content is passed, and the format goes
                // without its dot, for example "docx". One context serves every part of the
                // archive.
                TemplateContext context = contextBuilder.Build(null, path, ext.TrimStart('.'), targetDocName, currentUserDisplayName, targetElement, targetElementFormat, archivedDocument, null);
                // In update mode the changes are written when the archive is disposed, which
                // happens at the end of this using block.
                using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Update))
                {
                    // ToList takes a snapshot because entries are deleted and created inside the
                    // loop. Relationship parts such as "_rels/.rels" do not end in ".xml" and are
                    // never touched.
                    foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList())
                    {
                        string text;
                        using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
                        {
                            text = reader.ReadToEnd();
                        }
                        // Parts without "{{" skip parsing entirely and stay byte-identical.
                        if (text.IndexOf("{{", StringComparison.Ordinal) < 0) continue;
                        string rendered;
                        // A failed parse has already been recorded by TryRender. Output equal to
                        // the input is not rewritten.
                        if (!TryRender(text, context, entry.FullName, result, out rendered) || rendered == text) continue;
                        // The name is read before Delete, because a deleted entry can no longer be
                        // used.
                        string name = entry.FullName;
                        // The part is replaced by delete and create, so the new entry is placed at
                        // the end of the archive.
                        entry.Delete();
                        using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                        {
                            writer.Write(rendered);
                        }
                    }
                }
            }
            else
            {
                // ReadAllText detects a byte order mark and otherwise reads the file as UTF-8.
                string content = File.ReadAllText(path);
                TemplateContext context = contextBuilder.Build(content, path, ext.TrimStart('.'), targetDocName, currentUserDisplayName, targetElement, targetElementFormat, archivedDocument, null);
                string rendered;
                // The messages name the file by its Name, or by its path when Name is null.
                if (TryRender(content, context, templateWorkFile.Name ?? path, result, out rendered))
                {
                    // Only a successful parse rewrites the file. The output is always UTF-8
                    // without a BOM, whatever encoding the file had before.
                    File.WriteAllText(path, rendered, new UTF8Encoding(false));
                }
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Null or empty input comes back unchanged, without building a context. No path, content
        /// or archived document is available to the context here.
        /// </summary>
        public Task<string> ReplacePlaceholders(string value, string targetDocName, string currentUserDisplayName, CommonHierarchyElement targetElement, CommonElementFormat targetElementFormat)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Task.FromResult(value);
            }
            TemplateContext context = contextBuilder.Build(null, null, null, targetDocName, currentUserDisplayName, targetElement, targetElementFormat, null, null);
            Scriban.Template template = Scriban.Template.Parse(value);
            if (template.HasErrors)
            {
                // Unlike CreateDocument, a parse error here throws and lists all messages joined
                // by "; ".
                throw new InvalidOperationException("Template text has errors: " + string.Join("; ", template.Messages.Select(m => m.ToString())));
            }
            return Task.FromResult(template.Render(context));
        }

        /// <summary>
        /// Returns false and sets rendered to the input text when parsing fails, so callers can
        /// always use rendered.
        /// </summary>
        private static bool TryRender(string text, TemplateContext context, string location, TemplateProcessor_CreateDocumentResult result, out string rendered)
        {
            // The location becomes the source path, so messages name the part, for example
            // "word/document.xml".
            Scriban.Template template = Scriban.Template.Parse(text, location);
            if (template.HasErrors)
            {
                result.AddMessages(location, new TemplateProcessor_CreateDocumentResult.AddMessagesInput { Messages = template.Messages.ToList(), InputText = text });
                rendered = text;
                return false;
            }
            // An exception from Render is not caught and leaves CreateDocument. Inside a package,
            // disposing the archive still saves any parts already replaced before the exception.
            rendered = template.Render(context);
            return true;
        }
    }
}

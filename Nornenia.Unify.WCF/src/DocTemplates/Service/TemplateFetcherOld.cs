/*
 * Fills template placeholders inside a work file in place and gathers template parser messages.
 * CreateDocument resolves each placeholder expression of the template through the
 * tokenizer-replacer and collects the results by key. It then has FileParser rewrite the file and
 * finally initializes the scope's AutoIdGenerator. TemplateProcessor_CreateDocumentResult holds a
 * work file and an error list, and turns Scriban parser messages into the inPoint message types
 * before adding them.
 */
using inPoint.Common.DocTemplates;
using inPoint.FileParsers;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Common;
using Nornenia.Unify.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using inPoint.Common;
using static inPoint.Common.DocTemplates.DocTemplates;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    public class TemplateProcessorOld : ITemplateProcessorOld
    {
        readonly IServiceBackend backend;
        readonly inPoint.Common.DocTemplates.IDocTemplateTokenizerReplacer tokenizerReplacer;
        public TemplateProcessorOld(IServiceBackend backend, inPoint.Common.DocTemplates.IDocTemplateTokenizerReplacer tokenizerReplacer)
        {
            if (backend == null) throw new ArgumentNullException("backend");
            if (tokenizerReplacer == null) throw new ArgumentNullException("tokenizerReplacer");
            this.backend = backend;
            this.tokenizerReplacer = tokenizerReplacer;
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TemplateProcessor));

        public async Task<FileDetails> CreateDocument(ReplacePlaceholdersScope scope, FileDetails templateWorkFile, DocTemplate selectedTemplate)
        {
            // Maps each placeholder key to its resolved text; Dictionary.Add throws if two
            // placeholders share a key.
            var deps = new Dictionary<string, string>();
            if (selectedTemplate.PlaceHolders != null)
            {
                foreach (var placeholder in selectedTemplate.PlaceHolders)
                {
                    // Placeholders are resolved one after another in enumeration order, each
                    // awaited before the next starts.
                    deps.Add(placeholder.Key, await this.tokenizerReplacer.ReplacePlaceholders(placeholder.Value, scope, selectedTemplate));
                }
            }

            // The file is changed in place and the same FileDetails instance comes back.
            var result = this.ReplaceFileContentPlaceholders(templateWorkFile, deps);

            // Runs only after the file has been rewritten; the generator is passed itself as the
            // argument.
            await scope.AutoIdGenerator.Initialize(scope.AutoIdGenerator);
            log.Info(() => string.Format("Skapade dokument: {0}", result));
            return result;
        }

        FileDetails ReplaceFileContentPlaceholders(
            FileDetails workingFile,
            Dictionary<string, string> placeholders
            )
        {
            try
            {
                FileParser.ReplacePlaceholders(workingFile.Path, placeholders);
                return workingFile;
            }
            catch (Exception ex)
            {
                log.Error("I Nornenia.WCF.DocTemplates.Service.TemplateProcessor.ReplaceFileContentPlaceholders", ex);
                // The new exception carries the file path and the original message, and keeps the
                // original as its inner exception.
                throw new Exception("Kunde inte ersätta platshållare i fil " + workingFile.Path + ":" + ex.Message, ex);
            }
        }

        public Task<string> ReplacePlaceholder(
            string value,
            ReplacePlaceholdersScope scope,
            DocTemplate tmpl = null,
            HierarchyDocument doc = null,
            string[] attachments = null
            )
        {
            // Pure pass-through to the tokenizer-replacer with all optional arguments forwarded as
            // given.
            return this.tokenizerReplacer.ReplacePlaceholders(value, scope, tmpl, doc, attachments);
        }
    }

    public class TemplateProcessor_CreateDocumentResult
    {
        public FileDetails WorkFile;
        public readonly ErrorValuesList Errors = new ErrorValuesList();

        public class AddMessagesInput
        {
            public List<Scriban.Parsing.LogMessage> Messages;
            public string InputText;
        }

        public int AddMessages(string location, AddMessagesInput result)
        {
            // A null result, null Messages or an empty list leaves Errors untouched and returns 0.
            if (result?.Messages?.Any() == true)
            {
                // Null entries in Messages turn into null entries, because convert maps null to
                // null.
                return this.Errors.AddMessages(location, result.InputText, result.Messages.Select(m => convert(m))?.ToList());
            }
            return 0;
        }

        public int AddInfos(string location, string content, params string[] warningMessages)
        {
            return Errors.AddInfos(location, content, warningMessages);
        }

        static inPoint.Common.DocTemplates.LogMessage convert(Scriban.Parsing.LogMessage m)
        {
            return m == null ? null : new inPoint.Common.DocTemplates.LogMessage(convert(m.Type), convert(m.Span), m.Message);
        }

        static inPoint.Common.DocTemplates.ParserMessageType convert(Scriban.Parsing.ParserMessageType t)
        {
            // Mapping is by member name, so each Scriban value needs a same-named member in the
            // target enum or Enum.Parse throws; for example Warning maps to Warning.
            return (inPoint.Common.DocTemplates.ParserMessageType)Enum.Parse(typeof(inPoint.Common.DocTemplates.ParserMessageType), $"{t}");
        }

        static inPoint.Common.DocTemplates.SourceSpan convert(Scriban.Parsing.SourceSpan s)
        {
            return new inPoint.Common.DocTemplates.SourceSpan(s.FileName, convert(s.Start), convert(s.End));
        }

        static inPoint.Common.DocTemplates.TextPosition convert(Scriban.Parsing.TextPosition i)
        {
            // Offset, column and line are copied across unchanged.
            return new inPoint.Common.DocTemplates.TextPosition(i.Offset, i.Column, i.Line);
        }
    }
}

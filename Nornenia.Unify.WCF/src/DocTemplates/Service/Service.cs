/*
 * Finds, creates, updates and deletes document templates for a tenant, and builds documents and
 * placeholder values from them. Templates come from two sources: the hierarchy module for
 * new-style templates and a per-plugin-version XML store for old-style ones. Find queries both
 * sources in parallel and merges the results, and the single-template getters reduce that list to
 * one item. CreateFromDocTemplate resolves the target element, its format and a placeholder scope,
 * then calls CreateDocumentImpl. That method fetches and processes the template, may advance an
 * auto-id counter, and places the result in the shared file cache. The placeholder methods reuse
 * the same scope and tokenizer without producing a file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using inPoint.Common.DocTemplates;
using inPoint.Fulltext.API;
using inPoint.Utils;
using log4net;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.WCF;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
  using DocTemplates = global::inPoint.Common.DocTemplates.DocTemplates;
  /// <summary>
  /// Each collaborator is injected and required; the hierarchy module and the file cache are
  /// reached through static instances instead.
  /// </summary>
  public class Service : IService
  {
    private readonly IServiceBackend _backend;
    private readonly ITemplateFetcher _fetcher;
    private readonly ITemplateProcessor _processor;
    private readonly ITemplateProcessorOld _processorOld;
    private readonly IDocTemplateTokenizerReplacer _tokenizerReplacer;
    private readonly IAutoIdGeneratorFactory _autoIdGeneratorFactory;

    public Service( 
        IServiceBackend backend,
        ITemplateFetcher fetcher,
        ITemplateProcessor processor,
        ITemplateProcessorOld processorOld,
        IDocTemplateTokenizerReplacer tokenizerReplacer,
        IAutoIdGeneratorFactory autoIdGeneratorFactory)
    {
      // Each dependency is checked here, so a null argument fails at construction time rather than
      // on first use.
      _backend = backend ?? throw new ArgumentNullException(nameof(backend));
      _fetcher = fetcher ?? throw new ArgumentNullException(nameof(fetcher));
      _processor = processor ?? throw new ArgumentNullException(nameof(processor));
      _processorOld = processorOld ?? throw new ArgumentNullException(nameof(processorOld));
      _tokenizerReplacer = tokenizerReplacer ?? throw new ArgumentNullException(nameof(tokenizerReplacer));
      _autoIdGeneratorFactory = autoIdGeneratorFactory ?? throw new ArgumentNullException(nameof(autoIdGeneratorFactory));
    }

    private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger("Nornenia.Unify.WCF.DocTemplates");

    /// <summary>
    /// The link is first reduced to its first-item URI. That URI is used to fetch the document,
    /// look up the template and set the new template's path, so lookups and stored paths agree.
    /// </summary>
    public async Task<DocTemplateInfoFull> GetOrCreate(int tenantId, string documentItemUriOrLink, string pluginVersionForOldStyleTemplates)
    {
      var link = new ItemUriUtil(documentItemUriOrLink);
      var first = link.OriginalItemUri("first_item");
      var documentUri = first;
      var doc = await _backend.fetchHierarchyDocument(documentUri);

      // A missing document is rejected before any template lookup or creation takes place.
      if (doc == null)
        throw new ArgumentException("Failure to fetch document for item =" + documentItemUriOrLink, nameof(documentItemUriOrLink));

      var tpl = await GetByTemplatePath(tenantId, documentUri, pluginVersionForOldStyleTemplates);

      if (tpl != null)
      {
        // A found template is reported with WasCreated, plus WasUpdated when the module says
        // setting the item status changed it.
        var wChanges = DocTemplateChanges.WasCreated;
        if (HierarchyModule.HierarchyModule.Instance.DocTemplate_SetItemStatus(tpl)) wChanges |= DocTemplateChanges.WasUpdated;

        return DocTemplateInfoFull.Create(wChanges, tpl);
      }

      // Create template
      return HierarchyModule.HierarchyModule.Instance.DocTemplate_Create(tenantId, new DocTemplate
      {
        Name = doc.WebDavName,
        Description = "Template for" + doc.WebDavName,
        Icon = doc.Extension,
        IsDefault = false,
        TemplatePath = documentUri,
        DocumentName = doc.WebDavName
      });
    }
    /// <summary>
    /// Return a template based on its template Id
    /// </summary>
    public async Task<DocTemplate> GetByTemplateId(int tenantId, string templateId, string pluginVersionForOldStyleTemplates)
    {
      // The lookup goes through Find, so both template sources are queried when the filter's IDs
      // call for them.
      var tpl = await Find(tenantId, new DocTemplateFilter()
      {
        IDs = new[] { templateId }
      }, pluginVersionForOldStyleTemplates);

      if (tpl != null && tpl.Length > 0)
      {
        // With several matches the error is logged and the first entry is returned, in the order
        // Find produced, where hierarchy-module results come before old-style ones.
        if (tpl.Length > 1)
        {
          _logger.Error(string.Format("multiple templates returned for template ID", tpl.Length, templateId));
          return tpl.Take(1).Single();
        }

        return tpl[0];
      }

      return null;
    }

    /// <summary>
    /// Return a template based on its template path
    /// </summary>
    public async Task<DocTemplate> GetByTemplatePath(int tenantId, string templatePath, string pluginVersionForOldStyleTemplates)
    {
      // The raw path goes into the filter. FetchFromHierarchyModule and FilterNewTemplates
      // normalize it themselves, and they also accept the path as given.
      var tpl = await Find(tenantId, new DocTemplateFilter()
      {
        TemplatePath = templatePath
      }, pluginVersionForOldStyleTemplates);

      if (tpl != null && tpl.Length > 0)
      {
        // Duplicates are broken by ordering on Id as strings, so "12" sorts before "7" and wins.
        if (tpl.Length > 1)
        {
          _logger.Error(string.Format("multiple templates returned for template path", tpl.Length, templatePath));
          return tpl.OrderBy(t => t.Id).Take(1).Single();
        }

        return tpl[0];
      }


      return null;
    }

    /// <summary>
    /// Find the document templates matching a filter
    /// </summary>
    public async Task<DocTemplate[]> Find(int tenantId, DocTemplateFilter searchFilter, string pluginVersionForOldStyleTemplates)
    {
      // Each flag selects a source to query; a source that is not needed contributes an empty
      // array.
      var needsNew = false;
      var needsOld = false;

      // A null filter, or any criterion other than IDs, can match templates in either store, so
      // both sources are searched.
      if (searchFilter == null || searchFilter.IsDefault != null || searchFilter.IsMessage.HasValue || searchFilter.HasNamePatterns || searchFilter.HasTemplatePath)
      {
        needsNew = needsOld = true;
      }

      // HasIDs is a bool, so this check holds for any non-null filter. The new and old ID flags
      // are then OR-ed into the source flags.
      if (searchFilter?.HasIDs != null)
      {
        needsNew |= searchFilter.HasNewIDs;
        needsOld |= searchFilter.HasOldIDs;
      }


      // Both fetches run on the thread pool at the same time. Each source catches its own
      // exceptions and returns an empty array, so one failing source does not fail the merged
      // result.
      var tNew = needsNew ? Task.Run(async () => await FetchFromHierarchyModule(tenantId, searchFilter)) : Task.Run(() => new DocTemplate[0]);
      var tOld = needsOld ? Task.Run(() => FetchOldTemplates(pluginVersionForOldStyleTemplates, tenantId, searchFilter)) : Task.Run(() => new DocTemplate[0]);

      // WhenAll returns the arrays in argument order, so the flattened result lists
      // hierarchy-module templates first, then old-style ones.
      var result = await Task.WhenAll(tNew, tOld).ContinueWith(t => t.Result.SelectMany(r => r).ToArray());
      return result;
    }

    private async Task<DocTemplate[]> FetchFromHierarchyModule(int tenantId, DocTemplateFilter searchFilter)
    {
      IEnumerable<DocTemplate> templates = null;
      var templatePath = searchFilter?.TemplatePath;
      // A path that ItemUriUtil cannot parse is kept as given, not rejected.
      if (!string.IsNullOrEmpty(templatePath))
      {
        try
        {
          templatePath = new ItemUriUtil(templatePath).OriginalItemUri("first_item");
        }
        catch
        {
        }
      }

      try
      {
        // Only IDs that pass DocTemplate.IsNewId are parsed to long and sent to the module.
        // Old-style IDs in the same filter are left for FetchOldTemplates.
        templates = HierarchyModule.HierarchyModule.Instance.DocTemplate_Find(tenantId,
          searchFilter?.IsDefault,
          searchFilter?.IDs?.Where(DocTemplate.IsNewId).Select(long.Parse).ToArray(),
          templatePath);
      }
      catch (Exception e)
      {
        // A module failure is logged and turns into an empty result instead of an exception.
        _logger.Error(string.Format("dbproc execution failed for tenant =", tenantId, searchFilter), e);
        return new DocTemplate[0];
      }

      await Task.Yield();

      // The module's results are filtered again in memory, which applies name patterns, IsMessage
      // and exact ID matching.
      return FilterNewTemplates(searchFilter, templates).ToArray();
    }

    [Obsolete("Only used by old style templates")]
    private DocTemplate[] FetchOldTemplates(string pluginVersion, int tenantId, DocTemplateFilter searchFilter)
    {
      try
      {
        // Old-style templates are loaded per plugin version and tenant. A null document makes old
        // null, and FilterNewTemplates turns that into an empty sequence.
        var xml = DocTemplates.Load(pluginVersion, tenantId);

        var old = xml?.Template.AsEnumerable();
        // ConvertOldTemplate runs lazily inside ToArray, so conversion errors are caught by the
        // same handler as load errors.
        return FilterNewTemplates(searchFilter, old?.Select(ConvertOldTemplate)).ToArray();
      }
      catch (Exception e)
      {
        _logger.Error(string.Format("loading old style templates", pluginVersion, tenantId, searchFilter), e);
        return new DocTemplate[0];
      }
    }

    [Obsolete("Only used by old style templates")]
    private DocTemplate ConvertOldTemplate(Template t)
    {
      if (t == null)
        return null;

      // The error is logged and the template is still converted and returned.
      if (t.FieldsCollection?.Fields?.Any() == true)
        _logger.Error("Found template with no defined fields" + t.name + "This is an invalid template.");

      // Old-style IDs are derived from the name, so "Invoice" becomes "old_invoice" and a null
      // name gives "old_".
      var id = "old_" + t.name?.ToLowerInvariant();

      return new DocTemplate
      {
        Id = id,
        Name = t.name,
        IsDefault = t.isDefault,
        TemplatePath = t.templatePath,
        Icon = t.icon,
        Description = t.description,
        PlaceHolders = t.PlaceHoldersCollection?.PlaceHolders?.Select(ConvertOldPlaceholder).ToArray(),
        DocumentName = t.documentName,
      };
    }

    [Obsolete("Only used by old style templates")]
    private inPoint.Common.DocTemplates.PlaceHolder ConvertOldPlaceholder(PlaceHolder p)
    {
      if (p == null)
        return null;

      return new inPoint.Common.DocTemplates.PlaceHolder()
      {
        Key = p.Key,
        Value = p.Value
      };
    }

    /// <summary>
    /// Each criterion narrows the sequence with a lazy Where, so nothing is evaluated until the
    /// caller enumerates the result.
    /// </summary>
    private static IEnumerable<DocTemplate> FilterNewTemplates(DocTemplateFilter searchFilter, IEnumerable<DocTemplate> templates)
    {
      // Null entries from either source are dropped first, and a null sequence becomes empty.
      templates = templates?.Where(t => t != null) ?? new DocTemplate[0];

      // With no filter, every non-null template is kept.
      if (searchFilter == null)
        return templates;

      if (searchFilter.IsDefault != null)
        templates = templates.Where(t => t.IsDefault == searchFilter.IsDefault);

      // Null and empty patterns are ignored. If none remain, no name filtering happens.
      var namePatterns = searchFilter.NamePatterns?.Where(p => !string.IsNullOrEmpty(p));
      if (namePatterns?.Any() == true)
      {
        try
        {
          // Each pattern is compiled on first use. A template is kept when any one pattern matches
          // its name, so the patterns are OR-ed.
          var regExPatterns = namePatterns.Select(p => new Lazy<Regex>(() => new Regex(p, RegexOptions.CultureInvariant))).ToArray();
          templates = templates.Where(t => regExPatterns.Any(rx => rx.Value.IsMatch(t.Name)));
        }
        catch (Exception e)
        {
          // After an error only the pattern step is skipped; the other criteria still apply.
          _logger.Error("Invalid regex patterns:" + namePatterns.Select(p => "'" + p + "'").JoinNotNull(","), e);
        }
      }

      // A true IsMessage value keeps only templates whose document name ends in "_tmp.msg",
      // ignoring case, and false keeps only the others. A null DocumentName counts as empty.
      if (searchFilter.IsMessage != null)
        templates = templates?.Where(t => (t.DocumentName ?? "").EndsWith("_tmp.msg", StringComparison.InvariantCultureIgnoreCase) == searchFilter.IsMessage.Value);

      // IDs must match exactly and case-sensitively, e.g. "old_invoice" matches but "OLD_Invoice"
      // does not.
      if (searchFilter.HasIDs)
        templates = templates.Where(t => searchFilter.IDs.Contains(t.Id));

      // Path comparison ignores case and accepts the filter path as given or its normalized
      // first-item URI, which is what FetchFromHierarchyModule passes to the module.
      if (searchFilter.HasTemplatePath)
      {
        var normalizedPath = searchFilter.TemplatePath;
        try
        {
          normalizedPath = new ItemUriUtil(normalizedPath).OriginalItemUri("first_item");
        }
        catch
        {
        }
        templates = templates.Where(t => string.Equals(t.TemplatePath, searchFilter.TemplatePath, StringComparison.InvariantCultureIgnoreCase)
          || string.Equals(t.TemplatePath, normalizedPath, StringComparison.InvariantCultureIgnoreCase));
      }

      return templates;
    }


    /// <summary>
    /// Update all the fields of the template and return a copy
    /// </summary>
    public async Task<DocTemplateInfoFull> Update(int tenantId, DocTemplate existingTemplate)
    {
      // Only new-style IDs can be updated, and the hierarchy module carries out the change.
      if (DocTemplate.IsNewId(existingTemplate?.Id))
      {
        return HierarchyModule.HierarchyModule.Instance.DocTemplate_Update(tenantId, existingTemplate);
      }

      // Old-style templates live in the XML store, and this method does not write to it.
      if (DocTemplate.IsOldId(existingTemplate?.Id))
        throw new NotImplementedException("updating old style templates is not possible");

      await Task.Yield();

      // An ID that is neither new- nor old-style also ends in NotImplementedException, which
      // callers receive through the returned task.
      throw new NotImplementedException("invalid id for template: " + existingTemplate?.Id);

    }

    /// <summary>
    /// Delete the template
    /// </summary>
    public async Task<DocTemplateChanges> Delete(int tenantId, string templateId)
    {
      // The new-style ID is parsed to long for the module; old-style and unrecognized IDs throw as
      // in Update.
      if (DocTemplate.IsNewId(templateId))
      {
        return HierarchyModule.HierarchyModule.Instance.DocTemplate_Delete(tenantId, long.Parse(templateId));
      }

      if (DocTemplate.IsOldId(templateId))
        throw new NotImplementedException("updating old style templates is not possible");

      await Task.Yield();

      throw new NotImplementedException("invalid id for template: " + templateId);

    }

    /// <summary>
    /// Create a document by using a doc template
    /// </summary>
    public async Task<CreateDocumentResponse> CreateFromDocTemplate(CreateDocumentRequest request, NorneniaUser user)
    {
      // Guard
      if (request == null)
      {
        throw new ArgumentNullException(nameof(request));
      }

      // This list collects failures reported through the backend callbacks together with any
      // caught exception.
      var respErrors = new List<ErrorValues>();

      Nornenia.Unify.Common.HierarchyElement targetElement;
      Nornenia.Unify.Common.ElementFormat targetFormat;
      ReplacePlaceholdersScope targetDocScope;

      try
      {
        // The callback records a failure without throwing. A null element may still fail on the
        // next line, and the catch below handles that.
        targetElement =
          await _backend.fetchHierarchyElement(
            request.TargetElementItemUri,
            (code, ex) => respErrors.Add(new ErrorValues("fetchHierarchyElement",
              request.TargetElementItemUri,
              new LogMessage(
                  detail: string.Format("called with message", code, ex))
                  .Yield()
                  .ToArray())));

        targetFormat = await _backend.fetchElementFormat(targetElement.FormatId, (code, ex) => respErrors.Add(new ErrorValues("fetchElementFormat", string.Format("format", targetElement.FormatId), new LogMessage(detail: string.Format("called with message", code, ex)).Yield().ToArray())));

        targetDocScope =
          await
            ReplacePlaceholdersScope.Create(targetFormat, request.TargetDocumentName,
              request.TargetElementItemUri, _autoIdGeneratorFactory, request.AutoIdSource);
      }
      catch (Exception ex)
      {
        // With DetailedErrorMessages the failure is returned as a response that carries only
        // Errors; otherwise the exception propagates unchanged.
        if (request.DetailedErrorMessages)
        {
          respErrors.Add(new ErrorValues("ReplacePlaceholdersScope.Create", null, new LogMessage(detail: string.Format("called with message", ex)).Yield().ToArray()));
          return new CreateDocumentResponse()
          {
            Errors = respErrors.ToArray()
          };
        }
        throw;
      }

      try
      {
        // The callback errors gathered above are not part of a successful response. On success,
        // Errors carries only CreateDocumentImpl's processing errors, and only when detailed
        // messages were requested.
        var result = await CreateDocumentImpl(request.DocTemplateId, targetElement, targetFormat, targetDocScope,
                request.PluginVersion, user);

        var responseFileName = result.FileName;

        // The scope's generator source is returned so the caller can keep the auto-id state that
        // this creation used.
        var responseAutoId = targetDocScope.AutoIdGenerator.Source;
        return new CreateDocumentResponse()
        {
          AutoId = responseAutoId,
          FileName = responseFileName,
          NorneniaFileHandleData = result.NorneniaFileHandleData,
          Errors = request.DetailedErrorMessages ? result.Errors?.ToArray() : null
        };
      }
      catch (Exception ex)
      {
        // Failures after the scope was built are handled the same way as failures before it.
        if (request.DetailedErrorMessages)
        {
          respErrors.Add(new ErrorValues("create_document", null, new LogMessage(detail: string.Format("called with message", ex)).Yield().ToArray()));
          return new CreateDocumentResponse()
          {
            Errors = respErrors.ToArray()
          };
        }
        throw;
      }
    }

    /// <summary>
    /// The order matters here. The template is fetched, a work file is made, the target name is
    /// computed and placeholders are replaced before the document is processed. The auto-id counter
    /// is advanced only after processing has completed.
    /// </summary>
    private async Task<CreatedFile> CreateDocumentImpl(string docTemplateId, Nornenia.Unify.Common.HierarchyElement targetElement, Nornenia.Unify.Common.ElementFormat targetFormat, ReplacePlaceholdersScope targetDocScope, string pluginVersion, NorneniaUser user)
    {
      var documentWorkFile = default(FileDetails);
      var respErrors = new ErrorValuesList();
      try
      {
        Nornenia.Unify.Common.Extensions.Info(_logger, () => "called for " + docTemplateId);

        // A template the backend cannot find stops the method here, before any work file is
        // created.
        var documentTemplate = await _backend.fetchDocTemplate(pluginVersion, docTemplateId);
        if (documentTemplate == null)
        {
          Nornenia.Unify.Common.Extensions.Error(_logger, () => "failed to fetch doctemplate for " + docTemplateId + ")");
          throw new ArgumentException("Failure to load doctemplate whith id =" + docTemplateId + ")");
        }
        Nornenia.Unify.Common.Extensions.Info(_logger, () => string.Format("creating work file for", targetElement.ItemUri, targetDocScope.TargetElementFormat.Id));

        documentWorkFile = await _fetcher.CreateTemplateWorkFile(user, documentTemplate, pluginVersion, user.TenantId);
        Nornenia.Unify.Common.Extensions.Info(_logger, () => "calculating target document name " + documentWorkFile.Name + " " + documentWorkFile.Path);

        // The name comes from the fetcher and then goes through the same tokenizer used for
        // placeholder values, with no archived document or attachments.
        string targetName = await _fetcher.CalculateTargetDocumentName(targetDocScope.TargetDocumentName, documentTemplate, pluginVersion, user.TenantId);

        Nornenia.Unify.Common.Extensions.Info(_logger, () => "Processing placeholders for " + targetName);

        targetName = await _tokenizerReplacer.ReplacePlaceholders(targetName, targetDocScope, documentTemplate, null, null);

        Nornenia.Unify.Common.Extensions.Info(_logger, () => "Processing document for " + targetName);


        // The template flags pick the processor. A template that is neither IsScribanTemplate nor
        // IsOldTemplate is rejected, and no counter is advanced.
        if (documentTemplate.IsScribanTemplate)
        {
          var res = await _processor.CreateDocument(
            documentWorkFile,
            targetName,
            _backend.CurrentUserDisplayName,

            targetElement,
            targetDocScope.TargetElementFormat,
            null
            );

          //Only log on error
          if (res?.Errors?.Any() == true)
          {
            // The processor's errors are kept for the response. They are logged only when the list
            // reports errors or warnings.
            respErrors.AddRange(res.Errors);

            if (respErrors.HasErrors || respErrors.HasWarnings)
            {
              var errs = string.Format("Errors found during processing", documentWorkFile, Environment.NewLine);

              errs += res.Errors.Select(_ => _.ToString(_logger.IsDebugEnabled)).JoinNotNull(Environment.NewLine);

              _logger.Error(errs);
            }
          }

          // The processor's output replaces the work file, so the cache, the hash and the final
          // cleanup all use the processed file.
          documentWorkFile = res.WorkFile;

        }
        else if (documentTemplate.IsOldTemplate)
        {
          documentWorkFile = await _processorOld.CreateDocument(targetDocScope, documentWorkFile, documentTemplate);
        }
        else
        {
            throw new InvalidOperationException("failed to determine template type for" + documentTemplate.Id);
        }

        bool pluginChangedAutoId = false;

        // When the scope has an auto-id generator, its number field is incremented and the owning
        // element is saved, e.g. 41 becomes 42. The response then reports PluginChangedAutoId.
        if (targetDocScope.AutoIdGenerator.HasValue)
        {
          Nornenia.Unify.Common.HierarchyElement realAutoIdGen = targetDocScope.AutoIdGenerator.HierarchyElement;
          Nornenia.Unify.Common.NumberExtraField nef = targetDocScope.AutoIdGenerator.NumberExtraField;
          Nornenia.Unify.Common.Extensions.Info(_logger, () => "Computing and storing autoid value in " + realAutoIdGen.WebDavName + " " + realAutoIdGen.ItemUri);

          nef.Value++;

          await _backend.updateHierarchyElement(realAutoIdGen);
          pluginChangedAutoId = true;
        }

        // append the extension of the work file when the name has none
        if (!targetName.Any(_ => '.' == _))
          targetName =
              string.Concat
              (targetName,
              Path.GetExtension(documentWorkFile.Name));

        // get the name from the results of the placeholders replacements
        var filename = targetName;

        // get the max lenght of the name allowed
        Nornenia.Unify.Common.DocumentFieldViewSettings settingDocName = Nornenia.Unify.Common.ElementFormatExtensions.GetSetting(targetFormat, Nornenia.Unify.Common.DocumentField.Name);
        // The name is trimmed to the format's maximum length only when the format defines a
        // setting for the Name field; otherwise it passes through unchanged.
        if (settingDocName != null)
        {
          filename = Nornenia.Unify.Common.PathHelper.CreateValidFileName(targetName, settingDocName.MaxLength, null);
        }

        // The file's hash is computed before it is handed to the cache and is stored in the
        // entry's info file beside it.
        var md5 = Md5Value.CreateMD5(documentWorkFile.Path);

        string pfileName = NorneniaWCF._fileCache.AddFile(documentWorkFile.Path, true);

        using (var md5Stream = NorneniaWCF._fileCache.AddInfoFile(pfileName))
          new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(md5Stream, md5);
        // The handle is built from the cache file name and its data is returned to the client.
        var fileHandle = NorneniaFileHandleServer.Create(pfileName);

        return new CreatedFile()
        {
          FileName = filename,
          NorneniaFileHandleData = fileHandle.Data,
          Errors = respErrors,
          PluginChangedAutoId = pluginChangedAutoId
        };
      }
      finally
      {
        // This runs on success and on failure, and deletes the file at whichever path
        // documentWorkFile holds last.
        if (File.Exists(documentWorkFile.Path))
        {
          File.Delete(documentWorkFile.Path);
        }
      }
    }

    /// <summary>
    /// Carries CreateDocumentImpl's result to CreateFromDocTemplate, which copies what it needs
    /// into the response.
    /// </summary>
    internal class CreatedFile
    {
      public string FileName;
      public byte[] NorneniaFileHandleData;
      public List<ErrorValues> Errors;
      public bool PluginChangedAutoId;
    }

    public async Task<ReplacePlaceholdersResponse> ReplacePlaceholders(ReplacePlaceholderRequest request)
    {
      if (request == null)
      {
        throw new ArgumentNullException(nameof(request));
      }

      var placeholders = new Dictionary<string, string>();

      // Placeholders are resolved only when the template exists and defines some; otherwise an
      // empty dictionary comes back and the request's AutoIdSource is echoed unchanged.
      var documentTemplate = await _backend.fetchDocTemplate(request.PluginVersion, request.DocTemplateId);
      if (documentTemplate?.PlaceHolders != null)
      {
        var archivedDocument = await _backend.fetchHierarchyDocument(request.ArchivedDocItemUri);

        // A null callback is passed here, so backend failures are not collected as they are in
        // CreateFromDocTemplate.
        var targetElement = await _backend.fetchHierarchyElement(request.TargetElementItemUri, null);
        var targetFormat = await _backend.fetchElementFormat(targetElement.FormatId, null);
        var placeholdersScope = await ReplacePlaceholdersScope.Create(
          targetFormat,
          request.TargetDocName,
          request.TargetElementItemUri,
          _autoIdGeneratorFactory,
          request.AutoIdSource);

        // Values are resolved one at a time in template order against the same scope. A duplicate
        // key makes Dictionary.Add throw.
        foreach (var placeholder in documentTemplate.PlaceHolders)
        {
          placeholders.Add(
            placeholder.Key,
            await _tokenizerReplacer.ReplacePlaceholders(
              placeholder.Value,
              placeholdersScope,
              documentTemplate,
              archivedDocument,
              request.AttachmentFileNames)
            );
        }

        //here: StaticAutoId is read from a REAL inPoint element; nothing is advanced!
        request.AutoIdSource = placeholdersScope.AutoIdGenerator.Source;
      }

      return new ReplacePlaceholdersResponse
      {
        Placeholders = placeholders,
        AutoIdSource = request.AutoIdSource
      };
    }

    /// <summary>
    /// Resolves a single value against the template, the target element's format and an optional
    /// archived document.
    /// </summary>
    public async Task<ReplaceDocumentNameResponse> ReplacePlaceholderValue(string value, ReplacePlaceholderRequest request)
    {
      if (request == null)
      {
        throw new ArgumentNullException(nameof(request));
      }

      Nornenia.Unify.Common.HierarchyElement targetElement;
      try
      {
        // Each backend call is wrapped so its failure is rethrown with the URI or ID that caused
        // it, keeping the original as the inner exception.
        targetElement = await _backend.fetchHierarchyElement(request.TargetElementItemUri, null);
      }
      catch (Exception e)
      {
        throw new Exception("Failure in element request for" + request.TargetElementItemUri, e);
      }

      Nornenia.Unify.Common.ElementFormat targetFormat;
      try
      {
        // Here the format is requested by the element's item URI, not by the element's FormatId as
        // in the other methods.
        targetFormat = await _backend.fetchElementFormat( request.TargetElementItemUri );
      }

      catch ( Exception e )
      {
        throw new Exception( "Failure in format request for" + request.TargetElementItemUri, e );
      }

      DocTemplate documentTemplate;
      try
      {
        documentTemplate = await _backend.fetchDocTemplate(request.PluginVersion, request.DocTemplateId);
      }
      catch (Exception e)
      {
        throw new Exception("Failure in template fetch for" + request.DocTemplateId, e);
      }

      Nornenia.Unify.Common.HierarchyDocument archivedDocument = null;
      // The archived document is optional; with no URI it stays null and the tokenizer receives
      // null.
      if (!string.IsNullOrEmpty(request.ArchivedDocItemUri))
      {
        try
        {
          archivedDocument = await _backend.fetchHierarchyDocument(request.ArchivedDocItemUri);
        }
        catch (Exception e)
        {
          throw new Exception("Failure in document request for" + request.ArchivedDocItemUri, e);
        }
      }

      var placeholdersScope = await ReplacePlaceholdersScope.Create(
        targetFormat,
        request.TargetDocName,
        request.TargetElementItemUri,
        _autoIdGeneratorFactory,
        request.AutoIdSource);

      var result = await _tokenizerReplacer.ReplacePlaceholders(
        value,
        placeholdersScope,
        documentTemplate,
        archivedDocument,
        request.AttachmentFileNames);

      // The scope's source is returned with the value so the caller can pass the auto-id state
      // back in on a later request.
      return new ReplaceDocumentNameResponse
      {
        Value = result,
        AutoIdSource = placeholdersScope.AutoIdGenerator.Source
      };
    }
  }
}

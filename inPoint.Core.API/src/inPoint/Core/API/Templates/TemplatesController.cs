/*
 * Exposes HTTP endpoints that list, read, create, patch and delete folder templates for the folder
 * or site named by an itemUri, and that create a new folder from a stored template. Each action
 * wraps the itemUri, the current principal and both WCF clients in a UriInfos. That UriInfos is
 * handed to the data-access object, which lists, adds or removes the stored templates. Reads and
 * updates keep only entries whose selected flag is set and whose Name equals the requested name,
 * and turn the result into DTOs with HATEOAS links through the template converter and a
 * FolderTemplateFetcher built from the request's Url helper. The helper objects are constructed in
 * the constructor rather than injected, and they share the controller's logger, converters and WCF
 * clients. Several failure paths are reported by throwing ApiException with a status code instead
 * of returning a result.
 */
using inPoint.Common.FolderTemplates;
using inPoint.Core.API.Shared;
using inPoint.Core.API.Shared.DTOConverter;
using inPoint.Core.SDK;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using inPoint.Plugins.CommandAction.FolderTemplates;
using inPoint.Utils;
using inPoint.Web.Common.Config;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.FolderTemplates;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace inPoint.Core.API.Templates
{
  /// <summary>
  /// Every action sits under the versioned templates route and carries the ApiAuthorize attribute
  /// applied here.
  /// </summary>
  [ApiController, ApiAuthorize]
  [Route("api/v{version:apiVersion}/templates")]
  [Produces("application/json")]
  public class TemplatesController : Controller
  {
    private readonly ILogger _logger;
    private readonly IDTOConverter_Template _dtoConverter;
    private readonly IHateoasBuilder _hateoasBuilder;
    private readonly IConfiguration _configuration;
    private readonly IPrincipalInfo _currentPrincipal;
    /// <summary>
    /// Used both for the administrator check and, through UriInfos and FolderFetcher, for template
    /// storage and lookup.
    /// </summary>
    private readonly INorneniaWCF _norneniaWCF;
    private readonly IUnifyWcf _unifyWCF;
    /// <summary>
    /// Shared by folderTemplateDataAccess and by the patch path, which writes templates back
    /// through SetTemplates directly.
    /// </summary>
    private readonly IFolderTemplateUtils _folderTemplateUtils;
    private readonly IHierarchyElementRecursivUtils _hierarchyElementRecursivUtils;
    /// <summary>
    /// Snapshots an existing folder into a recursive template element and assembles the
    /// FolderTemplate object from it.
    /// </summary>
    private readonly IFolderTemplateBuilder _folderTemplateBuilder;
    /// <summary>
    /// Performs all listing, adding and removing of stored templates; every call receives a
    /// UriInfos built for the request's itemUri.
    /// </summary>
    private readonly IFolderTemplateDataAccess folderTemplateDataAccess;

    /// <summary>
    /// Name of route to read a Folder Template.
    /// </summary>
    internal const string route_ReadFolderTemplate = "ReadFolderTemplate";

    /// <summary>
    /// Only logger, dtoConverter, hateoasBuilder and configuration are null-checked. A null
    /// currentUser, norneniaWCF or unifyWCF surfaces only on first use.
    /// </summary>
    public TemplatesController(
      ILogger<TemplatesController> logger,
      DTOConverter_TemplateV1 dtoConverter,
      DTOConverter_ElementV1 dtoConverter_Element,
      IDTOConverter_Format dtoConverter_Format,
      HateoasBuilderV1 hateoasBuilder,
      IConfiguration configuration,
      IPrincipalInfo currentUser,
      INorneniaWCF norneniaWCF,
      IUnifyWcf unifyWCF)
    {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      _dtoConverter = dtoConverter ?? throw new ArgumentNullException(nameof(dtoConverter));
      _hateoasBuilder = hateoasBuilder ?? throw new ArgumentNullException(nameof(hateoasBuilder));
      _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
      _currentPrincipal = currentUser;
      _norneniaWCF = norneniaWCF;
      _unifyWCF = unifyWCF;

      // These helpers are created once per controller instance and receive the same logger,
      // converters and WCF clients that were passed to the constructor.
      _folderTemplateUtils = new FolderTemplateUtils(new ItemUriRelocator());
      _hierarchyElementRecursivUtils = new HierarchyElementRecursivUtils(logger, dtoConverter_Element, dtoConverter_Format);
      _folderTemplateBuilder = new FolderTemplateBuilder(new IconPaths(), new FolderFetcher(_unifyWCF, _norneniaWCF));
      // Receives the same _folderTemplateUtils instance, so the data-access object and the direct
      // SetTemplates call in ApplyChangesToFolderTemplate work through one utils object.
      folderTemplateDataAccess = new FolderTemplateDataAccess(logger, _folderTemplateUtils);
    }

    /// <summary>
    /// Evaluated anew on each read, so each use makes a WCF call; IsRoot is only called when
    /// IsTenantAdmin returns false. The flag is passed to ListAll and Remove and changes what they
    /// return.
    /// </summary>
    private bool IsAdministrator => _norneniaWCF.IsTenantAdmin() || _norneniaWCF.IsRoot();

    #region POST verbs

    /// <summary>
    /// Creates a new Folder Template.
    /// </summary>
    /// <param name="itemUri">ItemUri of the HierarchyItemType.Folder for which to create a Template.</param>
    /// <param name="newValues">Values used to seed the Name and Description properties of the Template.
    /// If not specified, a generated unique ID is used.</param>
    /// <param name="cancellationToken">Gets a value that can be used to cancel the request.</param>
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status412PreconditionFailed)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(typeof(FolderTemplateDTO), StatusCodes.Status201Created)]
    [Produces("application/json", "application/json+hateoas")]
    [HttpPost("folder", Name = "CreateFolderTemplate")]
    public async Task<IActionResult> CreateFolderTemplate(
      [Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.FolderWithSiteId)] string itemUri,
      [FromBody] FolderTemplateDTO newValues,
      [FromHeader(Name = "Accept")] string accept,
      CancellationToken cancellationToken)
    {
      (FolderTemplateDTO template, string link) = await CreateFolderTemplateActiveNode(itemUri, newValues, accept, cancellationToken);

      // A null DTO maps to 404. Failures while building or storing the template surface as
      // exceptions from the helper, not as a null value.
      if (template == null)
        return StatusCode(StatusCodes.Status404NotFound);

      // The Location header holds the self URI that the HATEOAS builder produced from the
      // template's final Name, which may be a generated value.
      Response.Headers.Add("Location", link);

      return StatusCode(StatusCodes.Status201Created, template);
    }

    /// <summary>
    /// Creates a new Folder via a FolderTemplate.
    /// </summary>
    /// <param name="itemUri">ItemUri of the Santiam.Site within which to create a new folder from a Template.</param>
    /// <param name="templateName">Name of the template to retrieve.</param>
    /// <param name="folderName">Name of the folder that will be created.</param>
    /// <param name="newValues">An optional HierarchyElementRecursuveDTO with values merged with the Template Values.  New Users are permissible.</param>
    /// <param name="cancellationToken">Gets a value that can be used to cancel the request.</param>
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(typeof(string), StatusCodes.Status201Created)]
    [Produces("text/plain")]
    [HttpPost("folders", Name = "FoldersCreateFromTemplate")]
    public Task<IActionResult> FoldersCreateFromTemplate([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.FolderWithSiteId)] string itemUri,
      [Required] string templateName,
      string folderName,
      [FromBody] HierarchyElementRecursiveDTO newValues,
      CancellationToken cancellationToken)
    {
      // Calls the other action directly, so both routes share one behaviour, including its
      // Location header and text/plain response.
      return ApplyFolderTemplate(itemUri, templateName, folderName, newValues, cancellationToken);
    }

    /// <summary>
    /// Applies a FolderTemplate to an existing folder.
    /// </summary>
    /// <param name="itemUri">ItemUri of the folder to which the Template should be applied.</param>
    /// <param name="templateName">Name of the template to retrieve.</param>
    /// <param name="folderName">Name of the folder that will be created.</param>
    /// <param name="newValues">An optional HierarchyElementRecursuveDTO with values merged with the Template Values.  New Users are permissible.</param>
    /// <param name="cancellationToken">Gets a value that can be used to cancel the request.</param>
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status412PreconditionFailed)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(typeof(string), StatusCodes.Status201Created)]
    [Produces("text/plain")]
    [HttpPost("folder/apply", Name = "ApplyFolderTemplate")]
    public async Task<IActionResult> ApplyFolderTemplate([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.FolderWithSiteId)] string itemUri,
      [Required] string templateName,
      string folderName,
      [FromBody] HierarchyElementRecursiveDTO newValues,
      CancellationToken cancellationToken)
    {
      // A missing template, duplicate templates or a missing target throw inside the helper. Null
      // here only happens when the folder creation itself returns null.
      Nornenia.Unify.Common.HierarchyElement newFolder = await CreateFromFolderTemplate(itemUri, templateName, folderName, newValues, cancellationToken);

      if (newFolder == null)
        return StatusCode(StatusCodes.Status404NotFound);

      // Points at the element-read route of ElementsController for the newly created folder rather
      // than at a template.
      Response.Headers.Add("Location", Url.Link(ElementsController.route_Read, new
      {
        itemUri = newFolder.ItemUri
      }));
      // The body is only the new folder's ItemUri string, hence the plain-text content type.
      Response.ContentType = "text/plain";

      return StatusCode(StatusCodes.Status201Created, newFolder?.ItemUri);
    }
    #endregion

    #region GET verbs

    /// <summary>
    /// Retrieves all Folder Templates for a Santiam.Site.
    /// </summary>
    /// <param name="itemUri">ItemUri of the Santiam.Site containing the folder templates to retrieve.</param>
    [ProducesResponseType(typeof(FolderTemplateDTO[]), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(FolderTemplateDTO[]), StatusCodes.Status204NoContent)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status412PreconditionFailed)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
    [Produces("application/json", "application/json+hateoas")]
    [HttpGet("folder", Name = "ListFolderTemplates")]
    public async Task<IActionResult> ListFolderTemplates([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.FolderWithSiteId)] string itemUri, [FromHeader(Name = "Accept")] string accept)
    {
      // The helper converts every selected template for the itemUri.
      FolderTemplateDTO[] result = await ListFolderTemplatesAsItemParentOfIndifference(itemUri, accept);

      if (result == null)
        return StatusCode(StatusCodes.Status404NotFound);

      // An empty array is a success and returns 204 with no body. For example,
      // three templates give 200 and none give 204.
      return result.Length != 0 ? StatusCode(StatusCodes.Status200OK, result) : StatusCode(StatusCodes.Status204NoContent);
    }

    /// <summary>
    /// Retrieves a single Folder Template.
    /// </summary>
    /// <param name="itemUri">ItemUri of the HierarchyItemType.Folder for which the Template belongs.</param>
    /// <param name="templateName">Name of the template to retrieve.</param>
    [ProducesResponseType(typeof(FolderTemplateDTOWithSummary), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
    [HttpGet("folder/summary", Name = "ReadFolderTemplate")]
    public async Task<IActionResult> ReadFolderTemplate(
      [Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.FolderWithSiteId)] string itemUri,
      [Required] string templateName)
    {
      // Returns the first selected template whose name matches, or null when there is none.
      inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate template = await FindFolderTemplate(itemUri, templateName);

      if (template == null)
        return StatusCode(StatusCodes.Status404NotFound);

      // No Accept header is passed here, unlike the list and patch paths, which forward the
      // request's header to the fetcher.
      FolderTemplateFetcher fetcher = new FolderTemplateFetcher(_unifyWCF, Url, acceptHeader: null);

      // The summary DTO is built from the stored template as it is; nothing is written back.
      return StatusCode(StatusCodes.Status200OK, GetTemplateDtoWithSummaryFromElement(itemUri, template, fetcher));
    }

    /// <summary>
    /// Retrieves all Folder Templates for a Santiam.Site.
    /// Secondary convenience method with simplified FromQuery parameter passing.
    /// </summary>
    /// <param name="itemUri">ItemUri of the Santiam.Site containing the folder templates to retrieve.</param>
    [ProducesResponseType(typeof(FolderTemplateDTO[]), StatusCodes.Status200OK)]
    [ProducesResponseType(204)]
    [Produces("application/json", "application/json+hateoas")]
    [HttpGet("folders", Name = "FoldersGetTemplates")]
    public Task<IActionResult> FoldersGetTemplates([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.FolderWithSiteId)] string itemUri, [FromHeader(Name = "Accept")] string accept)
    {
      // Calls the list action directly, so status codes and body are identical to GET folder.
      return ListFolderTemplates(itemUri, accept);
    }

    /// <summary>
    /// Convenience method for retrieving the FolderTemplateDTOWithSummary.
    /// </summary>
    /// <param name="itemUri">ItemUri of the HierarchyItemType.Folder for which the Template belongs.</param>
    /// <param name="templateName">Name of the template to retrieve.</param>
    [ProducesResponseType(typeof(FolderTemplateDTOWithSummary), StatusCodes.Status200OK)]
    [ProducesResponseType(204)]
    [HttpGet("folders/summary", Name = "FoldersGetSummary")]
    public Task<IActionResult> FoldersGetSummary([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.FolderWithSiteId)] string itemUri,
      [Required] string templateName)
    {
      // Calls the read action directly, so a missing template also gives 404 here.
      return ReadFolderTemplate(itemUri, templateName);
    }
    #endregion

    #region PATCH verbs

    /// <summary>
    /// Updates a Folder Template.  <paramref name="itemUri">ItemUri</paramref> MUST specify a &lt;Folder&gt;.  
    /// The Folder Template will be populated with values from the patched FolderTemplateDTOWithSummary.
    /// </summary>
    /// <param name="itemUri">ItemUri of the Folder Template to update.</param>
    /// <param name="templateName">Name of the template to update.</param>
    /// <param name="patch">JsonPatchDocument of properties and values to patch.</param>
    /// <param name="accept">Http Accept header.</param>
    /// <param name="cancellationToken">Gets a value that can be used to cancel the request.</param>
    [ProducesResponseType(typeof(FolderTemplateDTOWithSummary), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
    [Produces("application/json", "application/json+hateoas")]
    [HttpPatch("folder", Name = "UpdateFolderTemplate")]
    public Task<IActionResult> UpdateFolderTemplate([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.FolderWithSiteId)] string itemUri,
      [Required] string templateName,
      [FromBody, Required] JsonPatchDocument<FolderTemplateDTOWithSummary> patch,
      [FromHeader(Name = "Accept")] string accept,
      CancellationToken cancellationToken)
    {
      // All the work, including the 404 and the error mapping, happens in
      // ApplyChangesToFolderTemplate.
      return ApplyChangesToFolderTemplate(itemUri, templateName, patch, accept, cancellationToken);
    }

    #endregion

    #region DELETE verbs
    /// <summary>
    /// Removes a Folder Template.
    /// </summary>
    /// <param name="itemUri">ItemUri of the HierarchyItemType.Folder for which to remove the Template.</param>
    /// <param name="templateName">Name of the Folder Template to be removed.</param>
    /// <param name="cancellationToken">Gets a value that can be used to cancel the request.</param>
    [ProducesResponseType(typeof(FolderTemplateDTOWithSummary), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status412PreconditionFailed)]
    [ProducesResponseType(typeof(ApiError), StatusCodes.Status500InternalServerError)]
    [Produces("application/json")]
    [HttpDelete("folder", Name = "DeleteFolderTemplate")]
    public async Task<IActionResult> DeleteFolderTemplate([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.FolderWithSiteId)] string itemUri,
      [Required] string templateName,
      CancellationToken cancellationToken)
    {
      // Null means no selected template with that name was removed.
      FolderTemplateDTOWithSummary deleted = await RemoveFolderTemplate(itemUri, templateName, cancellationToken);

      if (deleted == null)
        return StatusCode(StatusCodes.Status404NotFound);

      // The body describes the template that was just removed.
      return StatusCode(StatusCodes.Status200OK, deleted);
    }

    #endregion

    #region local methods

    /// <summary>
    /// Builds the template from the live folder and stores it through the data-access object. It
    /// then returns the DTO together with the self link used for the Location header.
    /// </summary>
    private async Task<(FolderTemplateDTO template, string link)> CreateFolderTemplateActiveNode(string itemUri, FolderTemplateDTO newValues, string accept, CancellationToken cancellationToken)
    {
      inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate template = await BuildFolderTemplate(itemUri, newValues, cancellationToken);

      // Checked after building but before Add, so a cancelled request stores nothing; once Add has
      // started, cancellation is not checked again here.
      cancellationToken.ThrowIfCancellationRequested();

      UriInfos boxUris = new UriInfos(itemUri, _currentPrincipal, _norneniaWCF, _unifyWCF, _logger);
      // Persists the new template in the template store identified by this UriInfos.
      await folderTemplateDataAccess.Add(template, boxUris, cancellationToken);

      // Uses template.Name, which may be the generated default when the request body gave no name.
      string link = _hateoasBuilder.FolderTemplateSelfUri(Url, itemUri, template.Name);

      FolderTemplateFetcher fetcher = new FolderTemplateFetcher(_unifyWCF, Url, accept);

      return (GetTemplateDtoFromElement(itemUri, template, fetcher), link);
    }

    /// <summary>
    /// Reads the folder synchronously over WCF and turns its subtree into a recursive template
    /// element. It then combines that element with the request values, falling back to defaults for
    /// each missing value.
    /// </summary>
    private async Task<inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate> BuildFolderTemplate(string itemUri, FolderTemplateDTO newValues, CancellationToken cancellationToken)
    {
      Nornenia.Unify.Common.HierarchyElement element = _unifyWCF.GetHierarchyElement(itemUri);

      // GetHierarchyElement takes no token, so cancellation can only be noticed after it returns.
      cancellationToken.ThrowIfCancellationRequested();

      inPoint.Plugins.CommandAction.FolderTemplates.HierarchyElementRecursive templateElement;
      try
      {
        // Any exception from CreateTemplateElement, including an OperationCanceledException, is
        // logged and rethrown as a 500 ApiException by the catch below.
        templateElement = await _folderTemplateBuilder.CreateTemplateElement(element, cancellationToken);
      }
      catch (Exception ex)
      {
        FluentLoggerExtensions.Result result = _logger.WithError("Could not create a template element from: " + element.ItemUri).Args(element.ItemUri).Exception(ex).Log();
        throw new ApiException(result.Message, LoggingEvents.Undefined, StatusCodes.Status500InternalServerError);
      }

      // One generated value serves as both Name and TargetFolderName whenever either is missing,
      // so a body without both gets matching names.
      string defaultName = string.Format("{0}", Guid.NewGuid());

      // When newValues is null, TargetUsers and Owners are passed as null. Description defaults to
      // the current local time formatted with the current culture.
      return _folderTemplateBuilder.Build(
        newValues?.Name ?? defaultName,
        newValues?.Description ?? string.Format("{0}", DateTime.Now),
        templateElement,
        newValues?.TargetFolderName ?? defaultName,
        newValues?.TargetUsers,
        newValues?.Owners);
    }

    /// <summary>
    /// Lists every stored template for the itemUri, keeps the selected ones and converts each to a
    /// DTO with links. The method awaits a Task.FromResult wrapper around an already computed
    /// array.
    /// </summary>
    private async Task<FolderTemplateDTO[]> ListFolderTemplatesAsItemParentOfIndifference(string itemUriValue, string acceptHeader)
    {
      UriInfos boxUris = new UriInfos(itemUriValue, _currentPrincipal, _norneniaWCF, _unifyWCF, _logger);

      FolderTemplateFetchResult[] result = await folderTemplateDataAccess.ListAll(boxUris, IsAdministrator);

      // Unselected entries are dropped, so a store that holds only unselected templates yields an
      // empty array and the action returns 204.
      inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate[] templates = result.Where(_ => _.selected).Select(_ => _.template).ToArray();

      FolderTemplateFetcher fetcher = new FolderTemplateFetcher(_unifyWCF, Url, acceptHeader);

      return await Task.FromResult(templates.Select(_ => GetTemplateDtoFromElement(itemUriValue, _, fetcher)).ToArray());
    }

    /// <summary>
    /// The name test uses string equality, so it is ordinal and case-sensitive; for example
    /// "Projects" does not match "projects".
    /// </summary>
    private async Task<inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate> FindFolderTemplate(string itemUriValue, string templateName)
    {
      UriInfos boxUris = new UriInfos(itemUriValue, _currentPrincipal, _norneniaWCF, _unifyWCF, _logger);

      FolderTemplateFetchResult[] result = await folderTemplateDataAccess.ListAll(boxUris, IsAdministrator);

      inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate[] fetchedTemplate = result.Where(_ => _.selected).Select(_ => _.template).Where(_ => _.Name == templateName).ToArray();

      if (fetchedTemplate.Length < 1)
        return null;

      // Duplicates only log a warning, and the first match in list order wins; creation from a
      // template instead rejects duplicates with 500.
      if (fetchedTemplate.Length > 1)
        _logger.WithWarning("Found more than one Template for TemplateName: {TemplateName}, ItemUri: {ItemUri}.").Args(templateName, itemUriValue).Log();

      return fetchedTemplate[0];
    }

    /// <summary>
    /// Runs a read-modify-write. All templates are loaded, the selected one with the given name is
    /// turned into a summary DTO and the JSON patch is applied to that DTO. The DTO is converted
    /// back and the full template list is written again. Patch errors are collected rather than
    /// thrown by ApplyTo and are then mapped to 409 or 500.
    /// </summary>
    private async Task<IActionResult> ApplyChangesToFolderTemplate(
      string targetItemUriValue,
      string templateName,
      JsonPatchDocument<FolderTemplateDTOWithSummary> patch,
      string accept,
      CancellationToken cancellationToken)
    {
      UriInfos boxUris = new UriInfos(targetItemUriValue, _currentPrincipal, _norneniaWCF, _unifyWCF, _logger);

      FolderTemplateFetchResult[] allResults = await folderTemplateDataAccess.ListAll(boxUris, IsAdministrator);

      // allResults is kept whole because SetTemplates below rewrites the complete list, unselected
      // entries included.
      FolderTemplateFetchResult[] fetchResults = allResults
        .Where(_ => _.selected && _.template.Name == templateName).ToArray();

      // Checked before any write, so a cancelled request cannot change the store.
      cancellationToken.ThrowIfCancellationRequested();

      if (fetchResults.Length < 1)
        return StatusCode(StatusCodes.Status404NotFound);

      // Only the first match is patched; any other entries with the same name are written back
      // unchanged.
      if (fetchResults.Length > 1)
        _logger.WithWarning("Found more than one Template for TemplateName: {TemplateName}, ItemUri: {ItemUri}.").Args(templateName, targetItemUriValue).Log();

      FolderTemplateFetcher fetcher = new FolderTemplateFetcher(_unifyWCF, Url, accept);

      List<JsonPatchError> errors = new List<JsonPatchError>();
      FolderTemplateDTOWithSummary folderTemplateDto = GetTemplateDtoWithSummaryFromElement(targetItemUriValue, fetchResults[0].template, fetcher);

      // Passing an error callback makes ApplyTo report each failing operation into errors instead
      // of throwing on the first one.
      patch.ApplyTo(folderTemplateDto, _ => errors.Add(_));

      // The last cancellation point; after it the write below runs to completion.
      cancellationToken.ThrowIfCancellationRequested();

      if (errors.Count == 0)
      {
        ElementFormatFetcher format = new ElementFormatFetcher(_unifyWCF);

        // The original Folder hierarchy is handed to the converter next to the patched DTO. The
        // new template reaches SetTemplates only through allResults, so the update depends on
        // fetchResults[0] being the same entry object that allResults holds.
        fetchResults[0].template = FromDTO(folderTemplateDto, fetchResults[0].template.Folder, format);
        // Stores the whole list again, not just the changed template, so every other template is
        // written back as it was read.
        await _folderTemplateUtils.SetTemplates(boxUris, allResults.Select(_ => _.template).ToList());

        // Returns the patched DTO itself rather than re-reading the stored template.
        return StatusCode(StatusCodes.Status200OK, folderTemplateDto);
      }

      // If any error is an out-of-range add or replace, only those errors are reported, with 409.
      // Otherwise every collected error is reported with 500.
      JsonPatchError[] themErrors = errors.Where(IsAddReplaceOutOfRange).ToArray();
      if (themErrors.Any())
      {
        throw new ApiException("The following validation error(s) have occurred:" + Environment.NewLine + string.Join(Environment.NewLine, themErrors.Select(_ => _.ErrorMessage)), LoggingEvents.ApiVerbUpdate, StatusCodes.Status409Conflict);
      }
      throw new ApiException("The following validation error(s) have occurred:" + Environment.NewLine + string.Join(Environment.NewLine, errors.Select(_ => _.ErrorMessage)), LoggingEvents.ApiVerbUpdate, StatusCodes.Status500InternalServerError);

      // Matches a patch error whose operation type equals the bitwise OR of the Add and Replace
      // enum values as integers. A null error, operation or operation type gives a null int?,
      // which never equals, so it returns false.
      bool IsAddReplaceOutOfRange(JsonPatchError _)
      {
        int addReplace = (int)OperationType.Add | (int)OperationType.Replace;
        if (addReplace != (int?)_?.Operation?.OperationType)
        {
          return false;
        }

        const string outOfRangeMessageStart = "The target location specified by path segment";
        // The suffix is built from the operation's path; for path "/a/5" it reads " has value
        // '/a/5' which is out of bounds for a target array".
        string outOfRangeMessageEnds = string.Format(" has value '{0}' which is out of bounds for a target array", _.Operation.path, _.Operation.value);

        // A null ErrorMessage is treated as empty, so it can never match the fixed prefix.
        return (_.ErrorMessage ?? string.Empty).StartsWith(outOfRangeMessageStart) && (_.ErrorMessage ?? string.Empty).EndsWith(outOfRangeMessageEnds);
      }
    }

    /// <summary>
    /// Removes the first selected template with the given name through the data-access object and
    /// returns a summary DTO of the removed template, or null when nothing matched.
    /// </summary>
    private async Task<FolderTemplateDTOWithSummary> RemoveFolderTemplate(string itemUriValue, string templateName, CancellationToken cancellationToken)
    {
      UriInfos boxUris = new UriInfos(itemUriValue, _currentPrincipal, _norneniaWCF, _unifyWCF, _logger);

      inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate deleted =
        await folderTemplateDataAccess.Remove(boxUris, IsAdministrator, cancellationToken, _ => _.selected && _.template.Name == templateName);

      if (deleted == null)
        return null;

      FolderTemplateFetcher fetcher = new FolderTemplateFetcher(_unifyWCF, Url, acceptHeader: null);

      // The DTO and its links are built from the template object that Remove returned, after it
      // has already left the store.
      return await Task.FromResult(GetTemplateDtoWithSummaryFromElement(itemUriValue, deleted, fetcher));
    }

    /// <summary>
    /// Creates a folder from a template in four steps. It finds exactly one template by name and
    /// loads the target element. It then merges the caller's values over the template's DTO form,
    /// converts the merged tree back and creates the folder under the target.
    /// </summary>
    private async Task<Nornenia.Unify.Common.HierarchyElement> CreateFromFolderTemplate(string folderItemUri, string templateName, string folderName, HierarchyElementRecursiveDTO newValues, CancellationToken cancellationToken)
    {
      UriInfos boxUris = new UriInfos(folderItemUri, _currentPrincipal, _norneniaWCF, _unifyWCF, _logger);

      //
      // get the template...
      //
      inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate[] folderTemplates = await folderTemplateDataAccess.ListForCreation(templateName, boxUris);

      // The lookup goes through ListForCreation rather than ListAll and receives no administrator
      // flag.
      if (folderTemplates.Length == 0)
      {
        FluentLoggerExtensions.Result result = _logger.WithError("The specified Folder Template was not found.").Args().Log();
        throw new ApiException(result.Message, LoggingEvents.FolderTemplates, StatusCodes.Status404NotFound);
      }

      // Unlike reading and patching, more than one match is an error here and gives a 500 instead
      // of picking the first.
      if (folderTemplates.Length > 1)
      {
        FluentLoggerExtensions.Result result = _logger.WithError("Found more than one Template for TemplateName: {TemplateName}, ItemUri: {ItemUri}.").Args(templateName, folderItemUri).Log();
        throw new ApiException(result.Message, LoggingEvents.FolderTemplates, StatusCodes.Status500InternalServerError);
      }

      inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate folderTemplate = folderTemplates[0];

      //
      // fetch the destination...
      //
      Nornenia.Unify.Common.HierarchyElement target = await boxUris.Element_Get(folderItemUri);
      // The element named by itemUri is the parent under which the new folder is created.
      if (target == null)
      {
        FluentLoggerExtensions.Result result = _logger.WithError("Could not find the specified resource: {ItemUri}.").Args(folderItemUri).Log();
        throw new ApiException(result.Message, LoggingEvents.FolderTemplates, StatusCodes.Status404NotFound);
      }

      inPoint.Plugins.CommandAction.FolderTemplates.HierarchyElementRecursive templateFolder = folderTemplate.Folder;
      // A template without a Folder tree cannot be applied and is reported as not found.
      if (templateFolder == null)
      {
        FluentLoggerExtensions.Result result = _logger.WithError("Could not load Folder Template: '{TemplateName}'.").Args(templateName).Log();
        throw new ApiException(result.Message, LoggingEvents.FolderTemplates, StatusCodes.Status404NotFound);
      }

      FolderTemplateFetcher fetcher = new FolderTemplateFetcher(_unifyWCF, Url, acceptHeader: null);
      ElementFormatFetcher format = new ElementFormatFetcher(_unifyWCF);
      //
      // merge the temlate...
      //
      HierarchyElementRecursiveDTO dtoFolder = _dtoConverter.ToHierarchyElementRecursiveDTO(templateFolder, fetcher, true);

      // The ToJSON argument is computed before the logger call, so the whole template is
      // serialised even when debug logging is off.
      _logger.WithDebug("Template: {Template}").Args(dtoFolder.ToJSON()).Log();

      // Applied to the caller's values before the merge, using the template's folder and its
      // formats as the reference.
      _hierarchyElementRecursivUtils.RemoveBlacklistedFields(newValues, templateFolder, format);

      // The template DTO is the base and newValues is merged over it.
      HierarchyElementRecursiveDTO merged = _hierarchyElementRecursivUtils.Merge<ElementField>(dtoFolder, newValues, false);

      _logger.WithDebug("Merged: {Merged}").Args(merged.ToJSON()).Log();

      // The template's own folder is the reference when converting the merged DTO back into a
      // recursive element.
      inPoint.Plugins.CommandAction.FolderTemplates.HierarchyElementRecursive driver = _hierarchyElementRecursivUtils.ToHierarchyElementRecursive(merged, templateFolder, format);

      // Runs with the current principal's Id; _currentPrincipal was not null-checked in the
      // constructor. folderName may be null because the action does not require it.
      Nornenia.Unify.Common.HierarchyElement created = await _folderTemplateUtils.CreateFromTemplate(target, driver, folderName, boxUris, _currentPrincipal.Id, null, cancellationToken, true, false, false);

      return created;
    }

    /// <summary>
    /// Fills a fresh DTO from the template and attaches links built from the fetcher's URL, the
    /// target itemUri and the template name.
    /// </summary>
    private FolderTemplateDTO GetTemplateDtoFromElement(string targetItemUri, inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate data, FolderTemplateFetcher fetcher)
    {
      return _dtoConverter.FromTemplate<FolderTemplateDTO>(new FolderTemplateDTO(), data,
        _hateoasBuilder.GetFolderTemplateLinks(
          fetcher.GetUrl(), targetItemUri, data.Name));
    }

    /// <summary>
    /// Like GetTemplateDtoFromElement but builds the summary variant, and the fetcher itself is
    /// passed to the converter as well.
    /// </summary>
    private FolderTemplateDTOWithSummary GetTemplateDtoWithSummaryFromElement(string targetItemUri, inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate data, FolderTemplateFetcher fetcher)
    {
      return _dtoConverter.FromTemplateWithSummary(new FolderTemplateDTOWithSummary(), data, fetcher,
        _hateoasBuilder.GetFolderTemplateLinks(
          fetcher.GetUrl(), targetItemUri, data.Name));
    }

    private inPoint.Plugins.CommandAction.FolderTemplates.FolderTemplate FromDTO(FolderTemplateDTOWithSummary dto, inPoint.Plugins.CommandAction.FolderTemplates.HierarchyElementRecursive element, IElementFormatFetcher formatFetcher)
    {
      // Returns null only when both the DTO and the element are null; in every other case the
      // converter decides.
      return dto == null && element == null ? null : _dtoConverter.FromDTO(dto, element, formatFetcher);
    }
    #endregion
  }
}

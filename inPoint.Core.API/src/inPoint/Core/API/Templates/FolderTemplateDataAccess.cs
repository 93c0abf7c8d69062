/*
 * Manages the stored folder-template list through the injected utilities, which read the whole
 * list with GetTemplates and replace it with SetTemplates. Listing methods fetch the list and
 * filter or annotate it with site and permission checks. Add and Remove read the full list, change
 * it in memory, then write the whole list back. Remove builds on ListAll so that its match
 * predicate can see each template's selected flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using inPoint.Plugins.CommandAction.FolderTemplates;
using inPoint.Utils;
using Microsoft.Extensions.Logging;

namespace inPoint.Core.API.Templates
{
    /// <inheritdoc />
    public class FolderTemplateDataAccess : IFolderTemplateDataAccess
    {
        /// <summary>
        /// Used only to warn when Remove matches more than one template.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Supplies template storage and every site and permission check.
        /// </summary>
        private readonly IFolderTemplateUtils _folderTemplateUtils;

        /// <summary>Initializes a new instance of the <see cref="T:inPoint.Core.API.Templates.FolderTemplateDataAccess" />
        /// class with the specified parameters</summary>
        /// <param name="logger"/>
        /// <param name="folderTemplateUtils"/>
        /// <exception cref="T:System.ArgumentNullException">Thrown when <paramref name="logger"/> or <paramref name="folderTemplateUtils"/> is <see langword="null" /></exception>
        public FolderTemplateDataAccess(ILogger logger, IFolderTemplateUtils folderTemplateUtils)
        {
            _logger = logger ?? throw new ArgumentNullException("logger");
            _folderTemplateUtils = folderTemplateUtils ?? throw new ArgumentNullException("folderTemplateUtils");
        }

        /// <inheritdoc />
        public async Task<FolderTemplateFetchResult[]> ListAll(IUriInfos info, bool isAdmin)
        {
            List<FolderTemplate> source = await _folderTemplateUtils.GetTemplates(info);
            return source.Select(delegate (FolderTemplate template)
            {
                FolderTemplateFetchResult result = new FolderTemplateFetchResult();
                bool selected;
                // A template from another site is never selected; admin rights skip only the
                // edit/delete check, not the site check.
                if (_folderTemplateUtils.IsSameSite(template, info))
                {
                    selected = isAdmin || _folderTemplateUtils.IsAllowedToEditOrDelete(template, info);
                }
                else
                {
                    selected = false;
                }

                result.selected = selected;
                result.template = template;
                return result;
            }).ToArray();
        }

        /// <inheritdoc />
        public async Task<FolderTemplate[]> ListForCreation(string templateName, IUriInfos info)
        {
            List<FolderTemplate> array = await _folderTemplateUtils.GetTemplates(info);
            // Filters run in sequence: an exact, case-sensitive name match, then create-below,
            // same-site and use checks. For example, with templates named "A" and "a", a request
            // for "A" keeps only "A".
            return array.Where((FolderTemplate template) => string.Equals(template?.Name, templateName)).Where((FolderTemplate template) => _folderTemplateUtils.CanCreateBelow(template, info)).Where((FolderTemplate template) => _folderTemplateUtils.IsSameSite(template, info)).Where((FolderTemplate template) => _folderTemplateUtils.IsAllowedToUse(template, info)).ToArray();
        }

        /// <inheritdoc />
        public async Task Add(FolderTemplate newFolderTemplate, IUriInfos info, CancellationToken cancellationToken)
        {
            List<FolderTemplate> folderTemplates = await _folderTemplateUtils.GetTemplates(info);
            // Appends to the fetched list, so the write below saves the full existing set plus the
            // new template.
            folderTemplates.Add(newFolderTemplate);
            // Checked only before the write, so a cancelled call leaves the stored list unchanged.
            cancellationToken.ThrowIfCancellationRequested();
            await _folderTemplateUtils.SetTemplates(info, folderTemplates);
        }

        /// <inheritdoc />
        public async Task<FolderTemplate> Remove(IUriInfos info, bool isAdmin, CancellationToken cancellationToken, Func<FolderTemplateFetchResult, bool> matchForDelete)
        {
            FolderTemplateFetchResult[] allTemplates = await ListAll(info, isAdmin);
            // The predicate receives each selected flag, so callers can limit deletion to
            // templates the user may edit.
            FolderTemplateFetchResult[] shouldDelete = allTemplates.Where(matchForDelete).ToArray();
            if (shouldDelete.Length < 1)
            {
                return null;
            }

            if (shouldDelete.Length > 1)
            {
                // Only the first match is removed; the others stay stored.
                _logger.WithWarning("Found more than one folder templates to delete.").Log();
            }

            // Rebuilt from all templates, not just selected ones, so the saved list loses exactly
            // one entry.
            List<FolderTemplate> list = allTemplates.Select((FolderTemplateFetchResult result) => result.template).ToList();
            list.Remove(shouldDelete[0].template);
            cancellationToken.ThrowIfCancellationRequested();
            await _folderTemplateUtils.SetTemplates(info, list);
            return shouldDelete[0].template;
        }
    }
}

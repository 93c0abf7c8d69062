using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using inPoint.Common.DocTemplates;
using Nornenia.API;

namespace Nornenia.WCF
{
    // Called by UnifyWcf.DocTemplate_CreateOrGet.
    public partial class NorneniaWCF
    {
        private const string DocTemplateOp = "DocTemplate_CreateOrGet";

        /// <summary>
        /// The template whose path is the request's document: an existing one (new-style templates of
        /// the hierarchy database first, then old-style plug-in templates of the given plug-in version;
        /// several: lowest id) is reported as WasCreated, plus WasUpdated when the status of the
        /// template's item had to change. With none and ProcessType Create a new-style template is
        /// created from the document (name, icon = extension); with ProcessType Get the result
        /// carries no template (Changes None). The document is read as the current user, so a user
        /// who may not read it gets the access error. Runs synchronously (the caller's user context).
        /// </summary>
        public Task<DocTemplateInfoFull> DocTemplate_CreateOrGet(DocTemplateCreateOrGetRequestFull request, string pluginVersionForOldStyleTemplates)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (request.DocumentId == null)
            {
                throw new ArgumentException("the request names no document item uri", nameof(request));
            }
            if (request.TenantId < 0)
            {
                throw new UnauthorizedAccessException("no current user for " + DocTemplateOp);
            }
            int tenantId = request.TenantId;
            string documentUri = new ItemUriUtil((string)request.DocumentId).OriginalItemUri("first_item");

            NorneniaDocument doc = DocumentRetrieve(documentUri);
            if (doc == null)
            {
                throw new ArgumentException("Failure to fetch document for item =" + (string)request.DocumentId, nameof(request));
            }

            DocTemplate existing = FindDocTemplatesByPath(tenantId, documentUri, pluginVersionForOldStyleTemplates)
                .OrderBy(t => t.Id, StringComparer.Ordinal)
                .FirstOrDefault();
            if (existing != null)
            {
                var changes = DocTemplateChanges.WasCreated;
                if (HierarchyModule.HierarchyModule.Instance.DocTemplate_SetItemStatus(existing))
                {
                    changes |= DocTemplateChanges.WasUpdated;
                }
                return Task.FromResult(DocTemplateInfoFull.Create(changes, existing));
            }

            if (request.ProcessType != ProcessType.Create)
            {
                return Task.FromResult(DocTemplateInfoFull.Create(DocTemplateChanges.None, null));
            }

            string name = DescValue(doc, "WebDavName") ?? doc.Name;
            string extension = DescValue(doc, "Extension") ?? (name == null ? null : Path.GetExtension(name));
            return Task.FromResult(HierarchyModule.HierarchyModule.Instance.DocTemplate_Create(tenantId, new DocTemplate
            {
                Name = name,
                Description = "Template for" + name,
                Icon = extension,
                IsDefault = false,
                TemplatePath = documentUri,
                DocumentName = name
            }));
        }

        // New-style templates with that path first, then old-style ones (path compared ignoring case).
        private static IEnumerable<DocTemplate> FindDocTemplatesByPath(int tenantId, string templatePath, string pluginVersion)
        {
            var found = new List<DocTemplate>(HierarchyModule.HierarchyModule.Instance.DocTemplate_Find(tenantId, null, null, templatePath) ?? Enumerable.Empty<DocTemplate>());
#pragma warning disable 618 // old-style templates are [Obsolete]
            found.AddRange(FindOldDocTemplatesByPath(tenantId, templatePath, pluginVersion));
#pragma warning restore 618
            return found.Where(t => t != null);
        }

        [Obsolete("Only used by old style templates")]
        private static IEnumerable<DocTemplate> FindOldDocTemplatesByPath(int tenantId, string templatePath, string pluginVersion)
        {
            TemplateCollection list;
            try
            {
                list = DocTemplates.Load(pluginVersion, tenantId);
            }
            catch (Exception ex)
            {
                log.Error("loading old style templates failed (" + pluginVersion + ", " + tenantId + ")", ex);
                return Enumerable.Empty<DocTemplate>();
            }
            return (list?.Template ?? new Template[0])
                .Where(t => t != null && string.Equals(t.templatePath, templatePath, StringComparison.InvariantCultureIgnoreCase))
                .Select(t => new DocTemplate
                {
                    Id = DocTemplate.OldIdPrefix + t.name?.ToLowerInvariant(),
                    Name = t.name,
                    IsDefault = t.isDefault,
                    TemplatePath = t.templatePath,
                    Icon = t.icon,
                    Description = t.description,
                    PlaceHolders = t.PlaceHoldersCollection?.PlaceHolders,
                    DocumentName = t.documentName,
                })
                .ToList();
        }

        private static string DescValue(NorneniaDocument doc, string name)
        {
            var value = doc.Desc?.FirstOrDefault(nv => nv != null && string.Equals(nv.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
            string text = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(text) ? null : text;
        }
    }
}

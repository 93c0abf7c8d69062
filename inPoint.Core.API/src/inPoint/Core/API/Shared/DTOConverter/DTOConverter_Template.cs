using System;
using Nornenia.Unify.Common;
using inPoint.Plugins.CommandAction.FolderTemplates;
using inPoint.Core.API.Templates;
using inPoint.Common.HierarchyItemUtils;
using inPoint.Utils;
using inPoint.Core.API.Folders;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;

namespace inPoint.Core.API.Shared.DTOConverter
{
    /// <summary>
    /// Object holding logic of conversion from and to <see cref="FolderTemplateDTO"/>  object.
    /// </summary>
    public abstract class DTOConverter_Template : IDTOConverter_Template
    {
        /// <summary>
        /// Creates a new instance of <see cref="DTOConverter_Template"/>.
        /// </summary>
        /// <param name="logger">Logger object to use.</param>
        /// <param name="elementConverter">Converter for converting the hierarchy elements.</param>
        public DTOConverter_Template(ILogger<IDTOConverter_Template> logger, IDTOConverter_Element elementConverter)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _elementConverter = elementConverter ?? throw new ArgumentNullException(nameof(elementConverter));
        }

        #region Implementations Of IDTOConverter_Template

        /// <summary>
        /// Creates a new <typeparamref name="T"/> object from the given <paramref name="template"/>.
        /// </summary>
        /// <typeparam name="T">The concrete type of DTO object to use.</typeparam>
        /// <param name="newDTO">The DTO object to fill.</param>
        /// <param name="template">The template to use.</param>
        /// <param name="links">Optional list of links to insert into the resulting DTO object.</param>
        /// <returns>Returns the DTO object created.</returns>
        public T FromTemplate<T>(T newDTO, FolderTemplate template, Hateoas[] links = null) where T : FolderTemplateDTO
        {
            // When template isn't specified, 
            // Return the type initialization value, which in this case means null
            if (template == null)
            {
                // The template check comes before the newDTO check, so a null template never
                // throws, even if newDTO is null.
                return default(T);
            }

            if (newDTO == null)
            {
                throw new ArgumentNullException(nameof(newDTO));
            }

            newDTO.TargetFolderName = template.TargetFolderName;
            newDTO.TargetUsers = MessageRecipientByIdDTO.FromBase(template.TargetUsers);
            newDTO.Owners = MessageRecipientByIdDTO.FromBase(template.Owners);
            newDTO.Icon = template.Icon;
            newDTO.Name = template.Name;
            newDTO.Description = template.Description;
            newDTO.Links = links;

            return newDTO;
        }

        /// <summary>
        /// Creates a FolderTemplate object from the given <paramref name="dto"/>.
        /// </summary>
        /// <param name="dto">The DTO to use for FolderTemplate creation.</param>
        /// <returns>Returns the initialzied <see cref="FolderTemplate"/> object.</returns>
        public FolderTemplate FromDTO(FolderTemplateDTO dto)
        {
            // When template isn't specified, 
            // Return the type initialization value, which in this case means null
            if (dto == null)
            {
                return null;
            }

            // The Folder tree is not set here. The summary overload attaches and fills it
            // afterwards.
            FolderTemplate newDTO = new FolderTemplate
            {
                TargetFolderName = dto.TargetFolderName,
                TargetUsers = MessageRecipientByIdDTO.ToBase(dto.TargetUsers),
                Owners = MessageRecipientByIdDTO.ToBase(dto.Owners),
                Icon = dto.Icon,
                Name = dto.Name,
                Description = dto.Description
            };

            return newDTO;
        }

        /// <summary>
        /// Creates a new <typeparamref name="T"/> object from the given <paramref name="template"/>.
        /// </summary>
        /// <typeparam name="T">The concrete type of DTO object to use.</typeparam>
        /// <param name="newDTO">The DTO object to fill.</param>
        /// <param name="template">The template to use.</param>
        /// <param name="templateFetcher">The template fetcher to use for item creation.</param>
        /// <param name="links">Optional list of links to insert into the resulting DTO object.</param>
        public T FromTemplateWithSummary<T>(
            T newDTO,
            FolderTemplate template,
            IFolderTemplateFetcher templateFetcher,
            Hateoas[] links = null) where T : FolderTemplateDTOWithSummary
        {
            // When template isn't specified, 
            // Return the type initialization value, which in this case means null
            if (template == null)
            {
                return default(T);
            }

            // FromTemplate throws if newDTO is null. The null-template check above runs first, so
            // a null template with a null DTO returns null.
            newDTO = FromTemplate(newDTO, template, links);
            newDTO.Summary = ToHierarchyElementRecursiveDTO(template.Folder, templateFetcher, true);

            return newDTO;
        }

        /// <summary>
        /// Creates a FolderTemplate object from the given <paramref name="dto"/>.
        /// </summary>
        /// <param name="dto">The DTO to use for FolderTemplate creation.</param>
        /// <param name="existingFolder">The existing folder to fill using the provided <paramref name="dto"/> content.</param>
        /// <param name="formatFetcher">Object for fetching a <see cref="ElementFormat"/> by the known parameters.</param>
        /// <returns>Returns the initialzied <see cref="FolderTemplate"/> object.</returns>
        public FolderTemplate FromDTO(FolderTemplateDTOWithSummary dto, HierarchyElementRecursive existingFolder, IElementFormatFetcher formatFetcher)
        {
            if (dto == null)
            {
                return null;
            }

            // The base FromDTO never returns null here, because dto was already checked. The
            // summary fill then runs against existingFolder, which is used as given and is not
            // checked for null.
            FolderTemplate ret = FromDTO(dto);
            ret.Folder = existingFolder;
            FillHierarchyElementRecursive(formatFetcher, ret.Folder, dto.Summary);

            return ret;
        }

        /// <summary>
        /// Walks a DTO summary and the stored folder tree in step, copying field values into the
        /// stored folder. Each node must carry the same item URI and each level the same number of
        /// children, or the whole fill stops with an InvalidOperationException. Nodes filled before
        /// the failure keep their new values.
        /// </summary>
        private void FillHierarchyElementRecursive(IElementFormatFetcher elementFormatFetcher, HierarchyElementRecursive folder, HierarchyElementRecursiveDTO hierarchyElementRecursiveDTO)
        {
            // A summary folder without a readable item URI throws here, through the error callback
            // of GetFolderItemUri.
            string hierarchyElementRecursiveUri = GetFolderItemUri(hierarchyElementRecursiveDTO.Folder);

            // The DTO may only update the folder it was read from. A URI mismatch means the
            // summary belongs to a different tree.
            if (folder.ItemUri != hierarchyElementRecursiveUri)
            {
                throw new InvalidOperationException($"The {nameof(HierarchyElementRecursive)} combination isn't valid. They have different URIs. The original one is {folder.ItemUri.FormatValue()}, and the one provide is {hierarchyElementRecursiveUri.FormatValue()}");
            }

            // The format id comes from the DTO fields, not from the stored folder. Any parse
            // failure becomes an InvalidOperationException.
            int formatId = hierarchyElementRecursiveDTO.Folder.GetFolderFormatId((message, exception) =>
            {
                throw new InvalidOperationException(message, exception);
            });

            ElementFormat elementFormat = elementFormatFetcher.GetElementFormat(formatId);

            if (elementFormat == null)
            {
                throw new InvalidOperationException($"An {nameof(ElementFormat)} of id '{formatId}' couldn't be retrieved using the provided {nameof(IElementFormatFetcher)}.");
            }

            // The id of the fetched format is stored, not the parsed id. This ties the folder to a
            // format that actually exists.
            folder.FormatId = elementFormat.Id;

            // Field names are resolved against the format before the value is written. An unknown
            // field name aborts the fill rather than adding a new key.
            foreach (KeyValuePair<string, object> field in hierarchyElementRecursiveDTO.Folder)
            {
                // Skip the excluded fields
                if (!(new string[] {
                    nameof(HierarchyElement.Inherited),
                    nameof(HierarchyElement.ItemUri),
                    nameof(HierarchyElement.MetaData),
                    nameof(HierarchyElement.FormatId),
                }).Contains(field.Key))
                {
                    // ElementFieldParser maps the DTO key to the format's field setting. Values
                    // are stored under settings.Field, which may differ from the DTO key.
                    var settings = new ElementFieldParser().GetSettingsFromName(elementFormat, field.Key);

                    if (settings == null)
                    {
                        throw new InvalidOperationException($"The settings couldn't be retrieved for the field '{field.Key}'.");
                    }

                    folder[settings.Field] = field.Value;
                }
            }

            // A null children list counts the same as an empty one.
            bool hasChildren = folder.Children?.Any() ?? false;

            // The count check below is entered if either side has children. If one side's list is
            // null while the other has entries, Count is read on null and a NullReferenceException
            // is thrown instead of the mismatch message.
            if (hasChildren
            || (hierarchyElementRecursiveDTO.Children?.Any() ?? false))
            {
                // C1 Explanation.
                // If any of the collection is empty, you'll probably run into an error.
                // The main idea is, if one of the collection has children, the other one must too.
                // If they don't, it clearly indicates a missmatch.
                // Which means your folders and schema fetched aren't the same.
                //
                // The reason for this error is the fact the folder hierarchy lists are shared between both hierarchies.
                if (folder.Children.Count != hierarchyElementRecursiveDTO.Children.Count)
                {
                    throw new InvalidOperationException($"This {nameof(HierarchyElementRecursive)} has {folder.Children.Count} folders registered, while its DTO has {hierarchyElementRecursiveDTO.Children.Count}.");
                }

                foreach (HierarchyElementRecursiveDTO hierarchyElementRecursiveDTOChild in hierarchyElementRecursiveDTO.Children)
                {
                    // This reuses the outer URI variable. The parent's URI is no longer needed
                    // once its own check has passed.
                    hierarchyElementRecursiveUri = GetFolderItemUri(hierarchyElementRecursiveDTOChild.Folder);
                    // Children are paired by URI, not by position, so the DTO may list them in any
                    // order. Matching must yield exactly one stored child.
                    HierarchyElementRecursive[] result = folder.Children.Where(x => 
                        hierarchyElementRecursiveUri == x.ItemUri).ToArray();

                    if (result.Length == 0)
                    {
                        throw new InvalidOperationException($"Couldn't find a single {nameof(HierarchyElementRecursive)} candidate with the uri '{hierarchyElementRecursiveUri.FormatValue()}' when having provided a {nameof(HierarchyElementRecursiveDTO)}.");
                    }
                    else if (result.Length > 1)
                    {
                        throw new InvalidOperationException($"Found multiple {nameof(HierarchyElementRecursive)} candidates with the uri '{hierarchyElementRecursiveUri.FormatValue()}' when having provided a {nameof(HierarchyElementRecursiveDTO)}.");
                    }

                    FillHierarchyElementRecursive(elementFormatFetcher, result[0], hierarchyElementRecursiveDTOChild);
                }
            }
        }

        /// <summary>
        /// This wrapper turns the extension's error callback into an exception, so a missing or
        /// invalid URI always throws and never returns a fallback.
        /// </summary>
        private static string GetFolderItemUri(IDictionary<string, object> folder)
        {
            return folder.GetFolderItemUri((message, exception) =>
            {
                throw new InvalidOperationException(message, exception);
            });
        }
        #endregion

        #region Base Members
        /// <summary>
        /// Converts the <paramref name="folder"/> object into a <see cref="HierarchyElementRecursiveDTO"/> object, provided the <paramref name="folderTemplateFetcher"/> object.
        /// </summary>
        /// <param name="folder">The folder template to use.</param>
        /// <param name="folderTemplateFetcher">The folder template fetcher to be used.</param>
        /// <param name="includeAdditionalFields">Flag to indicate inclusion of additional fields in the conversion.</param>
        public HierarchyElementRecursiveDTO ToHierarchyElementRecursiveDTO(HierarchyElementRecursive folder, IFolderTemplateFetcher folderTemplateFetcher, bool includeAdditionalFields)
        {
            if(folderTemplateFetcher == null)
            {
                throw new ArgumentNullException(nameof(folderTemplateFetcher));
            }

            // A null folder gives a null summary. Children are converted with the same fetcher and
            // flag at every depth.
            return null != folder
                ? new HierarchyElementRecursiveDTO()
                {
                    Folder = 
                        _elementConverter.ToDTO(
                            folderTemplateFetcher.GetUrl(folder),
                            folderTemplateFetcher.GetElementFormat(folder),
                            folder, 
                            includeAdditionalFields),
                    Children = ToHierarchyElementRecursiveDTO(folder.Children, folderTemplateFetcher, includeAdditionalFields),
                }
                : null;
        }

        /// <summary>
        /// Null folders are dropped from the result. An empty or null input list gives null, never
        /// an empty list, so callers must treat null Children as "no children".
        /// </summary>
        private List<HierarchyElementRecursiveDTO> ToHierarchyElementRecursiveDTO(List<HierarchyElementRecursive> folders, IFolderTemplateFetcher folderTemplateFetcher, bool includeAdditionalFields)
        {
            List<HierarchyElementRecursiveDTO> ret = folders?.Select(x => ToHierarchyElementRecursiveDTO(x, folderTemplateFetcher, includeAdditionalFields)).Where(x => null != x).ToList();

            return ret?.Count > 0 ? ret : null;
        }
        #endregion

        #region Private Members
        readonly ILogger _logger;
        readonly IDTOConverter_Element _elementConverter;
        #endregion
    }
}

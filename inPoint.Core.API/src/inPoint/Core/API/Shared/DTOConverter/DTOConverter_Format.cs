using System;
using Microsoft.Extensions.Logging;
using inPoint.Core.API.Formats;
using inPoint.Core.Shared;
using Nornenia.Unify.Common;
using System.Linq;
using System.Collections.Generic;

namespace inPoint.Core.API.Shared.DTOConverter
{
    public class DTOConverter_Format : DTOConverterBase, IDTOConverter_Format
    {
        private readonly ILogger _logger;

        #region Construtor

        public DTOConverter_Format(ILogger<IDTOConverter_Format> logger)
        {
	        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        #region Functions

        /// <summary>
        /// Create common part of Hierarchy Folder/Document Format or TOD.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="newDTO"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public T Create<T>(T newDTO, FieldViewSettings field)
            where T : FormatResultDTO
        {
            // Returns null rather than throwing, and the ToDTO overloads pass a null result
            // straight through, so a null field gives a null entry.
            if (newDTO == null || field == null)
            {
                return default;
            }

			newDTO.CommonName = field.CommonName;
	        newDTO.ColumnName = field.ColumnName;
			newDTO.Caption = field.Caption;
			newDTO.Format = field.Format;
	        newDTO.ReadOnly = field.ReadOnly;
			newDTO.IsRequired = field.IsRequired;
	        newDTO.SystemField = field.SystemField;
	        newDTO.Order = field.Order;
			newDTO.ColumnWidth = field.ColumnWidth;
			newDTO.MaxLength = field.MaxLength;
			newDTO.LookupRepositoryId = field.LookupRepositoryId;
			newDTO.ExtendedData = field.ExtendedData;

	        return newDTO;
        }

        /// <summary>
        /// Return DTO of element field of hierarchy element.
        /// </summary>
        /// <param name="elementField"></param>
        /// <returns></returns>
        public FolderFormatResultDTO ToDTO(ElementFieldViewSettings elementField)
        {
	        FolderFormatResultDTO newDTO = Create(new FolderFormatResultDTO(), elementField);

			if (newDTO != null)
			{
	            // Specific settings.
	            newDTO.Field = elementField.Field;
	            newDTO.VisibleIn = new List<ElementVisibility>();

				// Prepare VisibleIn.
	            foreach (ElementVisibility visibleInEnum in Enum.GetValues(typeof(ElementVisibility)).Cast<ElementVisibility>())
	            {
		            // HasFlag is true for a zero-valued member on any input, so without the name
		            // check above every field would list None.
		            if (elementField.Visibility.HasFlag(visibleInEnum))
		            {
			            // Skips the value whose name is "None" (compared without regard to case),
			            // so the list holds only real visibility targets and an unset field yields
			            // an empty list rather than [None].
			            if (!string.Equals(visibleInEnum.ToString(), nameof(ElementField.None), StringComparison.OrdinalIgnoreCase))
			            {
				            newDTO.VisibleIn.Add(visibleInEnum);
			            }
		            }
	            }
			}

            return newDTO;
        }

        /// <summary>
        /// Return DTO of document field of hierarchy element.
        /// </summary>
        /// <param name="documentField"></param>
        /// <returns></returns>
        public DocumentFormatResultDTO ToDTO(DocumentFieldViewSettings documentField)
        {
	        DocumentFormatResultDTO newDTO = Create(new DocumentFormatResultDTO(), documentField);

			if (newDTO != null)
			{
		        // Specific settings.
		        newDTO.Field = documentField.Field;
		        newDTO.VisibleIn = new List<DocumentVisibility>();

                // Prepare VisibleIn.
                foreach (DocumentVisibility visibleInDocumentEnum in Enum.GetValues(typeof(DocumentVisibility)).Cast<DocumentVisibility>())
                {
	                if (documentField.Visibility.HasFlag(visibleInDocumentEnum))
	                {
		                // Same rule as for element fields: the name of the document enum value is
		                // compared to nameof(ElementField.None), so only a value named "None" is
		                // dropped.
		                if (!string.Equals(visibleInDocumentEnum.ToString(), nameof(ElementField.None), StringComparison.OrdinalIgnoreCase))
		                {
			                newDTO.VisibleIn.Add(visibleInDocumentEnum);
		                }
	                }
                }
			}
	        return newDTO;
        }

		/// <summary>
        /// Return DTOs of element fields of hierarchy element.
        /// Returns only active setting, whose 'Visibility' is not none.
        /// </summary>
        /// <param name="elementFields"></param>
        /// <returns></returns>
        public List<FolderFormatResultDTO> GetActiveSettingsDTOs(List<ElementFieldViewSettings> elementFields)
        {
            if (elementFields == null)
            {
                return null;
            }

	        // Fields with no visibility flag set are dropped here, so ToDTO only sees fields
	        // visible in at least one place; an empty input list gives an empty list, a null one
	        // gives null.
	        var toDTO = elementFields
							.Where(_ => _.Visibility.HasAnyFlag()) // Return only active setting, whose 'Visibility' is not none.
							.Select(ToDTO);

	       return toDTO.ToList();
		}

		/// <summary>
        /// Return DTOs of document fields of hierarchy element.
        /// Returns only active setting, whose 'Visibility' is not none.
        /// </summary>
        /// <param name="documentFields"></param>
        /// <returns></returns>
        public List<DocumentFormatResultDTO> GetActiveSettingsTODs(List<DocumentFieldViewSettings> documentFields)
        {
            if (documentFields == null)
            {
                return null;
            }

            IEnumerable<DocumentFormatResultDTO> toDTO = documentFields
														  .Where(_ => _.Visibility.HasAnyFlag()) // Return only active setting, whose 'Visibility' is not none.
														  .Select(ToDTO);
			return toDTO.ToList();
		}

		/// <summary>
		/// Returns element element format.
		/// </summary>
		/// <param name="hierarchyElementDto"></param>
		/// <param name="elementFormatFetcher"></param>
		/// <returns></returns>
		public ElementFormat GetElementFormat(IDictionary<string, object> hierarchyElementDto, IElementFormatFetcher elementFormatFetcher)
		{

			// The type ID is looked up under the key mapped from ElementField.ElementTypeId, not
			// by any custom column name from a format, since the format is not known yet.
			var elementTypeIdFound = TryGetField(hierarchyElementDto, ElementField.ElementTypeId, out object elementTypeIdObj);

			if (!elementTypeIdFound)
			{
				throw new ArgumentException($"DTO data for element does not contain {ElementField.ElementTypeId}.");
			}

			int elementTypeId;

			try
			{
				// Accepts either a boxed int or anything whose text parses as an int, so "42" and
				// 42 both give 42; a null value becomes "" and fails to parse.
				elementTypeId = elementTypeIdObj is int ? (int)elementTypeIdObj : int.Parse($"{elementTypeIdObj}");
			}
			catch (Exception e)
			{
				// Parse and cast failures are rethrown as ArgumentException with the original as
				// inner exception, so callers only need to handle one exception type.
				throw new ArgumentException("DTO data for element contains invalid ElementTypeId of value: " + elementTypeIdObj.ToStringEx() + ".", e);
			}

			ElementFormat elementFormat;

			try
			{
				elementFormat = elementFormatFetcher.GetElementFormat(elementTypeId);
			}
			catch (Exception e)
			{
				// Fetcher failures are wrapped the same way; a null result below gets the same
				// message, so callers cannot tell the two cases apart by message.
				throw new ArgumentException($"Element format for specified element type ID {elementTypeId} could not be retrieved.", e);
			}

			if (elementFormat == null)
			{
				throw new ArgumentException($"Element format for specified element type ID {elementTypeId} could not be retrieved.");
			}

			return elementFormat;
		}

		/// <summary>
		/// Get the value of a field from the hierarchy element dtos. Settings are checked first.
		/// </summary>
		/// <param name="hierarchyElementDto"></param>
		/// <param name="elementField"></param>
		/// <param name="elementFormat"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool TryGetField(IDictionary<string, object> hierarchyElementDto, ElementField elementField, ElementFormat elementFormat, out object value)
		{
			if (null == elementFormat)
			{
				throw new ArgumentNullException(nameof(elementFormat));
			}

			// Only the first settings entry for the field is used; any later duplicates for the
			// same field are ignored.
			var elementCustomFieldViewSettings = elementFormat.ElementFieldViewSettings.FirstOrDefault(cfs => cfs.Field == elementField);

			// A missing settings entry or a null dictionary falls through to the standard key
			// lookup, which returns false with value null for a null dictionary.
			if (elementCustomFieldViewSettings != null && hierarchyElementDto != null)
			{
				// Try settings first;
				var foundByCustomName = hierarchyElementDto.TryGetValue(elementCustomFieldViewSettings.CommonName, out value);

				if (foundByCustomName)
				{
					return true;
				}
			}

			// Try known field;
			return TryGetField(hierarchyElementDto, elementField, out value);
		}

		/// <summary>
		/// Get the value of a field from the hierarchy element dtos.
		/// </summary>
		/// <param name="hierarchyElementDto"></param>
		/// <param name="eleField"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool TryGetField(IDictionary<string, object> hierarchyElementDto, ElementField eleField, out object value)
		{
			// Determine the actual field key in the dto;

			var propertyName = HierarchyDocumentDtoSettings.ToHierarchyDocumentKey(eleField);

			// Try known field;

			if (hierarchyElementDto !=null && hierarchyElementDto.TryGetValue(propertyName, out value))
			{
				return true;
			}

			// The out value is always assigned, so callers get null on a miss even when the
			// dictionary itself is null.
			value = null;

			return false;
		}

		#endregion
	}
}

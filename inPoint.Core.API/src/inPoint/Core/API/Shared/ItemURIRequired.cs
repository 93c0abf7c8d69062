/*
 * Two validation attributes that require a string that parses as an ItemURI and, depending on a
 * RequiredMode, check whether it names a document (TextEid set) or a folder (TextEid empty).
 * ItemUriRequiredAttribute derives from RequiredAttribute, also supports FolderWithSiteId, and
 * ends with the base required check. ItemUriValidationAttribute checks only the Document and
 * Folder modes and reports success by returning null. In both, any exception raised while parsing
 * or inspecting the URI becomes a generic invalid-ItemURI result.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Nornenia.API;
using Nornenia.Unify.CommonItemURI;

namespace inPoint.Core.API.Shared
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
		AllowMultiple = false)]
	public class ItemUriRequiredAttribute : RequiredAttribute
	{
		/// <summary>
		/// Leaves _requiredMode at Valid (0), so only parsing is checked.
		/// </summary>
		public ItemUriRequiredAttribute()
		{
		}

		public ItemUriRequiredAttribute(RequiredMode requiredMode)
		{
			_requiredMode = requiredMode;
		}

		private RequiredMode _requiredMode { get; set; }

		public enum RequiredMode
		{
			Valid = 0,
			Document = 1,
			Folder = 2,
			FolderWithSiteId = 3
		}

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			// The as cast turns non-string values into null, so a property of any other type
			// always fails with the "is required" message.
			if (string.IsNullOrEmpty(value as string))
			{
				return new ValidationResult($"{validationContext.MemberName} is required.");
			}

			try
			{
				var itemURI = new ItemURI(value.ToString());

				switch (_requiredMode)
				{
					case RequiredMode.Document:
						if (string.IsNullOrEmpty(itemURI.TextEid))
						{
							return new ValidationResult("Argument must be valid Document ItemURI. Actual value is valid Folder ItemURI; i.e. item URI with Text EID.");
						}
						break;
					case RequiredMode.Folder:
						if (!string.IsNullOrEmpty(itemURI.TextEid))
						{
							return new ValidationResult("Argument must be valid Folder ItemURI. Actual value is valid Document ItemURI; i.e. item URI without Text EID.");
						}
						break;
					case RequiredMode.FolderWithSiteId:
						if (!string.IsNullOrEmpty(itemURI.TextEid))
						{
							return new ValidationResult("Argument must be valid Folder ItemURI. Actual value is valid Document ItemURI; i.e. item URI without Text EID.");
						}
						// The ItemURI is converted back to a string and parsed again to read its
						// original site id; a site id of 0 is treated as missing.
						if (((string)itemURI).ToItemURIOrDefault().GetSiteIdOriginal() == 0)
						{
							return new ValidationResult("Argument must contain siteId when instance is not defined.");
						}
						break;
				}
			}
			catch
			{
				// This bare catch also covers failures from the site-id lookup above, not only
				// from construction.
				return new ValidationResult("Argument must be valid ItemURI");
			}

			// At this point the value is a non-empty string, so the base required check passes
			// unless the attribute's base settings reject it.
			return base.IsValid(value, validationContext);
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
		AllowMultiple = false)]
	public class ItemUriValidationAttribute : ValidationAttribute
	{
		public ItemUriValidationAttribute()
		{
		}

		public ItemUriValidationAttribute(ItemUriRequiredAttribute.RequiredMode requiredMode)
		{
			_requiredMode = requiredMode;
		}

		private ItemUriRequiredAttribute.RequiredMode _requiredMode { get; set; }
		/// <summary>
		/// The Valid and FolderWithSiteId modes get no document or folder check here, only parsing.
		/// </summary>
		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			if (string.IsNullOrEmpty(value as string))
			{
				return new ValidationResult($"{validationContext.MemberName} is required.");
			}

			try
			{
				var itemURI = new ItemURI(value.ToString());

				if (_requiredMode == ItemUriRequiredAttribute.RequiredMode.Document)
				{
					if (string.IsNullOrEmpty(itemURI.TextEid))
					{
						return new ValidationResult("Argument must be valid Document ItemURI. Actual value is valid Folder ItemURI; i.e. item URI with Text EID.");
					}
				}
				if (_requiredMode == ItemUriRequiredAttribute.RequiredMode.Folder)
				{
					if (!string.IsNullOrEmpty(itemURI.TextEid))
					{
						return new ValidationResult("Argument must be valid Folder ItemURI. Actual value is valid Document ItemURI; i.e. item URI without Text EID.");
					}
				}
			}
			catch
			{
				return new ValidationResult("Argument must be valid ItemURI");
			}

			// A null result is ValidationResult.Success.
			return null;
		}
	}
}

/*
 * Applies the test and replace operations of a JSON Patch document to a
 * FolderTemplateDTOWithSummary. Each operation path is split into segments, and GetPathInfo turns
 * them into a PathInfo. A PropInfo reads or writes a value directly, reaching it by reflection or
 * through delegates. An AdapterPropInfo instead passes a rewritten operation to a FoldersAdapter,
 * which handles the fields inside one folder dictionary of the summary tree. Summary paths walk
 * that tree by recursing through Folder and Children segments. Whole folders and child lists are
 * compared on copies that lack ExtendedProperties.
 */
using inPoint.Core.API.Shared;
using inPoint.Core.API.Folders;
using inPoint.Plugins.CommandAction.FolderTemplates;
using inPoint.Common.HierarchyItemUtils;
using inPoint.Utils;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Adapters;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Nornenia.Unify.Common;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace inPoint.Core.API.Templates
{
	public class FolderTemplateAdapter : IObjectAdapterEx, IObjectAdapter
	{
		private readonly FolderTemplate _template;
		/// <summary>
		/// Resolves the element format for a folder dictionary, so that paths inside that folder
		/// can be handed to a FoldersAdapter.
		/// </summary>
		private readonly IElementFormatFetcher _formatFetcher;
		/// <summary>
		/// Handed unchanged to each FoldersAdapter created in GetFolderPropInfo.
		/// </summary>
		private readonly IElementFieldParser _fieldParser;

		public FolderTemplateAdapter(FolderTemplate template, IElementFormatFetcher formatFetcher, IElementFieldParser fieldParser)
		{
			_template = template ?? throw new ArgumentNullException(nameof(template));
			_formatFetcher = formatFetcher ?? throw new ArgumentNullException(nameof(formatFetcher));
			_fieldParser = fieldParser ?? throw new ArgumentNullException(nameof(fieldParser));
		}

		/// <summary>
		/// A PropInfo target is compared with the operation value in place. An AdapterPropInfo
		/// target is tested by the nested adapter. Any other path is rejected.
		/// </summary>
		public void Test(Operation operation, object objectToApplyTo)
		{
			if (operation == null) throw new ArgumentNullException(nameof(operation));

			// A target of any other type throws InvalidCastException here.
			var template = (FolderTemplateDTOWithSummary)objectToApplyTo;
			var info = new OperationInfo(operation.op, operation.path, operation.value);
			var pathInfo = GetPathInfo(info, template);
			if (pathInfo is PropInfo pi)
			{
				// The current value is read only so that it can be reported in the exception when
				// the values differ.
				var value = pi.Read();
				if (!pi.IsEqual(operation.value))
					throw new CheckFailedException(operation.path, operation.value, value);
			}
			else if (pathInfo is AdapterPropInfo ai)
			{
				try
				{
					ai.Adapter.Test(ai.Operation, ai.ObjectToApplyTo);
				}
				catch (CheckFailedException e)
				{
					// The nested adapter reports its path relative to the folder, so the failure
					// is rethrown under the full operation path, with the original kept as the
					// inner exception.
					throw new CheckFailedException(operation.path, e.OperationValue, e.ActualValue, e);
				}
			}
			else
			{
				throw ObjectAdapterException.CreateOther(operation.path, $"Invalid path {operation.path} to test value {operation.value.FormatValue()}");
			}
		}

		private string GetPropType(object propValue, object operationValue)
		{
			if (propValue == null)
				return propValue.FormatValue();
			if (Equals(propValue?.GetType(), operationValue?.GetType()))
				return propValue.FormatValue();
			return string.Format("'{0}' [{1}]", propValue.FormatValue(), propValue.GetType());
		}

		public void Add(Operation operation, object objectToApplyTo)
		{
			throw new NotSupportedException();
		}

		public void Copy(Operation operation, object objectToApplyTo)
		{
			throw new NotSupportedException();
		}

		public void Move(Operation operation, object objectToApplyTo)
		{
			throw new NotSupportedException();
		}

		public void Remove(Operation operation, object objectToApplyTo)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Follows the same path resolution as Test, but writes the value instead of comparing it.
		/// </summary>
		public void Replace(Operation operation, object objectToApplyTo)
		{
			if (operation == null) throw new ArgumentNullException(nameof(operation));

			var template = (FolderTemplateDTOWithSummary)objectToApplyTo;
			var info = new OperationInfo(operation.op, operation.path, operation.value);
			var pathInfo = GetPathInfo(info, template);
			if (pathInfo is PropInfo pi)
			{
				pi.Write(operation.value);
				return;
			}
			if (pathInfo is AdapterPropInfo ai)
			{
				try
				{
					ai.Adapter.Replace(ai.Operation, ai.ObjectToApplyTo);
				}
				catch (AccessFailedException)
				{
					throw;
				}
				catch (ObjectAdapterException)
				{
					throw;
				}
				catch (Exception)
				{
					throw;
				}
			}
			else
			{
				throw ObjectAdapterException.CreateOther(operation.path, $"Invalid path {operation.path} for replace value {operation.value.FormatValue()}");
			}
		}

		/// <summary>
		/// Dispatches on the first path segment only; the remaining segments are checked by the
		/// branch that handles that property.
		/// </summary>
		private PathInfo GetPathInfo(OperationInfo info, FolderTemplateDTOWithSummary template)
		{
			string[] path = info.PathArray;
			switch (path[0])
			{
				case nameof(FolderTemplateDTOWithSummary.Id):
				case nameof(FolderTemplateDTOWithSummary.workId):
				case nameof(FolderTemplateDTOWithSummary.Name):
				case nameof(FolderTemplateDTOWithSummary.Description):
				{
					// Scalar properties accept no sub-path, so "Name/x" is rejected while "Name"
					// passes.
					if (info.PathArray.Length != 1)
						throw ObjectAdapterException.CreatePathIsInvalid(info, $"{path[0]} specified incorrectly in {info.Path}. Must be in next form: [{path[0]}]");

					return new PropInfo(info.Path, () => (template, typeof(FolderTemplateDTOWithSummary).GetProperty(info.PathArray[0])));
				}
				case nameof(FolderTemplateDTOWithSummary.CreatedBy):
				case nameof(FolderTemplateDTOWithSummary.ModifiedBy):
				{
					return GetTemplatePropertyRecipientPath(info, template);
				}
				case nameof(FolderTemplateDTOWithSummary.Summary):
				{
					return GetTemplateSummaryPath(info, template);
				}
			}
			throw ObjectAdapterException.CreatePathIsInvalid(info, $"Unsupported type {path[0]} in {info.Path}");
		}

		private OperationInfo GetOperationInfo(string op, string path, object value)
		{
			return new OperationInfo(op, path, value);
		}

		/// <summary>
		/// Handles three path depths. One segment addresses the whole recipient list property. Two
		/// segments address one recipient by index. Three segments address a property of that
		/// recipient, for example ["ModifiedBy","1",name].
		/// </summary>
		private static PropInfo GetTemplatePropertyRecipientPath(OperationInfo info, FolderTemplateDTOWithSummary template)
		{
			var templatePropertyName = info.PathArray.Take(1).SingleOrDefault();
			if (info.PathArray.Length == 1)
			{
				// Accepts only property names that exist and are readable on the DTO; otherwise
				// GetTemplateProperty throws when the lambda runs.
				return new PropInfo(info.Path, () => (template, GetTemplateProperty(info, templatePropertyName)));
			}

			// The index is kept as a string and only parsed inside the lambdas, so a bad index
			// fails when the value is read or written, not when the PropInfo is built.
			var recipientIndex = info.PathArray.Skip(1).Take(1).SingleOrDefault();
			if (info.PathArray.Length == 2)
			{
				return new PropInfo(info.Path, () => typeof(MessageRecipientById),
					() =>
					{
						var recipients = GetTemplatePropertyRecipients(info, template, templatePropertyName);
						return TakeRecipientByIndex(info, recipientIndex, recipients);
					},
					v =>
					{
						var recipients = GetTemplatePropertyRecipients(info, template, templatePropertyName);
						// The incoming value is converted to MessageRecipientById before it
						// replaces the list entry in place.
						SetRecipientByIndex(info, recipientIndex, recipients, PathInfo.ConvertType<MessageRecipientById>(v, info));
					});
			}

			var recipientPropertyName = info.PathArray.Skip(2).Take(1).SingleOrDefault();
			if (info.PathArray.Length == 3)
			{
				return new PropInfo(info.Path, () =>
				{
					var recipients = GetTemplatePropertyRecipients(info, template, templatePropertyName);
					var recipient = TakeRecipientByIndex(info, recipientIndex, recipients);
					if (recipient == null)
						throw ObjectAdapterException.CreatePathIsInvalid(info, $"{nameof(FolderTemplateDTOWithSummary)}.{templatePropertyName}[{recipientIndex}] is not set");
					// The recipient property is looked up on the runtime type of the stored
					// recipient, not on the declared type.
					var property = recipient.GetType().GetProperty(recipientPropertyName);
					if (property == null)
						throw ObjectAdapterException.CreatePathIsInvalid(info, $"{nameof(FolderTemplateDTOWithSummary)}.{templatePropertyName}[{recipientIndex}] does not has property {recipientPropertyName}");
					return (recipient, property);
				});
			}

			// Paths with four or more segments end up here.
			throw ObjectAdapterException.CreatePathIsInvalid(info, null);
		}

		private static PropertyInfo GetTemplateProperty(OperationInfo info, string propertyName)
		{
			var typeProp = typeof(FolderTemplateDTOWithSummary).GetProperty(propertyName);
			if (typeProp == null || !typeProp.CanRead)
				throw ObjectAdapterException.CreatePathIsInvalid(info, $"{nameof(FolderTemplateDTOWithSummary)}.{propertyName} is not a readable property");
			return typeProp;
		}

		private static List<MessageRecipientById> GetTemplatePropertyRecipients(OperationInfo info, FolderTemplateDTOWithSummary template, string propertyName)
		{
			var typeProp = GetTemplateProperty(info, propertyName);
			// The cast assumes the property holds a List of MessageRecipientById; a null list is
			// reported as an invalid path, not as a null value.
			var recipients = (List<MessageRecipientById>)typeProp.GetValue(template);
			if (recipients == null)
				throw ObjectAdapterException.CreatePathIsInvalid(info, $"{nameof(FolderTemplateDTOWithSummary)}.{propertyName} in not indexed recipient");
			return recipients;
		}

		private static MessageRecipientById TakeRecipientByIndex(OperationInfo info, string index, List<MessageRecipientById> recipients)
		{
			return recipients[GetRecipientIndex(info, index, recipients)];
		}

		private static void SetRecipientByIndex(OperationInfo info, string index, List<MessageRecipientById> recipients, MessageRecipientById recipient)
		{
			recipients[GetRecipientIndex(info, index, recipients)] = recipient;
		}

		/// <summary>
		/// A one-segment path addresses the whole summary. Otherwise the second segment selects
		/// Folder or Children, and the remaining segments are handed on. For example,
		/// "Summary/Children/2/Folder/A" goes to GetMetadataPropInfo with ["2","Folder","A"].
		/// </summary>
		private PathInfo GetTemplateSummaryPath(OperationInfo info, FolderTemplateDTOWithSummary template)
		{
			// Evaluated before the length check; for a one-segment path it is null and is not
			// used.
			var rootName = info.PathArray.Skip(1).Take(1).SingleOrDefault();
			if (info.PathArray.Length == 1)
			{
				return new PropInfo(info.Path, () => (template, typeof(FolderTemplateDTOWithSummary).GetProperty(nameof(FolderTemplateDTOWithSummary.Summary))));
			}

			if (rootName == nameof(FolderTemplateSummary.Folder))
			{
				return GetFolderPropInfo(info, template.Summary.Folder, info.PathArray.Skip(2).ToArray());
			}
			if (rootName == nameof(FolderTemplateSummary.Children))
			{
				return GetMetadataPropInfo(info, template.Summary.Children, info.PathArray.Skip(2).ToArray());
			}
			throw ObjectAdapterException.CreatePathIsInvalid(info, $"{nameof(FolderTemplateDTOWithSummary)}.{nameof(FolderTemplateDTOWithSummary.Summary)} does not has property {rootName}");
		}

		/// <summary>
		/// With no remaining segments, the whole dictionary is the target. Otherwise the segments
		/// become a new operation path relative to the folder: ["A","B"] becomes "/A/B", keeping
		/// the original op and value.
		/// </summary>
		private PathInfo GetFolderPropInfo(OperationInfo info, IDictionary<string, object> folder, string[] path)
		{
			if (path.IsNullOrEmpty())
			{
				// The bool-returning delegate compares both dictionaries after ExtendedProperties
				// has been dropped from each.
				return new PropInfo(info.Path, () => typeof(IDictionary<string, object>), () => folder, o => GetCheckFolder(folder).IsEqual(GetCheckFolder(o as IDictionary<string, object>), null));
			}

			// The format id is read from the folder's own data; an unreadable id is turned into an
			// invalid-data exception by GetFolderFormatId.
			var formatId = GetFolderFormatId(info, folder);
			var format = _formatFetcher.GetElementFormat(formatId);
			return new AdapterPropInfo(info.Path, new FoldersAdapter(null, format, _fieldParser), new Operation(info.Op, "/" + path.JoinNotNull("/"), null, info.Value), folder);
		}

		/// <summary>
		/// Each level uses the first segment as a child index, the second as Folder or Children,
		/// and recurses on the rest. So the same grammar applies at any nesting depth.
		/// </summary>
		private PathInfo GetMetadataPropInfo(OperationInfo info, List<HierarchyElementRecursiveDTO> children, string[] path)
		{
			if (path.IsNullOrEmpty())
			{
				// The list is normalised on both the template side and the operand side, so
				// ExtendedProperties in any nested folder is ignored in the comparison.
				return new PropInfo(info.Path, () => typeof(List<HierarchyElementRecursiveDTO>), () => children, o => GetCheckList(children).IsEqual(GetCheckList(o as IEnumerable<HierarchyElementRecursiveDTO>), null));
			}

			var index = path.Take(1).SingleOrDefault();
			// The index is resolved immediately, so an invalid or out-of-range index fails while
			// the path is being built.
			var metadataDto = children[GetRecipientIndex(info, index, children)];
			if (path.Length == 1)
			{
				return new PropInfo(info.Path, () => typeof(HierarchyElementRecursiveDTO), () => metadataDto, o => GetCheckMetadata(metadataDto).IsEqual(GetCheckMetadata(o as HierarchyElementRecursiveDTO), null));
			}

			var rootName = path[1];
			if (rootName == nameof(FolderTemplateSummary.Folder))
			{
				return GetFolderPropInfo(info, metadataDto.Folder, path.Skip(2).ToArray());
			}
			if (rootName == nameof(FolderTemplateSummary.Children))
			{
				return GetMetadataPropInfo(info, metadataDto.Children, path.Skip(2).ToArray());
			}
			throw ObjectAdapterException.CreatePathIsInvalid(info, $"{nameof(FolderTemplateDTOWithSummary)}.{nameof(FolderTemplateDTOWithSummary.Summary)} does not has property {rootName}");
		}

		/// <summary>
		/// Also serves for child indexes, despite the wording of its messages. For example, with
		/// three entries "2" is accepted, while "3", "-1" and "x" are rejected.
		/// </summary>
		private static int GetRecipientIndex<T>(OperationInfo info, string index, List<T> source)
		{
			if (!int.TryParse(index, out var recipientIndex))
				throw ObjectAdapterException.CreatePathIsInvalid(info, $"Recipient index {index} is invalid. Expected a zero-based integer");
			if (recipientIndex < 0 || recipientIndex >= source.Count)
				throw ObjectAdapterException.CreatePathIsInvalid(info, $"Recipient index {index} is out of range");
			return recipientIndex;
		}

		private static int GetFolderFormatId(OperationInfo info, IDictionary<string, object> folder)
		{
			return folder.GetFolderFormatId((v, ex) => throw ObjectAdapterException.CreateInvalidData(info, v, ex));
		}

		/// <summary>
		/// Copies the dictionary before removing the key, so the caller's folder is never changed.
		/// When there is nothing to remove, the same instance is returned, and GetCheckMetadata
		/// relies on this to detect changes by reference.
		/// </summary>
		private static IDictionary<string, object> GetCheckFolder(IDictionary<string, object> folder)
		{
			if (folder == null)
				return null;
			if (folder.ContainsKey("ExtendedProperties"))
			{
				folder = new Dictionary<string, object>(folder);
				folder.Remove("ExtendedProperties");
			}
			return folder;
		}

		private HierarchyElementRecursiveDTO GetCheckMetadata(HierarchyElementRecursiveDTO element)
		{
			if (element == null)
				return null;

			var folder = GetCheckFolder(element.Folder);
			var children = GetCheckList(element.Children);
			// A new DTO carrying only Folder and Children is built only when normalisation
			// replaced one of them. Otherwise the original element is returned unchanged.
			if (!ReferenceEquals(folder, element.Folder) || !ReferenceEquals(children, element.Children))
			{
				return new HierarchyElementRecursiveDTO
				{
					Folder = folder,
					Children = children,
				};
			}
			return element;
		}

		private List<HierarchyElementRecursiveDTO> GetCheckList(IEnumerable<HierarchyElementRecursiveDTO> items)
		{
			if (items == null)
				return null;

			var result = items.Select(GetCheckMetadata).ToList();
			// Compares each normalised element with the source element at the same position; any
			// new instance means the list content changed.
			var changed = result.Select((v, i) => (v, items.ElementAt(i))).Any(i => !ReferenceEquals(i.Item1, i.Item2));
			if (changed)
				return result;
			// optimization
			if (items is List<HierarchyElementRecursiveDTO> list)
				return list;
			// A non-List sequence with no changes is still materialised, so callers always receive
			// a List.
			return items.ToList();
		}
	}
}

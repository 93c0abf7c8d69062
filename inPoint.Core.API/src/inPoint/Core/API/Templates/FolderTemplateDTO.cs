/*
 * Data contracts for folder templates: a template's name, description, target folder, recipients,
 * owners and hypermedia links, a variant that also carries a recursive folder summary, and helpers
 * that copy recipient lists. The helpers turn each recipient into a fresh copy holding only its Id
 * and Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Templates
{
	[DataContract]
	public class FolderTemplateDTO
	{
		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public string TargetFolderName { get; set; }

		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public List<MessageRecipientById> TargetUsers { get; set; }

		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public List<MessageRecipientById> Owners { get; set; }

		/// <summary>
		/// Icon has no DataMember attribute, so the data contract serializer skips it both when
		/// writing and when reading.
		/// </summary>
		public string Icon { get; set; }

		/// <summary>
		/// Name is the only required member and is written even when it is null.
		/// </summary>
		[DataMember(EmitDefaultValue = true, IsRequired = true)]
		public string Name { get; set; }

		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public string Description { get; set; }

		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public Shared.Hateoas[] Links { get; set; }
	}

	[DataContract]
	public partial class FolderTemplateDTOWithSummary : FolderTemplateDTO
	{
		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public HierarchyElementRecursiveDTO Summary { get;set; }
	}

	[DataContract]
	public partial class MessageRecipientByIdDTO
	{
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public RecipientType Type { get; set; }

		/// <summary>
		/// Copies each non-null recipient; a null input, or one whose items are all null, gives
		/// null rather than an empty list. For example, [null, r] gives a one-item list holding a
		/// copy of r.
		/// </summary>
		internal static List<MessageRecipientById> GetRecipientListFromDTO(List<MessageRecipientById> toConvert)
		{
			List<MessageRecipientById> recipients = toConvert?.Select(r => GetMessageRecipientFromDto(r)).Where(x => x != null).ToList();

			return recipients?.Count > 0 ? recipients : null;
		}

		internal static MessageRecipientById GetMessageRecipientFromDto(MessageRecipientById messageRecipientDTO)
		{
			// Builds a new instance from only Id and Type, so the result shares no reference with
			// the input.
			return messageRecipientDTO != null ? new MessageRecipientById() { Id = messageRecipientDTO.Id, Type = messageRecipientDTO.Type } : null;
		}
	}
}

using inPoint.Core.API.Shared;
using Newtonsoft.Json;
using Nornenia.API;
using Nornenia.Unify.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;

namespace inPoint.Core.API.Users
{
	/// <summary>
	/// User detail DTO
	/// </summary>
	[DebuggerDisplay("Id: {Id}, Name: {Name}, TenantId: {TenantId}, Email: {Email}")]
	public class UserResultDTO
	{
		public UserResultDTO()
		{
		}

		/// <summary>
		/// Id
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// User name. Unique value in table. Not empty
		/// </summary>
		[Required]
		public string Name { get; set; }
		/// <summary>
		/// Display name
		/// </summary>
		public string DisplayName { get; set; }
		/// <summary>
		/// Tenant id
		/// </summary>
		[Required]
		public int TenantId { get; set; }
		/// <summary>
		/// Description
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// User email
		/// </summary>
		public string Email { get; set; }
		/// <summary>
		/// Guid. Not unique value in command result
		/// </summary>
		public string Guid { get; set; }

		/// <summary>
		/// Hateoas
		/// </summary>
		[JsonProperty(PropertyName = "$links")]
		public Hateoas[] links { get; set; }

		/// <summary>
		/// Explicit cast <see cref="UserDetails"/> class to <see cref="UserResultDTO"/> object
		/// </summary>
		/// <param name="ug"></param>
		/// <returns></returns>
		public static explicit operator UserResultDTO(UserDetails ug)
		{
			// DisplayName is filled from FullName here, while ToUserDetails writes DisplayName
			// back, so the round trip may not return the same value.
			var udto = new UserResultDTO
			{
				Id = ug.Id,
				Name = ug.Name,
				DisplayName = ug.FullName,
				Email = ug.Email,
				Description = ug.Description,
				Guid = ug.Guid?.ToString("D"),
				TenantId = ug.TenantId ?? 1
			};
			return udto;
		}
		/// <summary>
		/// Function convert <see cref="UserResultDTO"/> class to <see cref="UserDetails"/> object for instance to another objects comparisons 
		/// </summary>
		/// <returns></returns>
		public UserDetails ToUserDetails()
		{
			// An empty or whitespace Guid becomes Guid.Empty rather than null, so it does not
			// round-trip a null from the explicit cast.
			var guid = string.IsNullOrWhiteSpace(Guid) ? System.Guid.Empty : new System.Guid(Guid);

			var dst = new UserDetails
			{
				Id = Id,
				Name = Name,
				DisplayName = DisplayName,
				Email = Email,
				Description = Description,
				Guid = guid,
				TenantId = TenantId
			};
			return dst;
		}
		/// <summary>
		/// Function return all properties in one row
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The links array is left out of this text on purpose to keep it to the scalar fields.
			return string.Format("Id: {0}, Name: {1}, DisplayName: {2}, Email: {3}, Description: {4}, Guid: {5}, TenantId: {6}",
												Id,
												Name.ToStringEx(),
												DisplayName.ToStringEx(),
												Email.ToStringEx(),
												Description.ToStringEx(),
												Guid.ToStringEx(),
												TenantId);
		}
	}
}

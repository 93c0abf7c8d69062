using Nornenia.API;
using Nornenia.Unify.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlTypes;
using System.Diagnostics;

namespace inPoint.Core.API.Users
{
	/// <summary>
	/// User request DTO
	/// </summary>
	[DebuggerDisplay("Id: {Id}, Name: {Name}, TenantId: {TenantId}, Email: {Email}")]
	public class UserRequestDTO
	{
		public UserRequestDTO()
		{
		}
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
		/// Function convert <see cref="UserRequestDTO"/> class to <see cref="UserDetails"/> object for instance to another objects comparisons 
		/// </summary>
		/// <param name="userId">User id. If inserted new value, then set the userid to 0</param>
		/// <returns></returns>
		public UserDetails ToUserDetails(int userId)
		{
			// A blank Guid maps to Guid.Empty; any other text must be a valid GUID format or the
			// constructor throws.
			var guid = string.IsNullOrWhiteSpace(Guid) ? System.Guid.Empty : new System.Guid(Guid);

			// UserDetails.Id comes only from the argument, so callers pass 0 for inserts and the
			// existing id for updates.
			var dst = new UserDetails
			{
				Id = userId,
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
			// Each string goes through ToStringEx, while TenantId is an int and is formatted
			// directly.
			return string.Format("Name: {0}, DisplayName: {1}, Email: {2}, Description: {3}, Guid: {4}, TenantId: {5}",
												Name.ToStringEx(),
												DisplayName.ToStringEx(),
												Email.ToStringEx(),
												Description.ToStringEx(),
												Guid.ToStringEx(),
												TenantId );
		}
	}
}

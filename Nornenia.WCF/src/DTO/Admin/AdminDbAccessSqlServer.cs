/*
 * Reads admin metadata from a SQL Server database over the connection given by
 * ConfigurationFileManager: lookup table candidates from the INFORMATION_SCHEMA views, allowed
 * text column types, and user-to-group and group-to-group memberships for a tenant. Each public
 * method opens its own connection in a using block, runs one query, maps rows by column position
 * into result objects and returns a list. The methods share no state beyond the constant query
 * text and the type list. The membership methods filter by tenant in SQL and then by id in memory
 * after reading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Nornenia.Common.Admin;
using Nornenia.DB;
using wpcommon;

namespace Nornenia.WCF.DTO.Admin
{
	// ReSharper disable once InconsistentNaming
	public class AdminDbAccessSqlServer : IAdminDbAccessBackend
	{
		private const string TableMetaTables = "INFORMATION_SCHEMA.TABLES";
		private const string TableMetaColumns = "INFORMATION_SCHEMA.COLUMNS";

		/// <summary>
		/// Only format arguments 0, 1, 2 and 5 are used: {1} becomes TableMetaTables, {2} becomes
		/// TableMetaColumns, and {0} and {5} are the table and view type codes. Changing the order
		/// of the arguments changes which view each SELECT reads.
		/// </summary>
		private readonly string m_CommandSqlCandidates = string.Format(@"
SELECT TABLE_SCHEMA AS OWNER, TABLE_NAME, CASE TABLE_TYPE WHEN 'BASE TABLE' THEN {0} ELSE {5} END AS TABLE_TYPE
FROM {1}
WHERE
	(
		(TABLE_TYPE = 'BASE TABLE' AND (TABLE_NAME LIKE 'lookup[_]%' OR TABLE_NAME LIKE 't/_lookup[_]%' ESCAPE '/'))
		OR
		(TABLE_TYPE = 'VIEW' AND (TABLE_NAME LIKE 'vw[_]lookup[_]%' OR TABLE_NAME LIKE 'v/_lookup[_]%' ESCAPE '/'))
	)
UNION
SELECT TABLE_SCHEMA AS OWNER, TABLE_NAME, 2 AS TABLE_TYPE
FROM {2}
WHERE
	COLUMN_NAME IN ('LookupValue', 'Id', 'Name', 'TESTEDNOW')
	AND
	DATA_TYPE IN ('char', 'text', 'nchar', 'ntext', 'nvarchar', 'varchar')
", 1, TableMetaTables, TableMetaColumns, TableMetaColumns, TableMetaColumns, 2, TableMetaTables, TableMetaColumns, TableMetaColumns, TableMetaColumns);

		/// <summary>
		/// Runs the candidate query and maps columns 0 to 2 by position to Owner, Name and
		/// TableType. The integer in column 2 is cast straight to TableType, so the codes 1 and 2
		/// written into the query must match that enum. The query uses UNION rather than UNION ALL,
		/// so a row that both branches produce with the same owner, name and code appears once. An
		/// empty result gives an empty list.
		/// </summary>
		public List<TableDetails> GetLookupCandidates()
		{
			var ret = new List<TableDetails>();
			using(var connection = ConfigurationFileManager.NorneniaDbConnection)
			using(var cmd = connection.CreateCommand(null, m_CommandSqlCandidates))
			using( var reader = cmd.ExecuteReader() )
			{
				while(reader.Read())
				{
					ret.Add(new TableDetails
					{
						Owner = DBAccess.ConvertValue(reader, 0, String.Empty),
						Name = DBAccess.ConvertValue(reader, 1, String.Empty),
						TableType = (TableType)DBAccess.ConvertValue(reader, 2, 0),
						
					});
				}
			}

			return ret;
		}

		/// <summary>
		/// Holds the same six type names as the DATA_TYPE filter in the candidate query; keep the
		/// two lists in step.
		/// </summary>
		private static string[] ValidLookupTypes1 = {"char", "text", "nchar", "ntext", "nvarchar", "varchar"};

		public List<ColumnInfo> ListValidColumnTypes()
		{

			using (var connection = ConfigurationFileManager.NorneniaDbConnection)
			{
				// The result keeps only column types that are in the text list. Types are
				// compared without regard to case.
				return connection.ListValidColumnTypes()
					.Where(columnInfo => ValidLookupTypes1.Contains(columnInfo.Type, StringComparer.OrdinalIgnoreCase))
					.ToList();
			}

		}

		/// <summary>
		/// Returns the user memberships where either the parent group or the user belongs to
		/// tenantId. The value from AddParameterIn is spliced into the query text at both tenant
		/// comparisons. The name fields are left null.
		/// </summary>
		public List<Nornenia.API.UserGroupRef> GetUserGroupRef(int tenantId, int[] ids,
			bool onlyPublicGroups)
		{
			using(var connection = ConfigurationFileManager.NorneniaDbConnection)
			using(var command = connection.CreateCommand(null))
			{
				var schema = ConfigurationFileManager.NorneniaDbSchema;

				var pTenantId = command.AddParameterIn("TenantId", DbType.String, tenantId);
				command.CommandText = @"SELECT ug.ParentGroupTenantId, 
												ug.ParentGroupId,
												ug.UserTenantId, 
												ug.UserId,
												ug.MemberLevel 
										FROM " + schema + @".CV_AZ_SEC__UserGroup ug
											INNER JOIN " + schema + @".CV_AZ_SEC__User u
												ON u.TenantId = ug.UserTenantId AND u.Id = ug.UserId
										WHERE (ug.ParentGroupTenantId = " + pTenantId + @" 
										OR ug.UserTenantId = " + pTenantId +")";
				// The two tenant tests sit inside parentheses, so this appended AND applies to
				// rows matched by either of them.
				if (onlyPublicGroups)
				{
					command.CommandText += " AND (SecurityType = 0)";
				}

				var ret = new List<Nornenia.API.UserGroupRef>();
				using(var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var parentGroupTenantId = DBAccess.ConvertValue<int>(reader, 0, 0);
						var parentGroupId = DBAccess.ConvertValue<int>(reader, 1, 0);
						var userTenantId = DBAccess.ConvertValue<int>(reader, 2, 0);
						var userId = DBAccess.ConvertValue(reader, 3, 0);
						var level = DBAccess.ConvertValue(reader, 4, 0);

						var parentGroupName = (string) null;
						var userName = (string) null;

						// Tenant ids equal to the requested tenant become null, so only foreign
						// tenants are kept: with tenantId 5, a UserTenantId of 5 yields null and
						// one of 7 yields 7.
						var item = new Nornenia.API.UserGroupRef
						{
							TenantId = tenantId,
							UserTenantId = (userTenantId == tenantId) ? default(int?) : userTenantId,
							UserId = userId,
							UserName = userName,

							ParentGroupTenantId = (parentGroupTenantId == tenantId) ? default(int?) : parentGroupTenantId,
							ParentGroupId = parentGroupId,
							ParentGroupName = parentGroupName,
							MemberLevel = level
						};
						ret.Add(item);
					}
				}

				// A null or empty ids array keeps every row. Otherwise a row stays if its UserId
				// or ParentGroupId is in ids, so ids {3} keeps a row with UserId 3 or
				// ParentGroupId 3. This runs on the full list after the reader has closed.
				if (ids?.Any() == true)
				{
					ret = ret.Where(ug => ids.Contains(ug.UserId) || ids.Contains(ug.ParentGroupId))
						.ToList();
				}

				return ret;
			}
		}

		/// <summary>
		/// Follows the same steps as GetUserGroupRef for group-in-group links, joining the group
		/// view on the child group's tenant and id.
		/// </summary>
		public List<Nornenia.API.GroupGroupRef> GetGroupGroupRef(int tenantId, int[] ids,
			bool onlyPublicGroups)
		{
			using (var connection = ConfigurationFileManager.NorneniaDbConnection)
			using (var command = connection.CreateCommand(null))
			{
				var schema = ConfigurationFileManager.NorneniaDbSchema;

				var pTenantId = command.AddParameterIn("TenantId", DbType.String, tenantId);
				command.CommandText = @"SELECT gg.ParentGroupTenantId, 
												gg.ParentGroupId,
												gg.GroupTenantId, 
												gg.GroupId,
												gg.MemberLevel 
										FROM " + schema + @".CV_AZ_SEC__GroupGroup gg
											INNER JOIN " + schema + @".CV_AZ_SEC__Group g
												ON g.TenantId = gg.GroupTenantId AND g.Id = gg.GroupId
										WHERE (gg.ParentGroupTenantId = " + pTenantId + @" 
										OR gg.GroupTenantId = " + pTenantId + ")";
				if (onlyPublicGroups)
				{
					// The g prefix makes the test apply to the joined child group, not the parent
					// group.
					command.CommandText += " AND (g.SecurityType = 0)";
				}

				var ret = new List<Nornenia.API.GroupGroupRef>();
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var parentGroupTenantId = DBAccess.ConvertValue<int>(reader, 0, 0);
						var parentGroupId = DBAccess.ConvertValue<int>(reader, 1, 0);
						var groupTenantId = DBAccess.ConvertValue<int>(reader, 2, 0);
						var groupId = DBAccess.ConvertValue<int>(reader, 3, 0);
						var level = DBAccess.ConvertValue(reader, 4, 0);

						var parentGroupName = (string)null;
						var groupName = (string) null;

						var item = new Nornenia.API.GroupGroupRef
						{
							TenantId = tenantId,
							GroupTenantId = (groupTenantId == tenantId) ? default(int?) : groupTenantId,
							GroupId = groupId,
							GroupName = groupName,

							ParentGroupTenantId = (parentGroupTenantId == tenantId) ? default(int?) : parentGroupTenantId,
							ParentGroupId = parentGroupId,
							ParentGroupName = parentGroupName,
							MemberLevel = level
						};
						ret.Add(item);
					}
				}

				if (ids?.Any() == true)
				{
					// Applies the same id filter as for users, matching on GroupId or
					// ParentGroupId.
					ret = ret.Where(group => ids.Contains(group.GroupId) || ids.Contains(group.ParentGroupId))
						.ToList();
				}

				return ret;
			}
		}

	}
}

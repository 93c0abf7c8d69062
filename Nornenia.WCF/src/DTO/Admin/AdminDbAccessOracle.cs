 /*
  * Reads administrative data from the database through a connection obtained from
  * ConfigurationFileManager and maps the rows into DTO lists. Each method opens its own connection
  * and command, reads every row, and disposes all of them before returning; the only state shared
  * between calls is the two readonly fields. The user-group and group-group lookups run the same
  * join of tj_eleresiu_tsz with conriso, matching ucode to datatipus, skipping rows whose
  * DELETEDBY is set and keeping one tenant. An optional public-only condition is then appended to
  * the SQL, and the ids filter is applied in memory after the reader is closed.
  */
 using System;
 using System.Collections.Generic;
 using System.Data;
 using System.Linq;
 using Nornenia.Common.Admin;
 using Nornenia.DB;
 using Nornenia.DB; using static Nornenia.DB.DBAccess;
 using wpcommon;

namespace Nornenia.WCF.DTO.Admin
{
	public class AdminDbAccessOracle : IAdminDbAccessBackend
	{
		/// <summary>
		/// Built once per instance; string.Format writes the literals 1 and 2 into the IN list, so
		/// the SQL carries no parameters.
		/// </summary>
		private readonly string countAllQuery = string.Format("select count (1), count(conriso.Deletedby) from conriso where conriso.conTableTypeEnum in ({0},{1})", 1, 2);
        /// <summary>
        /// Column types removed by ListValidColumnTypes, compared without regard to case.
        /// </summary>
        private readonly static string[] BLACKLISTED_COLUMN_TYPES = new string[] { "BIGINT", "INTEGER", "SMALLINT", "FLOAT" };

        public AdminDbAccessOracle()
		{
		}
		public List<TableDetails> GetLookupCandidates()
		{
			var tableList = new List<TableDetails>();
			// The nested usings dispose the reader first, then the command, then the connection.
			using (var conn = ConfigurationFileManager.NorneniaDbConnection)
			using (var cmd = conn.CreateCommand(null, countAllQuery))
			using (var reader = cmd.ExecuteReader())
				while (reader.Read())
					tableList.Add(new TableDetails
					{
						Owner = reader.ConvertValue(0, ""),
						Name = reader.ConvertValue(1, ""),
						TableType = (TableType)reader.ConvertValue(2, 0)
					});
			return tableList;
		}

		public List<ColumnInfo> ListValidColumnTypes()
		{
			// Because the comparison ignores case, a column reported as "integer" is dropped just
			// like "INTEGER".
			using (var conn = ConfigurationFileManager.NorneniaDbConnection)
				return conn.ListValidColumnTypes().Where(c => !BLACKLISTED_COLUMN_TYPES.Contains(c.Type, StringComparer.OrdinalIgnoreCase)).ToList();
		}

		public List<Nornenia.API.UserGroupRef> GetUserGroupRef(int tenantId, int[] ids, bool onlyPublicGroups)
		{
			using (var conn = ConfigurationFileManager.NorneniaDbConnection)
			using (var cmd = conn.CreateCommand(null))
			{
				var dboSchema = ConfigurationFileManager.NorneniaDbSchema;
				// The text returned for the tenant parameter is spliced into the SQL twice, once
				// as the third selected column and once in the WHERE clause.
				String tenantIdParam = cmd.AddParameterIn("tenantId", System.Data.DbType.String, tenantId);
				cmd.CommandText = @"
select " + dboSchema + @".tj_eleresiu_tsz.group_tsz as group_tsz, " + dboSchema + @".tj_eleresiu_tsz.datatipus as datatipus, " + tenantIdParam + @", " + dboSchema + @".tj_eleresiu_tsz.user_tsz as user_tsz, " + dboSchema + @".tj_eleresiu_tsz.ord_index as ord_index
from " + dboSchema + @".tj_eleresiu_tsz, " + dboSchema + @".conriso 
where " + dboSchema + @".tj_eleresiu_tsz.DELETEDBY is null and " + dboSchema + @".conriso.ucode = " + dboSchema + @".tj_eleresiu_tsz.datatipus and " + dboSchema + @".conriso.DELETEDBY is null and " + dboSchema + @".conriso.logindex = " + tenantIdParam;
				// Public groups are rows that have a group but no user.
				if (onlyPublicGroups)
					cmd.CommandText += " and(user_tsz IS NULL and " + dboSchema + @".tj_eleresiu_tsz.group_tsz IS NOT NULL)";
				List<Nornenia.API.UserGroupRef> list = new List<Nornenia.API.UserGroupRef>();
				using (var reader = cmd.ExecuteReader())
					while (reader.Read())
					{
						// Values are read by position, so these ordinals must follow the order of
						// the select list; changing that list means changing these reads.
						int parentGroupTenantId = reader.ConvertValue(0, 0);
						int parentGroupId = reader.ConvertValue(1, 0);
						int userTenantId = reader.ConvertValue(2, 0);
						int userId = reader.ConvertValue(3, 0);
						int level = reader.ConvertValue(4, 0);
						// Names are never loaded here and stay null in every result.
						string parentGroupName = null;
						string userName = null;

						list.Add(new Nornenia.API.UserGroupRef
						{
							TenantId = tenantId,
							UserTenantId = userTenantId != tenantId ? userTenantId : (int?)null,
							UserId = userId,
							UserName = userName,
							ParentGroupTenantId = parentGroupTenantId != tenantId ? parentGroupTenantId : (int?)null,
							ParentGroupId = parentGroupId,
							ParentGroupName = parentGroupName,
							MemberLevel = level
						});
					}
				// A null or empty ids array leaves the list unfiltered. With ids {3}, a row is
				// kept if either its UserId or its ParentGroupId is 3.
				if (true == ids?.Any()) list = list.Where(r => ids.Contains(r.UserId) || ids.Contains(r.ParentGroupId)).ToList();
				return list;
			}
		}

		/// <summary>
		/// Runs the same join as GetUserGroupRef, but reads group_tsz2 as the member group instead
		/// of a user column.
		/// </summary>
		public List<Nornenia.API.GroupGroupRef> GetGroupGroupRef(int tenantId, int[] ids, bool onlyPublicGroups)
		{
			using (var conn = ConfigurationFileManager.NorneniaDbConnection)
			using (var cmd = conn.CreateCommand(null))
			{
				var dboSchema = ConfigurationFileManager.NorneniaDbSchema;
				String tenantIdParam = cmd.AddParameterIn("tenantId", System.Data.DbType.String, tenantId);
				cmd.CommandText = @"
select " + dboSchema + @".tj_eleresiu_tsz.group_tsz as groupId, " + dboSchema + @".tj_eleresiu_tsz.datatipus as datatipus, " + tenantIdParam + @", " + dboSchema + @".tj_eleresiu_tsz.group_tsz2, " + dboSchema + @".tj_eleresiu_tsz.ord_index " + @"
from " + dboSchema + @".tj_eleresiu_tsz, " + dboSchema + @".conriso 
where " + dboSchema + @".tj_eleresiu_tsz.DELETEDBY is null and " + dboSchema + @".conriso.ucode = " + dboSchema + @".tj_eleresiu_tsz.datatipus and " + dboSchema + @".conriso.DELETEDBY is null and " + dboSchema + @".conriso.logindex = " + tenantIdParam;
				// Public-only mode keeps rows whose group_tsz2 is set.
				if (onlyPublicGroups)
					cmd.CommandText += " and (" + dboSchema + @".tj_eleresiu_tsz.group_tsz2 IS NOT NULL)";
				List<Nornenia.API.GroupGroupRef> list = new List<Nornenia.API.GroupGroupRef>();
				using (var reader = cmd.ExecuteReader())
					while (reader.Read())
					{
						int parentGroupTenantId = reader.ConvertValue(0, 0);
						int parentGroupId = reader.ConvertValue(1, 0);
						int groupTenantId = reader.ConvertValue(2, 0);
						int groupId = reader.ConvertValue(3, 0);
						int level = reader.ConvertValue(4, 0);
						string parentGroupName = null;
						string groupName = null;

						// GroupTenantId and ParentGroupTenantId are left null when they equal the
						// requested tenant.
						list.Add(new Nornenia.API.GroupGroupRef
						{
							TenantId = tenantId,
							GroupTenantId = groupTenantId != tenantId ? groupTenantId : (int?)null,
							GroupId = groupId,
							GroupName = groupName,
							ParentGroupTenantId = parentGroupTenantId != tenantId ? parentGroupTenantId : (int?)null,
							ParentGroupId = parentGroupId,
							ParentGroupName = parentGroupName,
							MemberLevel = level
						});
					}
				// Works like the ids filter for users, but matches GroupId or ParentGroupId.
				if (true == ids?.Any()) list = list.Where(r => ids.Contains(r.GroupId) || ids.Contains(r.ParentGroupId)).ToList();
				return list;
			}
		}
	}
}

/*
 * Builds the text of a recursive SQL query that climbs from an item through its parent levels and
 * stores it on the given command, using a recursive common table expression named AllElements on
 * SQL Server and CONNECT BY on Oracle.
 */
using System;
using System.Data;
using System.Text;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using wpcommon;


namespace workplace.searchenginemodule
{
	public partial class Searcher
	{


		public partial class FolderTreeQuery
		{
			/// <summary>
			/// Chooses the shape of the query; on SQL Server, only Folder adds the FROM and WHERE
			/// clauses.
			/// </summary>
			public enum CTEType
			{
				Mailbox,Folder,Document
			}

			public void GetParentObjectsCTEQuery(NorneniaDBCommand cmdGetItemsRec)
			{
				var sb = new StringBuilder();
				// When neither database flag is set, the builder stays empty and CommandText
				// becomes an empty string.
				if (ConfigurationFileManager.IsMSSQL)
				{
					sb.Append(@"	With AllElements (Level, ");
					AppendAnchorFieldsABSQL(sb);
					sb.Append(")");
					if (cteType == CTEType.Folder)
						AppendAnchorFolderFromUpClause(cmdGetItemsRec, sb);
					sb.Append(@"			Union	All
					Select			Level + 1, ");
					AppendRecursiveFieldsABSQL(sb);
					sb.Append(")");
					if (cteType == CTEType.Folder)
					{
						AppendRecursiveFolderFromUpClause(sb);
						AppendRecursiveFolderWhereUpClause(cmdGetItemsRec, sb);
					}
					sb.Append(@"			)");
					sb.Append(@"
			select		*	from AllElements ");
					sb.Append("		");
				}
				else if (ConfigurationFileManager.IsOracle)
				{
					sb.Append("	with	(");
					AppendAnchorFieldsABSQL(sb);
					sb.Append(")");
					AppendAnchorFolderFromUpClause(cmdGetItemsRec, sb);

					AppendRecursiveFolderWhereUpClause(cmdGetItemsRec, sb);
					var firstKey = Convert.ToInt32(ItemURI.FirstPrimaryKeyAsString);
					// The first key is bound as an Int32 parameter rather than written into the
					// SQL text.
					sb.Append(" AND "+RecursiveLevel.LevelName+"."+RecursiveLevel.Repository.FirstPrimaryKey.ColumnName+" = "+cmdGetItemsRec.AddParameterIn(RecursiveLevel.Repository.FirstPrimaryKey.ColumnName, DbType.Int32, firstKey));
					// Every {0} becomes RecursiveLevel.LevelName; PRIOR on the Parent_ column
					// makes each step move from a row to its parent row.
					sb.Append(string.Format(@"		connect by prior Parent_{0} = {0}_ID )	Levels
				select		Level, CONNECT_BY_ROOT( {0}_id ) as "+"{0}_ID" +
							@"		From		{0}_Levels
						order by	Level asc", RecursiveLevel.LevelName));
					sb.Append(",CONNECT_BY_ISLEAF");

				}

				cmdGetItemsRec.CommandText = sb.ToString();
			}
		}

		public struct FtMarkAsNotIndexedQuery
		{
			public string fullTableName;
			public string pkName;
			public string query;
		}
	}
}

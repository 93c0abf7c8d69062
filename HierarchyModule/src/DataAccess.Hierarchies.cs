/*
 * Reads and writes hierarchy data through the Nornenia database layer. GetXMLSchemaMappingTables
 * finds a DOC repository entry, joins its mapping table with the hierarchy description table and
 * keys each row by schema ID. GetColumnDataType asks the database catalog for a column's type and
 * maps the text with DBAccess, using a stored procedure on SQL Server and all_tab_columns on
 * Oracle. Save, update and rename each take a connection in a using block. Save and update run
 * inside a transaction they commit, while rename runs without one.
 */
using HierarchyCommon;
using Nornenia;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using wpcommon;

namespace HierarchyModule
{   
	/// <summary>
	/// Data access layer for hierarchy module
	/// </summary>
	public partial class DataAccess : IDocTemplatesDataAccess
	{
        /// <summary>
        /// Sets docXmlSchemaMappingTbl to "" and returns an empty collection when no repository
        /// entry matches or the matched entry has an empty table name. Otherwise it sets the out
        /// value to "owner.table" and turns every joined row into an entry. archiveUnitID is not
        /// used in the query; it is only copied onto each entry.
        /// </summary>
        public XmlViewHierarchies GetXMLSchemaMappingTables(RepositoryEntries repositoryEntries, int archiveUnitID, out string docXmlSchemaMappingTbl)
		{
			XmlViewHierarchies xmlViewHierarchies = new XmlViewHierarchies();

			////default is empty if there is no document xml for this unit type
			docXmlSchemaMappingTbl = "";

			string tableName = "";
			string owner = "";

			// Takes the first entry, in enumeration order, whose origin code is exactly "DOC" and
			// whose access type is exactly "SCH_DATA_RO"; both comparisons are case-sensitive
			// string equality.
			var selectedRepository = repositoryEntries
				.Where(kvp => kvp.Value.OriginTemplateTypeCode.Equals("DOC") && kvp.Value.AccessType.Equals("SCH_DATA_RO"))
				.Select(kvp => kvp.Value)
				.FirstOrDefault();

            if (selectedRepository != null)
            {
                owner = selectedRepository.owner;
                tableName = selectedRepository.tableName;
            }
            // An entry that matches but has an empty tableName is handled like no entry at all, so
            // no query runs.
            if (tableName != "")
			{
				// For example, owner "dbo" and table "DocMap" give "dbo.DocMap". That qualified
				// name becomes the out value, the FROM source and each entry's mappingTable.
				tableName = owner + "." + tableName;
				docXmlSchemaMappingTbl = tableName;

				// The bracketed [Hierarchy ID] column name contains a space. The inner join drops
				// mapping rows that have no matching hierarchy in tblHierDesc.
				string SQL = "SELECT schemaMappingTable.SchemaID, schemaMappingTable.[Hierarchy ID] as HierarchyID, hierarchyDesc.name  AS HierarchyName" +
							 "  FROM " + tableName + " schemaMappingTable" +
							 " INNER JOIN " + tblHierDesc + " hierarchyDesc" +
							 "  ON schemaMappingTable.[Hierarchy ID] = hierarchyDesc.hierarchyID";

				using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
				using (var cmd = conn.CreateCommand(null))
				{
					cmd.CommandText = SQL;					
					using (IDataReader r = cmd.ExecuteReader())
					{
						while (r.Read())
						{
							
							XmlViewHierarchy xmlViewHierarchy = new XmlViewHierarchy();

							// A NULL SchemaID or HierarchyID is read as 0 and a NULL name as "".
							// Because the entry key is the schema ID, a NULL SchemaID is stored
							// under key 0.
							xmlViewHierarchy.schemaID = r.IsDBNull(r.GetOrdinal("SchemaID")) ? 0 : Convert.ToInt32(r["SchemaID"]);
							xmlViewHierarchy.hierarchyID = r.IsDBNull(r.GetOrdinal("HierarchyID")) ? 0 : Convert.ToInt32(r["HierarchyID"]);
							xmlViewHierarchy.hierarchyName = r.IsDBNull(r.GetOrdinal("HierarchyName")) ? "" : Convert.ToString(r["HierarchyName"]);
							xmlViewHierarchy.archiveUnitID = archiveUnitID;
							xmlViewHierarchy.mappingTable = tableName;
							xmlViewHierarchies.Add(xmlViewHierarchy.schemaID, xmlViewHierarchy);
						}
					}
				}				
			}
			return xmlViewHierarchies;
		}

		/// <summary>
		/// Get the type of the db column
		/// </summary>
		/// <param name="owner">Owner of the table</param>
		/// <param name="tableName">Table name</param>
		/// <param name="columnName">Column name</param>
		/// <returns>The type, if the column is not found it returns None</returns>
		public FieldType GetColumnDataType(string owner, string tableName, string columnName)
		{

			using (var conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
			{
				using (NorneniaDBCommand cmd = conn.CreateCommand(null))
				{

					// SQL Server gets the type from a stored procedure under the Constants._dbo
					// prefix. Oracle reads all_tab_columns with a second constant column.
					if (_dbType == DatabaseType.SqlServer)
					{
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.CommandText = Constants._dbo + "g_GetColumnDataType";
					}
					else if (_dbType.IsOracle())
					{
						cmd.CommandType = CommandType.Text;
						cmd.CommandText = @"
							SELECT data_type, 0"
						+ " FROM all_tab_columns"
						+ " WHERE UPPER(table_name) = :tableName"
						+ "  AND UPPER(owner) = :owner"
						+ "  AND UPPER(column_name) = :columnName";
					}

					cmd.AddParameterInType("@owner", DbType.AnsiString);
					cmd.AddParameterInType("@tableName", DbType.AnsiString);
					cmd.AddParameterInType("@columnName", DbType.AnsiString);

					// Values are upper-cased so they match the UPPER() comparisons in the Oracle
					// query. Null or empty arguments are sent as DBNull.
					if (!string.IsNullOrEmpty(owner))
					{
						cmd.ParametersNornenia["@owner"].Value = owner.ToUpper();
					}
					else
					{
						cmd.ParametersNornenia["@owner"].Value = DBNull.Value;
					}
					if (!string.IsNullOrEmpty(tableName))
					{
						cmd.ParametersNornenia["@tableName"].Value = tableName.ToUpper();
					}
					else
					{
						cmd.ParametersNornenia["@tableName"].Value = DBNull.Value;
					}
					if (!string.IsNullOrEmpty(columnName))
					{
						cmd.ParametersNornenia["@columnName"].Value = columnName.ToUpper();
					}
					else
					{
						cmd.ParametersNornenia["@columnName"].Value = DBNull.Value;
					}

					string sqldataType = "";

					using(IDataReader r = cmd.ExecuteReader())
                    { 
						// Every returned row is read, so sqldataType ends up holding the last
						// row's type, or "" if there were no rows.
						while (r.Read())
						{
							sqldataType = r.IsDBNull(r.GetOrdinal("data_type")) ? "" : Convert.ToString(r["data_type"]);

							if (_dbType.IsOracle())
							{
								// On Oracle the second selected column is named "0". If that value
								// is positive and the type is NCLOB, the method returns NCLOB at
								// once without calling the DBAccess mapping.
								int columnDimension = r.IsDBNull(r.GetOrdinal("0")) ? 0 : Convert.ToInt32(r["0"]);

								//In case is a NCLOB column 
								if (sqldataType == "NCLOB" && columnDimension > 0) return FieldType.NCLOB;
							}
						}
						r.Close();
					}
					// The type text collected from the reader is mapped to a FieldType for the
					// current database type.
					return DBAccess.GetColumnDataType(_dbType, sqldataType);
				}
			}			
		}

		/// <summary>
		/// Determine wether the specified value type is a nullable value type or not
		/// </summary>
		/// <param name="t">Type of the value to check</param>
		/// <returns><see langword="true"/> if the value is a nullable value type,
		/// <see langword="false"/> otherwise</returns>
		public static bool IsNullableValueType(Type t)
		{
			// Only these primitive types and DateTime give true. Other value types such as bool,
			// Guid or TimeSpan give false, and so does a Nullable<T> such as typeof(int?), because
			// it is not equal to typeof(int).
			if (t == typeof(int) ||
			    t == typeof(double) ||
			    t == typeof(decimal) ||
			    t == typeof(DateTime) ||
			    t == typeof(byte) ||
			    t == typeof(sbyte) ||
			    t == typeof(char) ||
			    t == typeof(float) ||
			    t == typeof(uint) ||
			    t == typeof(long) ||
			    t == typeof(ulong) ||
			    t == typeof(short) ||
			    t == typeof(ushort))
				return true;
			return false;
		}
	

        /// <summary>
        /// Get the properties of an item or doc in a dataset
        /// </summary>
        public DataSet GetItemOrDocProperties(string sqlFields, string sqlFrom, string sqlWhere)
		{
			// The three fragments are placed into the statement as given, with no parameters. For
			// example, "a, b", "t" and "id = 1" give SELECT a, b FROM t WHERE id = 1.
			string sqlSelect = string.Format(@"SELECT {0}
					FROM {1}
					 WHERE {2}", sqlFields, sqlFrom, sqlWhere);
            DataSet PropertiesDS = new DataSet();

            using (var conn = DBConn)
            using (var cmd = conn.CreateCommand(null, sqlSelect))
            {
                NorneniaDBDataAdapter da = new NorneniaDBDataAdapter(cmd);

                // The adapter fills the DataSet while the connection is still open inside the
                // using block. The DataSet is returned after the connection has been disposed.
                da.Fill(PropertiesDS);
            }
            return PropertiesDS;
		}


        	/// <summary>
		/// Save a new Hierarchy
		/// </summary>
		/// <param name="name">Hierarchy name</param>
		/// <param name="description">Hierarchy description</param>
		/// <param name="hierarchyType">HierarchyType</param>
        /// <param name="tenantId"></param>
        /// <param name="globalSearchAllowed"></param>
		/// <param name="indexForFulltext"></param>
		/// <returns>The id of the new hierarchy</returns>
		public int SaveHierarchy( string name, string componentId, string internalId, string description, HierarchyCommon.HierarchyType hierarchyType, int tenantId, bool globalSearchAllowed, bool indexForFulltext)
		{
			int hierarchyID = 0; 

			using (var conn = DBConn)
            using (var cmd = conn.CreateCommand(null))
            {
                cmd.CommandType = CommandType.StoredProcedure;

				cmd.CommandText =  _schema + "p_Repr_CreateHierarchy";

                // The sizes limit name to 50 characters, componentId and internalId to 30 and
                // description to 255. The output parameter receives the new ID from
                // p_Repr_CreateHierarchy.
                cmd.AddParameterInType("@name", DbType.String, 50 );
                cmd.AddParameterInType("@componentId", DbType.AnsiString, 30);
                cmd.AddParameterInType("@internalId", DbType.AnsiString, 30);
                cmd.AddParameterInType("@description", DbType.String, 255);
                cmd.AddParameterInType(Constants.HIERARCHYTYPE, DbType.AnsiString);
				cmd.AddParameterInType(Constants.GLOBALSEARCHALLOWED, DbType.Boolean);
				cmd.AddParameterInType(Constants.INDEXFORFULLTEXT, DbType.Boolean);
                cmd.AddParameterOut("@OUT_HierarchyID", DbType.Int32);

				// The enum member name, not its number, is sent as the hierarchy type.
				string Value_HierarchyType = hierarchyType.ToString();
                
                // Empty strings are sent as DBNull. A null string passes the != "" test and is
                // assigned as null itself.
                if (name != "")
                {
                    cmd.ParametersNornenia["@name"].Value = name;
                }
                else
                {
                    cmd.ParametersNornenia["@name"].Value = DBNull.Value;
                }

                if (componentId != "")
                {
                    cmd.ParametersNornenia["@componentId"].Value = componentId;
                }
                else
                {
                    cmd.ParametersNornenia["@componentId"].Value =  DBNull.Value;
                }
                
                if (internalId != "")
                {
                    cmd.ParametersNornenia["@internalId"].Value = internalId;
                }
                else
                {
                    cmd.ParametersNornenia["@internalId"].Value = DBNull.Value;
                }

                if (description != "")
                {
                    cmd.ParametersNornenia["@description"].Value = description;
                }
                else
                {
                    cmd.ParametersNornenia["@description"].Value = DBNull.Value;
                }

                if (Value_HierarchyType != "")
                {
                    cmd.ParametersNornenia[Constants.HIERARCHYTYPE].Value = Value_HierarchyType;
                }
                else
                {
                    cmd.ParametersNornenia[Constants.HIERARCHYTYPE].Value =  DBNull.Value;
                }

                cmd.ParametersNornenia[Constants.GLOBALSEARCHALLOWED].Value =  globalSearchAllowed;
				cmd.ParametersNornenia[Constants.INDEXFORFULLTEXT].Value = indexForFulltext;

                // The transaction is begun only after every parameter is set. The output ID is
                // read after execution but before Commit, and Commit is skipped if ExecuteNonQuery
                // throws.
                var dbt = conn.BeginTransaction();
                cmd.Transaction = dbt;
                cmd.ExecuteNonQuery();
               
				hierarchyID	= Convert.ToInt32( cmd.ParametersNornenia["@OUT_HierarchyID"].Value);
                dbt.Commit();
            }

            return hierarchyID;
		}

        /// <summary>
        /// Update an Hierarchy's properties
        /// </summary>
        /// <param name="hierarchyID">Hierarchy's ID</param>
        /// <param name="name">Hierarchy name</param>
        /// <param name="description">Hierarchy description</param>
        /// <param name="hierarchyChange">Has the hierarchy data changed?</param>
        /// <param name="departmentChange">Do department properties need updating?</param>
        /// <param name="tenantId"></param>
        /// <param name="globalSearchAllowed"></param>
        /// <param name="indexForFulltext"></param>
		/// <param name="status"></param>
		public void UpdateHierarchy(int hierarchyID,
			string name,
			string componentId,
			string description,
			bool hierarchyChange,
			bool departmentChange,
			int tenantId,
			bool globalSearchAllowed,
			bool indexForFulltext,
			ComponentStatus? status)
		{
			// The transaction is committed even when hierarchyChange is false, in which case no
			// statement runs.
			using (var conn = ConfigurationFileManager.NorneniaDbConnection)
			using (var dbt = conn.BeginTransaction())
			{
					// only update if something changed ...
					if (hierarchyChange)
					{
						// When the caller passes no status, the hierarchy's current State is
						// loaded through the module services, so the Status column is written back
						// with the value it already has.
						if (!status.HasValue)
						{
							HierarchyInfo hierarchy = HierarchyModule.GetServices().GetHierarchy(hierarchyID);
							status = hierarchy.State;
						}

						// The keys are column names. All seven columns are written on every
						// update, so a null name or description replaces the stored value, and
						// updated receives local time from DateTime.Now.
						Dictionary<string, object> updateValues = new Dictionary<string, object>();
						updateValues.Add("name", name);
						updateValues.Add("description", description);
						updateValues.Add("updated", DateTime.Now);
						updateValues.Add("globalsearchallowed", globalSearchAllowed);
						updateValues.Add("componentId", componentId);
						updateValues.Add("indexForFulltext", indexForFulltext);
						updateValues.Add("Status", status);

                        Dictionary<string, object> updateWhere = new Dictionary<string, object>();
						updateWhere.Add("hierarchyID", hierarchyID);

						// The update goes to repr_hierarchy under the configured schema prefix and
						// is limited to rows whose hierarchyID matches.
						using (var cmdBuilder = conn.CreateUpdate(dbt, string.Format(@"UPDATE {0}repr_hierarchy SET", ConfigurationFileManager.NorneniaDbSchemaDot), updateValues, updateWhere))
						{
							cmdBuilder.Execute();
						}
					}
				

				dbt.Commit();
			}
		}

		/// <summary>
		/// Rename an Hierarchy
		/// </summary>
		/// <param name="hierarchyID">Hierarchy's ID</param>
		/// <param name="name">New Hierarchy name</param>
		public void RenameHierarchy(int hierarchyID, string name)
		{                  
            using (var conn = DBConn)
            using (var cmd = conn.CreateCommand(null))
            {
                cmd.CommandType = CommandType.Text;

                // The new name is written to tblHierDesc, the same description table that
                // GetXMLSchemaMappingTables joins to. repr_hierarchy is not touched by this
                // method.
                cmd.CommandText = @"UPDATE " + tblHierDesc + " SET "
					+ "name = @name"
					+ " WHERE hierarchyID = @hierarchyID";

                cmd.AddParameterIn("@hierarchyID", DbType.Int32, hierarchyID);
                // The name is passed through DBNullIfEmpty from the statically imported DBAccess
                // before it is bound.
                var paramName = cmd.AddParameterIn("@name", DbType.String, DBNullIfEmpty(name));

                // An unknown hierarchyID matches no rows, and the method returns without
                // signalling this.
                int r = cmd.ExecuteNonQuery();
            }
		}
	}
}

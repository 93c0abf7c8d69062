/*
 * Describes a permissions table: a table name, optional custom column names and an SQL text, plus
 * a table structure built on demand from the name and the configured database type.
 * PermTableStruct builds five fixed columns the first time it is read and caches them. The SQL
 * Server branch sets SqlDataType, while every other database type falls to the branch that sets
 * OraDataType to NUMBER. Only permTableName and CustomColumns carry DataMember, so the cached
 * structure and PreprocessedPermSQL are not part of the data contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace HierarchyCommon
{
    [Serializable]
    [DataContract]
    public class PreprocessedPermStructure
    {
        /// <summary>
        /// Cache for PermTableStruct; while null, the next read rebuilds it from permTableName.
        /// </summary>
        private HierarchyCommon.TableStructure permTableStruct;
        private List<String> customColumns = new List<String>();
        /// <summary>
        /// Starts as an empty string, so a newly constructed object returns "" rather than null
        /// from PreprocessedPermSQL.
        /// </summary>
        private String preprocessedPermSQL = "";

        public PreprocessedPermStructure()
        {
        }

        /// <summary>
        /// Only the name is stored; the column structure is built later, on the first read of
        /// PermTableStruct.
        /// </summary>
        public PreprocessedPermStructure(String permTabName)
        {
            this.permTableName = permTabName;
        }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute]
        public String permTableName { get; set; }

        public HierarchyCommon.TableStructure PermTableStruct
        {
            get
            {
                // Built once and then reused, so changing permTableName afterwards does not rename
                // a structure that has already been built.
                if (this.permTableStruct == null)
                {
                    this.permTableStruct = new HierarchyCommon.TableStructure();
                    // The database type is read from configuration when the structure is built,
                    // and it decides which column type property the branches below fill.
                    this.permTableStruct.DbType = wpcommon.ConfigurationFileManager.NorneniaDbType;
                    this.permTableStruct.Name = this.permTableName;
                    this.permTableStruct.Columns = new List<HierarchyCommon.ColumnStructure>();
                    HierarchyCommon.ColumnStructure col = null;

                    if (wpcommon.ConfigurationFileManager.NorneniaDbType == Nornenia.DB.DatabaseType.SQLServer)
                    {
                        col = new HierarchyCommon.ColumnStructure();
                        // The item id is the only primary key and is not nullable; with precision
                        // 19 it matches BIGINT on SQL Server.
                        col.Name = "nornenia$$item_id";
                        col.SqlDataType = "BIGINT";
                        col.DataScale = 0;
                        col.DataLength = 4;
                        col.DataPrecision = 19;
                        col.PrimaryKey = true;
                        col.Nullable = false;
                        this.permTableStruct.Columns.Add(col);

                        col = new HierarchyCommon.ColumnStructure();
                        col.Name = "nornenia$$acl_id";
                        col.SqlDataType = "INTEGER";
                        col.DataScale = 0;
                        col.DataLength = 4;
                        col.DataPrecision = 10;
                        col.Nullable = true;
                        this.permTableStruct.Columns.Add(col);

                        col = new HierarchyCommon.ColumnStructure();
                        col.Name = "cls$$view_level";
                        col.SqlDataType = "INTEGER";
                        col.DataScale = 0;
                        col.DataLength = 4;
                        col.DataPrecision = 10;
                        col.Nullable = true;
                        this.permTableStruct.Columns.Add(col);

                        col = new HierarchyCommon.ColumnStructure();
                        col.Name = "CLS$$CREATE_LEVEL";
                        col.SqlDataType = "INTEGER";
                        col.DataScale = 0;
                        col.DataLength = 4;
                        col.DataPrecision = 10;
                        col.Nullable = true;
                        this.permTableStruct.Columns.Add(col);

                        col = new HierarchyCommon.ColumnStructure();
                        col.Name = "CLS$$LIST_LEVEL";
                        col.SqlDataType = "INTEGER";
                        col.DataScale = 0;
                        col.DataLength = 4;
                        col.DataPrecision = 10;
                        // Unlike the acl id, view level and create level columns, the list level
                        // column is not nullable in either branch.
                        col.Nullable = false;
                        this.permTableStruct.Columns.Add(col);
                    }
                    else
                    {
                       // Any database type other than SQLServer lands here; the same five columns
                       // are declared with NUMBER in OraDataType instead of SqlDataType.
                       col = new HierarchyCommon.ColumnStructure();
                       col.Name = "nornenia$$item_id";
                       col.OraDataType = "NUMBER";
                       col.DataScale = 0;
                       col.DataLength = 4;
                       col.DataPrecision = 19;
                       col.PrimaryKey = true;
                       col.Nullable = false;
                       this.permTableStruct.Columns.Add(col);

                       col = new HierarchyCommon.ColumnStructure();
                       col.Name = "nornenia$$acl_id";
                       col.OraDataType = "NUMBER";
                       col.DataScale = 0;
                       col.DataLength = 4;
                       col.DataPrecision = 10;
                       col.Nullable = true;
                       this.permTableStruct.Columns.Add(col);

                       col = new HierarchyCommon.ColumnStructure();
                       col.Name = "cls$$view_level";
                       col.OraDataType = "NUMBER";
                       col.DataScale = 0;
                       col.DataLength = 4;
                       col.DataPrecision = 10;
                       col.Nullable = true;
                       this.permTableStruct.Columns.Add(col);

                       col = new HierarchyCommon.ColumnStructure();
                       col.Name = "CLS$$CREATE_LEVEL";
                       col.OraDataType = "NUMBER";
                       col.DataScale = 0;
                       col.DataLength = 4;
                       col.DataPrecision = 10;
                       col.Nullable = true;
                       this.permTableStruct.Columns.Add(col);

                       col = new HierarchyCommon.ColumnStructure();
                       col.Name = "CLS$$LIST_LEVEL";
                       col.OraDataType = "NUMBER";
                       col.DataScale = 0;
                       col.DataLength = 4;
                       col.DataPrecision = 10;
                       col.Nullable = false;
                       this.permTableStruct.Columns.Add(col);
                    }
                }
                return permTableStruct;
            }
            // Assigning a structure replaces the cache as is; assigning null makes the next read
            // build the default five columns again.
            set { permTableStruct = value; }
        }

        /// <summary>
        /// DataMember, so the list travels through data-contract serialization; the setter stores
        /// whatever list it is given, null included.
        /// </summary>
        [DataMember]
        public List<string> CustomColumns
        {
            get { return customColumns; }
            set { customColumns = value; }
        }

        /// <summary>
        /// Marked for XML only, not as a DataMember, so a data-contract round trip does not carry
        /// this SQL text.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public String PreprocessedPermSQL
        {
            get { return preprocessedPermSQL; }
            set { preprocessedPermSQL = value; }
        }
    }
}

/*
 * Describes one level of a repository hierarchy: its table identity, level type, link to the
 * parent level, icons, archive unit and result format, with many scalar values marked as XML
 * attributes. Assigning Repository copies the table names and primary keys and derives the level
 * type from the repository object type. Assigning ForeignKeyID then resolves the foreign key
 * column, type and length, but only once both Repository and ParentRepository are set, so the
 * order of assignment matters. SQLFieldInfo holds flags for one column and writes SQL select-list
 * fragments whose aliases join a level ID or table alias with the column name, and
 * HierarchyLevelInfoList gives typed access to a list of levels.
 */
using SearchBoxCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;

namespace HierarchyCommon
{
    /// <summary>
    /// Members marked XmlIgnore, including Repository, ParentRepository, table names and the
    /// foreign key column, do not survive an XML round trip, so after deserialization Recursive is
    /// false, PrimaryKeys is null and the foreign key column stays unresolved until the
    /// repositories are assigned again.
    /// </summary>
    [Serializable]
    public class HierarchyLevelInfo
    {
        #region fields

        /// <summary>
        /// Written only by SetRepository, which also fills primaryKeys, the names and the table
        /// names below from the same object.
        /// </summary>
        private Repository repository;
        protected List<RepositoryField> primaryKeys;
        protected int level;
        protected int levelID;
        protected int parentLevelID;
        protected LevelType levelType;
        private int repositoryID;
        protected string repositoryName;
        protected string owner;
        protected string tableName;
        protected string fullTableName;
        /// <summary>
        /// Written by the ForeignKeyID setter, which then tries to resolve foreignKey,
        /// foreignKeyDataType and foreignKeyMaxLength from this ID.
        /// </summary>
        private int foreignKeyID;
        protected string foreignKey;
        protected int foreignKeyMaxLength;
        protected int archiveUnitID;
        protected string archiveUnitName;
        protected string defaultIcon;
        protected string defaultIconColName;
        protected Nornenia.DB.DBAccess.FieldType foreignKeyDataType;
        protected int classifiedColumnID;
        protected int docXMLViewHierarchyID;
        protected string docXmlSchemaMappingTbl;
        protected XmlViewHierarchies docXmlViewHierIDs;
        protected ArrayList fieldIDs4Groupping;
        protected Int32 masterRepositoryID;
        protected string componentID;
        protected string internalID;
        protected int hierarchyID;
        protected ResultFormat3 resultFormat;

        #endregion

        #region constructors

        public HierarchyLevelInfo()
        {
            // Both collections start non-null here and stay so unless a setter replaces them with
            // null.
            docXmlViewHierIDs = new XmlViewHierarchies();
            fieldIDs4Groupping = new ArrayList();
        }

        #endregion constructors

        #region public methods

        /// <summary>
        /// Copies the icon, foreign key column and type, level IDs, level type, repository and
        /// table names and archive unit into a new instance. Level, Repository, ParentRepository,
        /// ForeignKeyID, icon column, the other IDs, collections and ResultFormat keep constructor
        /// defaults, and because ForeignKeyID is not assigned the foreign key lookup never runs on
        /// the copy.
        /// </summary>
        public HierarchyLevelInfo Clone()
        {
            HierarchyLevelInfo hierarchyInfo = new HierarchyLevelInfo();
            hierarchyInfo.DefaultIcon = DefaultIcon;
            hierarchyInfo.ForeignKey = ForeignKey;
            hierarchyInfo.ForeignKeyDataType = ForeignKeyDataType;
            hierarchyInfo.LevelID = LevelID;
            hierarchyInfo.LevelType = LevelType;
            hierarchyInfo.ParentLevelID = ParentLevelID;
            hierarchyInfo.RepositoryID = RepositoryID;
            hierarchyInfo.RepositoryName = RepositoryName;
            hierarchyInfo.Owner = Owner;
            hierarchyInfo.TableName = TableName;
            hierarchyInfo.FullTableName = FullTableName;
            hierarchyInfo.ArchiveUnitID = ArchiveUnitID;
            hierarchyInfo.ArchiveUnitName = ArchiveUnitName;

            return hierarchyInfo;
        }
        #endregion methods

        #region private methods

        /// <summary>
        /// value is dereferenced at once, so it must be non-null. All fields are copied before the
        /// type check, so an unsupported object type throws ArgumentException after repository,
        /// names and primary keys have already been replaced.
        /// </summary>
        private void SetRepository(Repository value)
        {
            this.repositoryID = value.repositoryID;
            this.repository = value;
            this.primaryKeys = value.PrimaryKeys;
            this.repositoryName = value.repositoryName;
            this.owner = value.owner;
            this.tableName = value.tableName;
            this.fullTableName = value.fullTableName;

            // View object types map to the same level type as their base type, e.g. FolderView
            // gives LevelType.Folder.
            switch (value.repositoryObjectType)
            {
                case RepositoryObjectType.Folder:
                case RepositoryObjectType.FolderView:
                    this.levelType = LevelType.Folder;
                    break;
                case RepositoryObjectType.Document:
                case RepositoryObjectType.DocumentView:
                    this.levelType = LevelType.Document;
                    break;
                case RepositoryObjectType.ArchiveUnit:
                    this.levelType = LevelType.ArchiveUnit;
                    break;
                default:
                    throw new ArgumentException(string.Format("Unexpected repositoryObjectType {0} with Id={1}!", value.repositoryObjectType, value.ID));
            }

            // Folder levels skip this step, so archiveUnitID and archiveUnitName keep whatever
            // they held before, whether set through the properties or by an earlier repository.
            if (this.levelType == LevelType.Document
                || this.levelType == LevelType.ArchiveUnit)
            {
                archiveUnitID = value.archiveUnitID;
                this.archiveUnitName = value.archive;
            }
        }

        private void laodForeignKeyDataType()
        {
            // Returns without change while either repository is missing; this is the case when
            // XmlSerializer sets ForeignKeyID on a fresh instance, because both repositories are
            // XmlIgnore.
            if (this.repository == null
                || ParentRepository == null)
                return;

            RepositoryField foreignField = null;
            // A folder finds its link column by field ID in its own field list, e.g. ForeignKeyID
            // 42 picks the field whose RepositoryFieldID is 42; a document links through the
            // parent repository's first primary key instead.
            if ((this.repository.repositoryObjectType == RepositoryObjectType.Folder
                || this.repository.repositoryObjectType == RepositoryObjectType.FolderView))
            {
                foreignField = this.repository.repositoryFieldList.FirstOrDefault(field => field.RepositoryFieldID == ForeignKeyID);
            }
            else if (this.repository.repositoryObjectType == RepositoryObjectType.Document
                || this.repository.repositoryObjectType == RepositoryObjectType.DocumentView)
            {
                foreignField = ParentRepository.FirstPrimaryKey;
            }

            // Reached for any other object type, such as ArchiveUnit, and for a folder whose field
            // list has no field with that ID.
            if (foreignField == null)
                throw new ArgumentException(string.Format("Foreign field (ID={0}) was not found in hierarchyInfo (ID={1})!", ForeignKeyID, this.levelID));

            // These three values overwrite anything set earlier through ForeignKey or
            // ForeignKeyMaxLength.
            this.foreignKey = foreignField.ColumnName;
            this.foreignKeyDataType = foreignField.DataType;
            this.foreignKeyMaxLength = foreignField.DataLength;
        }

        #endregion private methods

        #region properties
        [XmlAttribute]
        public int Level
        {
            get { return level; }
            set { this.level = value; }
        }
        [XmlAttribute]
        public int LevelID
        {
            get { return this.levelID; }
            set { this.levelID = value; }
        }
        [XmlAttribute]
        public int ParentLevelID
        {
            get { return this.parentLevelID; }
            set { this.parentLevelID = value; }
        }
        [XmlAttribute]
        public int RepositoryID
        {
            get {return this.repositoryID; }
            set { this.repositoryID = value; }
        }
        
        /// <summary>
        /// Must be set, together with Repository, before ForeignKeyID is assigned; setting it later
        /// does not re-run the lookup.
        /// </summary>
        [XmlIgnore]
        public Repository ParentRepository { get; set; }

        [XmlAttribute]
        public string RepositoryName
        {
            get { return this.repositoryName; }
            set { this.repositoryName = value; }
        }
        [XmlIgnore]
        public string Owner 
        {
            get { return this.owner; }
            set { this.owner = value; }
        }
        [XmlIgnore]
        public string TableName
        {
            get { return this.tableName; }
            set { this.tableName = value; }
        }
        [XmlIgnore]
        public string FullTableName
        {
            get { return this.fullTableName; }
            set { this.fullTableName = value; }
        }

        [XmlIgnore]
        public Repository Repository
        {
            get{return this.repository;}
            // Replacing the repository does not re-run the foreign key lookup; assign ForeignKeyID
            // again afterwards to refresh the column, type and length.
            set{SetRepository(value);}
        }
        [XmlIgnore]
        public bool Recursive
        {
            get
            {   
                // Null-conditional access yields null when Repository or its field list is null,
                // and the next line turns that null into false.
                var returnValue = this.Repository?.repositoryFieldList?.Contains("REC_IS_RECURSIVE");

                return returnValue ?? default(bool);
            }
        }
        [XmlIgnore]
        public List<RepositoryField> PrimaryKeys
        {
            get { return this.primaryKeys; }
        }
        [XmlAttribute]
        public int ForeignKeyID
        {
            get { return this.foreignKeyID; }
            set 
            { 
                // The ID is stored before the lookup so the lookup can read it, and it stays
                // stored even if the lookup then throws ArgumentException.
                foreignKeyID = value;
                laodForeignKeyDataType();
            }
        }

        [XmlIgnore]
        public string ForeignKey
        {
            get { return this.foreignKey; }
            set { this.foreignKey = value; }
        }

        [XmlIgnore]
        public Nornenia.DB.DBAccess.FieldType ForeignKeyDataType
        {
            get { return foreignKeyDataType; }
            // Read-only from outside; Clone writes it through this setter, while the lookup writes
            // the field directly.
            private set { this.foreignKeyDataType = value; }
        }

        [XmlAttribute]
        public int ClassifiedColumnID
        {
            get { return this.classifiedColumnID; }
            set { this.classifiedColumnID = value; }
        }

        [XmlIgnore]
        public int ForeignKeyMaxLength
        {
            get { return this.foreignKeyMaxLength; }
            set { this.foreignKeyMaxLength = value; }
        }
        [XmlAttribute]
        public string DefaultIcon
        {
            get { return this.defaultIcon; }
            set { this.defaultIcon = value; }
        }
        [XmlAttribute]
        public string DefaultIconColName
        {
            get { return this.defaultIconColName; }
            set { this.defaultIconColName = value; }
        }
        [XmlAttribute]
        public LevelType LevelType
        {
             get { return this.levelType; }
            set { this.levelType = value; }
        }
        [XmlAttribute]
        public int ArchiveUnitID
        {
            get { return this.archiveUnitID; }
            set { this.archiveUnitID = value; }
        }

        [XmlAttribute]
        public string ArchiveUnitName
        {
            get { return this.archiveUnitName; }
            set { this.archiveUnitName = value; }
        }

        [XmlAttribute]
        public int DocXMLViewHierarchyID 
        {
            get { return this.docXMLViewHierarchyID; }
            set { this.docXMLViewHierarchyID = value; }
        }

        public XmlViewHierarchies DocXmlViewHierarchyIDs
        {
            get { return docXmlViewHierIDs; }
            set { docXmlViewHierIDs = value; }
        }
        
        [XmlAttribute]
        public string DocXmlSchemaMappingTbl
        {
            get { return docXmlSchemaMappingTbl; }
            set { docXmlSchemaMappingTbl = value; }
        }

        public ArrayList FieldIDs4Groupping 
        {
            get { return fieldIDs4Groupping; }
            set { fieldIDs4Groupping = value; }
        }

        [XmlAttribute]
        public Int32 MasterRepositoryID
        {
            get { return masterRepositoryID; }
            set { masterRepositoryID = value; }
        }

        [XmlAttribute]
        public string ComponentID
        {
            get { return componentID; }
            set { componentID = value; }
        }

        [XmlAttribute]
        public string InternalID
        {
            get { return internalID; }
            set { internalID = value; }
        }

        [XmlAttribute]
        public int HierarchyID
        {
            get { return hierarchyID; }
            set { hierarchyID = value; }
        }

        [XmlIgnore]
        public ResultFormat3 ResultFormat
        {
            get
            {
                // A null default is not cached, so every get retries GetDefaultResultFormat until
                // it returns a format.
                if (resultFormat == null)
                {
                    resultFormat = ResultFormat3.GetDefaultResultFormat(Repository);
                    if (resultFormat != null)
                    {
                        resultFormat.ComponentID = ComponentID;
                        // ComponentID is copied once, when the default is built, so later
                        // ComponentID changes do not reach a format already returned; RepositoryID
                        // on it is forced to 0.
                        resultFormat.RepositoryID = 0;
                    }
                }
                return resultFormat;
            }
            set { resultFormat = value; }
        }

        #endregion properties

        #region common procedures

        /// <summary>
        /// Builds a stored procedure command on the given connection; it declares parameters but
        /// assigns no values, so these must be filled before execution.
        /// </summary>
        static Nornenia.DB.DBAccess.NorneniaDBCommand GetGetViewHierarchiesStoredProcedureCommand(Nornenia.DB.DBAccess.NorneniaDBConnection connection)
        {
            Nornenia.DB.DBAccess.NorneniaDBCommand cmd;
            cmd = connection.CreateCommand();

            cmd.CommandType = CommandType.StoredProcedure;
            // Only MSSQL and Oracle get a CommandText; for any other database type it keeps the
            // command's default.
            if (wpcommon.ConfigurationFileManager.NorneniaDbType == Nornenia.DB.DatabaseType.MSSQL)
                cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "El_get_viewhierarchies";
            else if (Nornenia.DB.DatabaseTypeExtension.IsOracle(wpcommon.ConfigurationFileManager.NorneniaDbType))
            {
                cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "El_get_viewhierarchies";
                // On Oracle a cursor parameter named rs is added ahead of the two Int32 parameters
                // below.
                string cursor = cmd.AddParameterCursor("rs");
            }
            cmd.AddParameterInType("prmt_SB_HIERARCHY_ID", DbType.Int32);

            string prmt_returnStatus = cmd.AddParameterInType("prmt_returnStatus", DbType.Int32);
            return cmd;
        }

        #endregion common procedures
    }
    /// <summary>
    /// Column descriptor whose Append methods write select-list fragments; aliases are built by
    /// joining a prefix and ColumnName with no separator, so the LevelId-based overloads agree on
    /// names such as 3NAME.
    /// </summary>
    public class SQLFieldInfo
    {
        #region fields

        /// <summary>
        /// Null until the matching Is...Column getter first runs, after which it caches that
        /// comparison.
        /// </summary>
        private bool? isAclId;
        private bool? isMailboxId;
        string columnName;
        int index;
        bool tokenize;
        bool isWebDavColumn;
        bool isPrimaryKey;
        bool breadcrumbField;
        Nornenia.DB.DBAccess.FieldType dataType;
        int levelId = 0;

        #endregion fields

        #region public methods

        public SQLFieldInfo(string columnName, int index, bool tokenize, bool excludeGlobalSearch, bool breadcrumbField, bool isPrimaryKey, Nornenia.DB.DBAccess.FieldType dataType, int levelId, bool isWebDavColumn)
        {
            this.Index = index;
            this.Tokenize = tokenize;
            this.ExcludeGlobalSearch = excludeGlobalSearch;
            this.BreadcrumbField = breadcrumbField;
            this.IsPrimaryKey = isPrimaryKey;
            this.DataType = dataType;
            this.LevelId = levelId;
            this.IsWebDavColumn = isWebDavColumn;
            this.ColumnName = columnName;
        }

        #endregion public methods

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }
        public int Index
        {
            get{ return index;}
            set{ index = value;}
        }
        public bool Tokenize
        {
            get{ return tokenize;}
            set{ tokenize = value;}
        }

        public bool ExcludeGlobalSearch { get; set; }

        public bool IsWebDavColumn
        {
            get{ return isWebDavColumn;}
            set{ isWebDavColumn = value;}
        }
        public bool IsAclIdColumn
        {
            get
            {
                // Computed once and cached, so renaming the column later does not change the
                // answer; the match is exact and case-sensitive, e.g. acl_id gives false.
                if(!isAclId.HasValue)
                    isAclId = (this.ColumnName == "ACL_ID");
                return isAclId.GetValueOrDefault();
            }
        }
        public bool IsMailboxIdColumn
        {
            get
            {
                if (!isMailboxId.HasValue)
                    isMailboxId = (this.ColumnName == "MAILBOX_ID");
                return isMailboxId.GetValueOrDefault();
            }
        }
        public bool IsPrimaryKey
        {
            get { return isPrimaryKey; }
            set { isPrimaryKey = value; }
        }

        public bool BreadcrumbField
        {
            get { return breadcrumbField; }
            set { breadcrumbField = value; }
        }

        public Nornenia.DB.DBAccess.FieldType DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }
        public int LevelId
        {
            get { return levelId; }
            set { levelId = value; }
        }

        #region public methods
        /// <summary>
        /// Writes a space, the alias and the column with nothing between them, e.g. alias L1 and
        /// column NAME give " L1NAME".
        /// </summary>
        public void AppendCTEField(System.Text.StringBuilder sb, string tableAlias)
        {
            var returnValue = sb.Append(" ");
            sb.Append(tableAlias);
            returnValue = sb.Append(ColumnName);
        }

        /// <summary>
        /// Writes " 3NAME" for LevelId 3 and column NAME, the same alias produced by the LevelId
        /// overload of AppendLevelField and by AppendFieldAsNull.
        /// </summary>
        public void AppendCTEField(System.Text.StringBuilder sb)
        {
            sb.Append(" ");
            var returnValue = sb.Append(LevelId);
            sb.Append(ColumnName);
        }

        /// <summary>
        /// With isNull false, alias t, column ID and unaryOperator "-" this writes " - t.ID as
        /// tID"; with no operator it writes " t.ID as tID". isNull true replaces the column
        /// expression with NULL.
        /// </summary>
        public void AppendLevelField(System.Text.StringBuilder sb, string tableAlias, bool isNull = false, string unaryOperator = null)
        {
            if (isNull)
            {
                var returnValue = sb.Append(" NULL");
            }
            else
            {
                sb.Append(" ");

                if (!string.IsNullOrEmpty(unaryOperator))
                {
                    sb.Append(unaryOperator); sb.Append(" ");
                }

                sb.Append(tableAlias);
                var returnValue = sb.Append(".");
                sb.Append(ColumnName);

                var dmg = sb.Append(" as ");
            }
            var rv = sb.Append(tableAlias);
            sb.Append(ColumnName);
        }
        /// <summary>
        /// Same as the overload above except the alias prefix comes from fieldAlias, e.g. table t,
        /// field alias f, column ID give " t.ID as fID".
        /// </summary>
        public void AppendLevelField(System.Text.StringBuilder sb, string tableAlias, string fieldAlias, bool isNull = false, string unaryOperator = null)
        {
            if (isNull)
            {
                var returnValue = sb.Append(" NULL");
            }
            else
            {
                var returnValue = sb.Append(" ");

                if (!string.IsNullOrEmpty(unaryOperator))
                {
                    sb.Append(unaryOperator); sb.Append(" ");
                }

                returnValue = sb.Append(tableAlias);
                sb.Append(".");
                sb.Append(ColumnName);
                var dmg = sb.Append(" as ");
            }

            sb.Append(fieldAlias);
            sb.Append(ColumnName);
        }
        /// <summary>
        /// Uses LevelId as both table alias and alias prefix, e.g. LevelId 3 and column NAME give "
        /// 3.NAME as 3NAME".
        /// </summary>
        public void AppendLevelField(System.Text.StringBuilder sb)
        {
            sb.Append(" ");
            var returnValue = sb.Append(LevelId);
            sb.Append(".");
            sb.Append(ColumnName);

            sb.Append(" as ");
            returnValue = sb.Append(LevelId);
            sb.Append(ColumnName);
        }

        /// <summary>
        /// Gives a level without this column a placeholder under the same alias, e.g. " NULL as
        /// 3NAME" for LevelId 3.
        /// </summary>
        public void AppendFieldAsNull(System.Text.StringBuilder sb)
        {
            var returnValue = sb.Append(" NULL as ");
            sb.Append(LevelId);
            returnValue = sb.Append(ColumnName);
         }

        #endregion public methods
    }

    /// <summary>
    /// The typed indexer casts each element, and Add from ArrayList still accepts any object, so
    /// reading an element of another type throws InvalidCastException.
    /// </summary>
    [Serializable]
    public class HierarchyLevelInfoList : ArrayList
    {
        public HierarchyLevelInfo this[int index]
        {
            get { return (HierarchyLevelInfo)base[index]; }
            set { base[index] = value; }
        }
    }
}

using HierarchyCommon;
using Nornenia.API;
using Nornenia.API.Loader;
using Nornenia.Common;
using Nornenia.Common.Admin;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using Nornenia.Loader;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using wpcommon;

namespace HierarchyCommon
{
    [Serializable, DebuggerDisplay("repid={repositoryID} name={repositoryName}")]
    public partial class Repository : IComponent
	{
		#region Constructor, destructor & operators

		/// <summary>
		/// Starts with an empty field list and empty DDL lists, and ties the extended properties
		/// back to this repository so their error messages can name it.
		/// </summary>
		public Repository() {
			repositoryFieldList = new RepositoryFieldList();
			ExtendedProperty    = new ExtendedProp(this);
			TableDDLCommands    = new List<string>();
			TableRollbackDDLCommands = new List<string>();
		}

        [Serializable]
        public class ExtendedProp
        {
            #region Variables
            /// <summary>
            /// Extended Properties
            /// </summary>
            public RepExtendedPropertyList extendedProperties;
            private Repository repository;
            #endregion

            #region Constructors
            /// <summary>
            /// The constructor without parameters leaves the back reference null, so a parse error
            /// in one of the bool properties would fail while building its message.
            /// </summary>
            public ExtendedProp()
            {
                extendedProperties = new RepExtendedPropertyList();
            }

            public ExtendedProp(Repository repository)
                : this()
            {
                this.repository = repository;
            }
            #endregion

            /// <summary>
            /// Matches the stored value against value ignoring case. A missing key or a null value
            /// gives false.
            /// </summary>
            public bool IsExtendedProperySet(RepExtendedPropertyKeys key, string value)
			{
				if (extendedProperties.ContainsKey(key))
				{
					if (extendedProperties[key] != null)
					{
                        if (String.Equals(extendedProperties[key], value, StringComparison.InvariantCultureIgnoreCase))
						{
							return true;
						}
					}
				}

				return false;
			}

			/// <summary>
			/// A missing key or a null value both give an empty string, so callers cannot tell the
			/// two apart.
			/// </summary>
			public string GetExtendedPropery(RepExtendedPropertyKeys key)
			{
				if (extendedProperties.ContainsKey(key))
				{
					if (extendedProperties[key] != null)
					{
						return extendedProperties[key];
					}
				}

				return string.Empty;
			}

            public RepExtendedPropertyList GetExtendedProperies()
            {
                return extendedProperties;
            }

            public void SetExtendedProperies(RepExtendedPropertyList extendedProperties)
            {
                this.extendedProperties = extendedProperties;
            }

            /// <summary>
            /// This extended property defines whether to use the preprocessed group id in search queries or not.
            /// </summary>
            [XmlIgnore]
            public bool UseGroupIdInPreprocessedSearch
            {
                // Missing or empty gives false. Any text that Boolean.TryParse rejects, such as
                // "1" or "yes", throws instead of falling back to false.
                get
                {
                    string property = GetExtendedPropery(RepExtendedPropertyKeys.search_usepreprocessedgroupid);
                    if (string.IsNullOrEmpty(property))
                        return false;

                    bool val = false;
                    if (Boolean.TryParse(property, out val))
                        return val;
                    else
                        throw new ApplicationException(string.Format(Resources.Errors.GetString("InvalidExtProperty"), RepExtendedPropertyKeys.search_usepreprocessedgroupid, repository.repositoryName));
                }
            }

            [XmlIgnore]
            public bool UseExistInDocumentSubSelect
            {
                get
                {
                    string property = GetExtendedPropery(RepExtendedPropertyKeys.search_useexistindocsubselect);
                    if (string.IsNullOrEmpty(property))
                        return false;

                    bool val = false;
                    if (Boolean.TryParse(property, out val))
                        return val;
                    else
                        throw new ApplicationException(string.Format(Resources.Errors.GetString("InvalidExtProperty"), RepExtendedPropertyKeys.search_useexistindocsubselect, repository.repositoryName));
                }
            }

            [XmlIgnore]
            public string OracleHint
            {
                get
                {
                    // The same search_hint value serves both databases; only the current database
                    // type decides which of OracleHint and SQLHint returns it. The other one
                    // always returns empty.
                    if (ConfigurationFileManager.NorneniaDbType.IsOracle())
                        return GetExtendedPropery(RepExtendedPropertyKeys.search_hint);
                    else
                        return string.Empty;
                }
            }

            [XmlIgnore]
            public string SQLHint
            {
                get
                {
                    if (ConfigurationFileManager.NorneniaDbType == DatabaseType.SqlServer)
                        return GetExtendedPropery(RepExtendedPropertyKeys.search_hint);
                    else
                        return string.Empty;
                }
            }

            [XmlIgnore]
            public bool OverrideAncestorHint
            {
                get
                {
                    string property = GetExtendedPropery(RepExtendedPropertyKeys.search_overrideancestorhint);
                    if (string.IsNullOrEmpty(property))
                        return false;

                    bool val = false;
                    if (Boolean.TryParse(property, out val))
                        return val;
                    else
                        throw new ApplicationException(string.Format(Resources.Errors.GetString("InvalidExtProperty"), RepExtendedPropertyKeys.search_overrideancestorhint, repository.repositoryName));
                }
            }

            [XmlIgnore]
            public bool ShowCount
            {
                // Unlike the other flags, a missing or empty value means true here.
                get
                {
                    string property = GetExtendedPropery(RepExtendedPropertyKeys.showCount);
                    if (string.IsNullOrEmpty(property))
                        return true;

                    bool val = true;
                    if (Boolean.TryParse(property, out val))
                        return val;
                    else
                        throw new ApplicationException(string.Format(Resources.Errors.GetString("InvalidExtProperty"), RepExtendedPropertyKeys.showCount, repository.repositoryName));
                }
            }
        }

        #region Binary format version 0

        #region Attributes

        [XmlAttribute]
        public int repositoryID;

		private String RepositoryName;

		[XmlAttribute]
		public string archive;

		[XmlAttribute]
		public Int16 archiveID;

		[XmlAttribute]
		public string owner;

		[XmlAttribute]
		public string tableName;

		[XmlAttribute]
		public string tableDDL = string.Empty;

		[XmlAttribute]
		public string rollbackDDL = string.Empty;

		[XmlAttribute]
		public string descTableName;

		[XmlAttribute]
		public string contTableName;

		[XmlAttribute]
		public string conextTableName;

		[XmlAttribute]
		public string infoTableName;

		[XmlAttribute]
		public bool docCreatorIdColumnExists;

		[XmlAttribute]
		public string verDescTableName;

		[XmlAttribute]
		public string verContTableName;

		[XmlAttribute]
		public string verConextTableName;

		[XmlAttribute]
		public string description;
        #endregion

        private List<RepositoryField> primaryKeys;

        private bool? aclIdColumnExists;
        private bool? formatIdColumnExists;
        private bool? creatorIdColumnExists;
        private bool? deletedColumnExists;

        [XmlAttribute]
        public RepositoryObjectType repositoryObjectType;

        #region Public read-only properties

        [XmlAttribute]
        public int AncestorRepositoryId { get; set; }

        public List<RepositoryField> PrimaryKeys
        {
            get
            {
                // Filled once on first read and kept; fields marked as primary key after that are
                // not seen, because the list is not rebuilt.
                if (primaryKeys == null)
                {
                    primaryKeys = repositoryFieldList.FindAll(field => field.IsPrimaryKey).ToList();
                }
                return primaryKeys;
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the field list has no primary key.
        /// </summary>
        [XmlIgnore]
        public RepositoryField FirstPrimaryKey => PrimaryKeys[0];

        #endregion

        #region Public methods

        public string GetPrimaryKeySQLClause(NorneniaDBCommand cmd, List<NameValueEx> primaryKeyValues, string tableAlias)
        {
            string whereClause = "";
            // Counts keys so the first one gets no AND prefix; the counter is raised before use,
            // so the first key sees 1.
            int i = 0;

            foreach (NameValueEx primaryKey in primaryKeyValues)
            {
                i++;
                string fullFieldName = primaryKey.Name;
                // With a null or empty alias the bare column name is used.
                if (!string.IsNullOrEmpty(tableAlias))
                    fullFieldName = tableAlias + "." + fullFieldName;
                switch (primaryKey.DbType)
                {
                    // String keys also pass their declared length, so the parameter type matches
                    // the indexed column rather than a wider string type.
                    case DbType.String:
                    case DbType.AnsiString:
                    case DbType.StringFixedLength:
                    case DbType.AnsiStringFixedLength:
                        // needed for oracle to search with the index, because it treats the string comparison as N'abc'
                        whereClause += string.Format(" {0} {1} = {2}", (i == 1 ? string.Empty : "AND"), fullFieldName, cmd.AddParameterIn(primaryKey.Name, primaryKey.DbType, primaryKey.Value, primaryKey.DataLength));
                        break;
                    // Non-string keys are added without a length.
                    default:
                        whereClause += string.Format(" {0} {1} = {2}", (i == 1 ? string.Empty : "AND"), fullFieldName, cmd.AddParameterIn(primaryKey.Name, primaryKey.DbType, primaryKey.Value));
                        break;
                }
            }
            return whereClause;
        }


        #region Public properties

        /// <summary>
        /// Views share the suffix of their base kind. All other kinds get an empty suffix.
        /// </summary>
        public string GetNameSuffix()
        {
            if (repositoryObjectType == RepositoryObjectType.Document || repositoryObjectType == RepositoryObjectType.DocumentView)
            {
                return "_documents";
            }
            else if (repositoryObjectType == RepositoryObjectType.Folder || repositoryObjectType == RepositoryObjectType.FolderView)
            {
                return "_folders";
            }
            return string.Empty;
        }

        /// <summary>
        /// For the default tenant's default site the prefix is the system site name of the
        /// component. Otherwise it is the component ID in upper case, which throws if ComponentID
        /// is null.
        /// </summary>
        public string GetSiteTableNamePrefix()
        {
            SystemComponentId componentId = SystemComponentId.Unknown;
            if (SiteInfo.IsDefaultTenantDefaultSite(componentID, out componentId))
            {
                return Utilities.GetSystemSiteName(componentId).ToString();
            }
            else
            {
                return componentID.ToUpper();
            }
        }

        /// <summary>
        /// Only Folder, Document, LookupTable and ArchiveUnit have their own DTO type. View kinds
        /// and every other kind fall back to UnknownRepository.
        /// </summary>
        public RepositoryDTO AsRepositoryDTO()
		{
			switch (repositoryObjectType)
			{
				case RepositoryObjectType.Folder:
					return new FolderRepository(this);
				case RepositoryObjectType.Document:
					return new DocumentRepository(this);
				case RepositoryObjectType.LookupTable:
					return new LookupRepository(this);
				case RepositoryObjectType.ArchiveUnit:
					return new AURepository(this);
				default:
					return new UnknownRepository(this);
			}
		}

        /// <summary>
        /// Type codes are case-sensitive: an upper-case letter marks the table kind and the
        /// lower-case letter its view, for example "R" is Folder and "r" is FolderView. Null, empty
        /// or unknown codes give NotSet instead of throwing.
        /// </summary>
        public static RepositoryObjectType GetRepositoryObjTypeFromString(string repObjectType)
        {
            if (repObjectType != null)
            {
                switch (repObjectType)
                {
                    case "R":
                        return RepositoryObjectType.Folder;
                    case "r":
                        return RepositoryObjectType.FolderView;
                    case "D":
                        return RepositoryObjectType.Document;
                    case "d":
                        return RepositoryObjectType.DocumentView;
                    case "P":
                        return RepositoryObjectType.Pool;
                    case "F":
                        return RepositoryObjectType.FullText;
                    case "X":
                        return RepositoryObjectType.XMLFolder;
                    case "L":
                        return RepositoryObjectType.LookupTable;
                    case "N":
                        return RepositoryObjectType.XMLSchemaMapping;
                    case "U":
                        return RepositoryObjectType.ArchiveUnit;
                }
            }
            return RepositoryObjectType.NotSet;
        }

        /// <summary>
        /// This attribute contains the id of the component (ADM, SYS, HR, FIN, etc) to which this repository is assigned.
        /// </summary>
        [XmlAttribute]
        public string ComponentID
		{
			get { return componentID; }
			set { componentID = value; }
		}

        /// <summary>
        /// This is to be used by the internal product developers. Distinguishes objects delivered with the product from
        /// objects delivered by a tenant
        /// </summary>
        [XmlAttribute]
        public string InternalID
        {
            get { return internalID; }
            set { internalID = value; }
        }

        /// <summary>
        /// This public ID variable is used to serialize repositoryID through the 
        /// XmlAttributeOverrides.
        /// </summary>
        [XmlIgnore]
        public int ID
		{
			get { return repositoryID; }
			set { repositoryID = value; }
		}

        /// <summary>
        /// The components that are dependant on this repository.
        /// </summary>
        public DependentObjectList DependentObjects
        {
            get
            {
                // Created on first read so callers never get null; setting null puts it back to
                // that state.
                if (dependentObjects == null)
                {
                    dependentObjects = new DependentObjectList();
                }

                return dependentObjects;
            }
            set { dependentObjects = value; }
        }

        /// <summary>
        /// This method removes the dependency on this repository specifying
        /// the component which has the dependency on this repository.
        /// </summary>
        public bool RemoveDependency(IComponent component)
        {
            // Removes component from DependentObjects, which is created on first use if it was
            // null.
            return DependentObjectList.RemoveDependency(this.DependentObjects, component, this as IComponent);
        }

        [XmlAttribute]
        public bool IsView { get; set; }

        #region Full table name related

        /// <summary>
        /// This property returns the full internal name (including owner) of the table related to this repository.
        /// </summary>
        [XmlIgnore]
        public string fullTableName => owner + "." + tableName;

        /// <summary>
        /// This property returns the full internal name (including owner) of the description table related to this repository.
        /// </summary>
        [XmlIgnore]
        public string fullDescTableName => owner + "." + descTableName;

        /// <summary>
        /// This property returns the full internal name (including owner) of the content description table related to this repository.
        /// </summary>
        [XmlIgnore]
        public string fullContTableName => owner + "." + contTableName;

        /// <summary>
        /// This property returns the full internal name (including owner) of the content reference table related to this repository.
        /// </summary>
        [XmlIgnore]
        public string fullConextTableName => owner + "." + conextTableName;

        /// <summary>
        /// This property returns the full internal name (including owner) of the version description table related to this repository.
        /// </summary>
        [XmlIgnore]
        public string fullVerDescTableName => owner + "." + verDescTableName;

        /// <summary>
        /// This property returns the full internal name (including owner) of the version table related to this repository.
        /// </summary>
        [XmlIgnore]
        public string fullVerContTableName => owner + "." + verContTableName;

        /// <summary>
        /// This property returns the full internal name (including owner) of the version conext table related to this repository.
        /// </summary>
        [XmlIgnore]
        public string fullVerConextTableName => owner + "." + verConextTableName;

        [XmlIgnore]
        public List<String> TableDDLCommands { get; set; }

        [XmlIgnore]
        public List<String> TableRollbackDDLCommands { get; set; }

        /// <summary>
        /// Whether the table rollback DDL should be executed upon rollback.
        /// </summary>
        [XmlIgnore]
        public bool ExecuteTableRollbackDDL { get; set; }
        #endregion

        #endregion
        #endregion

        #region Binary format version 1
        /// <summary>
        /// Every repository belongs to an ArchiveUnit.
        /// Tha ID of ArchiveUnit.
        /// </summary>
        [XmlAttribute]
        public int archiveUnitID;

		[XmlAttribute]
		public string archiveUnitName;

		[XmlAttribute]
		public bool showClassification;

		/// <summary>
		/// This is the repository field list containing all the fields in this repository.
		/// </summary>
		public RepositoryFieldList repositoryFieldList;

		#endregion

		#region Binary format version 2
		/// <summary>
		/// This attribute defines the table type during table creation.
		/// </summary>
		[XmlAttribute]
		public int tableID;
		#endregion

		#region Binary format version 3
		/// <summary>
		/// This attribute defines the hierarchy id of the repository.
		/// If it changes the hierarchy of the repository changed and the subtype had to be changed.
		/// </summary>
		[XmlAttribute]
        public int classificationHierarchyID;

        private RepositorySecurityMode securityMode;

		[XmlAttribute]
        public string permissionTableName;

		[XmlAttribute]
		public int defaultACLID;
        #endregion

        #region Binary format version 4
        [XmlAttribute]
		public bool existIntegrityTrigger;
		#endregion

		#region Binary format version 5
		[XmlAttribute]
		public int masterRepositoryID;
		#endregion

		[XmlAttribute]
		public int tenantId;

        [XmlAttribute]
        public bool executeRollbackDDL;

		[XmlAttribute]
		public Int32	GUID;

        [XmlIgnore]
        public SearchBoxCommon.ResultFormat3 resultFormat;

        /// <summary>
        /// Identifiers if the table structure is exist, and will be enough in querying, updating
        /// </summary>
        private TableStructure repTableStructure = null;

        /// <summary>
        /// Identifiers if the table structure is exist, and will be enough in querying, updating
        /// </summary>
        private PreprocessedPermStructure preprocessedPermStructure = null;

        /// <summary>
		/// True, if the deleted column exists in the table
		/// </summary>
		private bool? hasDeletedColumn;

        public ExtendedProp ExtendedProperty;
        [XmlIgnore]
		public Nornenia.ComponentStatus Status { get; set; }
		#endregion

		#region IComponent members

		private List<String> permTableList    = new List<String>();
		private List<String> permTriggerList = new List<String>();
		private String aclForeignKey = String.Empty;
		private string internalID;
		private string componentID;
		private DependentObjectList dependentObjects;
		#endregion

		#endregion

		#region Methods and properties

		#region Public methods

		/// <summary>
		/// Reading the name runs it through LocalizationUtility with the current UI language
		/// (two-letter code) and the GUID, and passes the stored field by ref, so a read can
		/// overwrite the stored name with the caption for that language. Later reads in another
		/// language start from that value.
		/// </summary>
		[XmlAttribute]
		public string repositoryName
		{
			set
			{
				this.RepositoryName = value;
			}
			get
			{
		        // Refresh the repository name for publication by using the language identifier
				string culture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
				LocalizationUtility.GetCaption(culture, this.GUID, ref this.RepositoryName);
				return RepositoryName;
			}
		}

		/// <summary>
		/// This method returns a repository field given its alfanumeric identifier.
		/// It throws exception if the field was not found.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public RepositoryField GetField(string name)
		{
			// The match ignores case and uses the invariant culture. If several fields share a
			// name, the first one wins.
			RepositoryField fld = this.repositoryFieldList.FirstOrDefault(delegate (RepositoryField item) { return String.Equals(name, item.ColumnName, StringComparison.InvariantCultureIgnoreCase); });
			// Throws KeyNotFoundException, not null, when no column matches.
			if (fld == null)
				throw new System.Collections.Generic.KeyNotFoundException(String.Format(Nornenia.API.Resources.Labels.GetString("RepositoryXHasNoField"), this.repositoryName, name));

			return fld;
		}

		public override string ToString()
		{
			return string.Format(Nornenia.API.Resources.Labels.GetString("RepIDFormat"), repositoryName, repositoryID);
		}

		#region Public properties

		/// <summary>
		/// This public property sets whether the Deleted column exists or not.
		/// </summary>
		[XmlIgnore]
		public bool IsLogicalDeletePossible
		{
			get
			{
				// Worked out once from the field list and kept, like the other column flags below.
				if (hasDeletedColumn == null)
					hasDeletedColumn = repositoryFieldList.Contains(Nornenia.DB.Defaults.DELETED_COLUMN_NAME);
				return hasDeletedColumn.Value;
			}
		}

		/// <summary>
		/// Contains the COD_ACL fullname that must be tied.
		/// </summary>
		[XmlIgnore]
		public string ACLForeignKey
		{
			get { return aclForeignKey; }
			set { aclForeignKey = value; }
		}

        [XmlIgnore]
        public bool AclIdColumnExists
        {
            get
            {
                if (!aclIdColumnExists.HasValue)
                {
                    aclIdColumnExists = repositoryFieldList.Contains(Nornenia.DB.Defaults.ACL_ID_COLUMN_NAME);
                }
                return aclIdColumnExists.Value;
            }
        }

        [XmlIgnore]
        public bool FormatIdColumnExists
        {
            // Same lazy check as the other column flags, written as a single expression.
            get { return formatIdColumnExists ?? (formatIdColumnExists = repositoryFieldList.Contains(Nornenia.DB.Defaults.FORMAT_ID_COLUMN_NAME)).Value; }
        }

        [XmlIgnore]
        public bool CreatorIdColumnExists
        {
            get
            {
                if (!creatorIdColumnExists.HasValue)
                {
                    creatorIdColumnExists = repositoryFieldList.Contains(Nornenia.DB.Defaults.CREATOR_ID_COLUMN_NAME);
                }
                return creatorIdColumnExists.Value;
            }
        }

        [XmlIgnore]
        public bool DeletedColumnExists
        {
            get
            {
                if (!deletedColumnExists.HasValue)
                {
                    deletedColumnExists = repositoryFieldList.Contains(Nornenia.DB.Defaults.DELETED_COLUMN_NAME);
                }
                return deletedColumnExists.Value;
            }
        }

        /// <summary>
        /// Only folders and folder views have security rule tables; any other kind throws here. The
        /// name is owner + "." + site prefix + "_SECURITYRULES".
        /// </summary>
        [XmlIgnore]
        public string FullSecurityRuleTableName
        {
            get
            {
                if (repositoryObjectType == RepositoryObjectType.Folder || repositoryObjectType == RepositoryObjectType.FolderView)
                {
                    return this.owner + "." + GetSiteTableNamePrefix() + "_SECURITYRULES";
                }
                else
                {
                    throw new ApplicationException("FullSecurityRuleTableName exists only for Folder repositories. repid:" + repositoryID.ToString());
                }
            }
        }

        /// <summary>
        /// Same rule as FullSecurityRuleTableName, with the "_SECRCTDEFINITIONS" suffix. The error
        /// text names FullSecurityRuleTableName.
        /// </summary>
        [XmlIgnore]
        public string FullSecurityRuleDefinitionTableName
        {
            get
            {
                if (repositoryObjectType == RepositoryObjectType.Folder || repositoryObjectType == RepositoryObjectType.FolderView)
                {
                    return this.owner + "." + GetSiteTableNamePrefix() + "_SECRCTDEFINITIONS";

                }
                else
                {
                    throw new ApplicationException("FullSecurityRuleTableName exists only for Folder repositories. repid:" + repositoryID.ToString());
                }
            }
        }

        [XmlAttribute]
        public RepositorySecurityMode SecurityMode
        {
            get
            {
                return securityMode;
            }
            set
            {
                securityMode = value;
            }
        }

        public TableStructure RepTableStructure
        {
            get { return repTableStructure; }
            set { repTableStructure = value; }
        }

        [XmlIgnore]
        public List<String> PermTableList
        {
            get { return permTableList; }
            set { permTableList = value; }
        }

        [XmlIgnore]
        public List<String> PermTriggerList
        {
            get { return permTriggerList; }
            set { permTriggerList = value; }
        }

        public PreprocessedPermStructure PreprocessedPermStructure
        {
            get { return preprocessedPermStructure; }
            set { preprocessedPermStructure = value; }
        }

        #endregion
        #endregion
        #endregion
    }

}

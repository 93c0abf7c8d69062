/*
 * Represents one level of a hierarchy: its name, URI paths, join and search text fragments, and
 * its child folder and document levels, and exposes it as an IComponent. Levels are linked upward
 * through ParentLevel, and AncestorLevel walks that chain. FolderLevel and DocumentLevel reach
 * downward through the first entry of each child collection. Members marked XmlIgnore, including
 * the parent link and the join fragments, are left out by XmlSerializer, while LevelName, UriPath
 * and NamedUriPath are written as attributes.
 */
using HierarchyCommon;
using log4net;
using Nornenia.API.Loader;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace HierarchyModule
{
    [Serializable()]
    [DebuggerDisplay("levelName={levelName}, levelID={levelID}, repositoryName={repositoryName}")]
    public class HierarchyLevel : HierarchyLevelInfo, IComponent
    {
        #region class members
        private bool isInitialized;
        /// <summary>
        /// One logger is shared by all instances and named after this class, found by reflection on
        /// the declaring type.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Child levels that hold folder objects; FolderLevel reads the first one.
        /// </summary>
        private ObjectLevels objectLevels;
        /// <summary>
        /// Child levels that hold documents; DocumentLevel reads the first one.
        /// </summary>
        private DocumentLevels documentLevels;
        private string levelName;
        /// <summary>
        /// Join and search fragments kept as plain strings; every one except whereCondition starts
        /// out empty.
        /// </summary>
        private string tmpSearchTables;
        private string tmpSearchTablesPk;
        private string tmpSearchTablesFk;
        private string innerJoinTables;
        private string innerJoinCondition;
        private string whereCondition;
        private string leftOuterJoinTables;
        private string leftOuterJoinCondition;
        private string docInnerJoinTables;
        private string docInnerJoinCondition;
        private string uriPath;
        private string namedUriPath;
        private DependentObjectList dependentObjects;

        #endregion

        #region constructors...
        /// <summary>
        /// Creates empty child collections and sets the strings to "" rather than null, including
        /// base-class members. whereCondition, uriPath and namedUriPath are not set here and stay
        /// null.
        /// </summary>
        public HierarchyLevel()
        {
            objectLevels               = new ObjectLevels();
            documentLevels             = new DocumentLevels();
            docXmlViewHierIDs          = new XmlViewHierarchies();

            levelName            = "";
            repositoryName       = "";
            owner                = "";
            tableName            = "";
            fullTableName        = "";
            foreignKey           = "";

            tmpSearchTables      = "";
            tmpSearchTablesPk    = "";
            tmpSearchTablesFk    = "";
            innerJoinTables      = "";
            innerJoinCondition   = "";
            leftOuterJoinTables  = "";
            leftOuterJoinCondition = "";
            docInnerJoinTables   = "";
            docInnerJoinCondition= "";
            defaultIcon          = "";
            defaultIconColName   = "";
            archiveUnitName      = "";
            docXmlSchemaMappingTbl = "";
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the collections and empty strings exist
        /// before the identity values are assigned.
        /// </summary>
        public HierarchyLevel(int hierarchyId, HierarchyType hierarchyType, string componentId) : this()
        {
            HierarchyID = hierarchyId;
            HierarchyType = hierarchyType;
            ComponentID = componentId;
        }

        #endregion

        #region properties...
        public HierarchyType HierarchyType { get; set; }

        /// <summary>
        /// Alias of LevelID, kept out of XML output so the value does not appear under a second
        /// name.
        /// </summary>
        [XmlIgnore]
        public int ID
        {
            get { return LevelID; }
            set { LevelID = value; }
        }

        /// <summary>
        /// Created lazily, so the getter never returns null, even after null has been assigned
        /// through the setter.
        /// </summary>
        public DependentObjectList DependentObjects
        {
            get
            {
                if (dependentObjects == null)
                {
                    dependentObjects = new DependentObjectList();
                }

                return dependentObjects;
            }
            set
            {
                dependentObjects = value;
            }
        }

        /// <summary>
        /// Delegates to the static helper, passing this level's list, the component to drop and
        /// this level as owner. The getter is used, so the list is created if it was missing.
        /// </summary>
        public bool RemoveDependency(IComponent component)
        {
            return DependentObjectList.RemoveDependency(DependentObjects, component, this);
        }

        /// <summary>
        /// A level counts as the root only when its levelID is 0.
        /// </summary>
        public bool IsRoot => levelID == 0;

        /// <summary>
        /// Built from the level ID, so levelID 3 gives "PermissionSet3" and each level gets a
        /// distinct alias.
        /// </summary>
        public string PermissionTableAlias => "PermissionSet" + levelID.ToString();

        [XmlIgnore]
        public HierarchyLevel ParentLevel { get; set; }

        /// <summary>
        /// Starts at the parent, not at this level, and climbs until a level's RepositoryID equals
        /// this level's Repository.AncestorRepositoryId. Returns null when the chain ends without a
        /// match, including when there is no parent.
        /// </summary>
        [XmlIgnore]
        public HierarchyLevel AncestorLevel
        {
            get
            {
                var curParentLevel = ParentLevel;
                while (curParentLevel != null)
                {
                    if (curParentLevel.RepositoryID == Repository.AncestorRepositoryId)
                    {
                        //parent level's repository is ancestor
                        return curParentLevel;
                    }
                    curParentLevel = curParentLevel.ParentLevel;
                }
                return null;
            }
        }

        [XmlIgnore]
        [Obsolete("Work to do, wrong names are returned!")]
        public List<RepositoryField> ForeignKeys
        {
            get
            {
                // Without a parent an empty list is returned rather than null.
                if (ParentLevel == null)
                {
                    return new List<RepositoryField>();
                }
                return ParentLevel.Repository.PrimaryKeys;
            }
        }
        public ObjectLevels ObjectLevels
        {
            get { return objectLevels; }
            set { objectLevels = value; }
        }
        public DocumentLevels DocumentLevels
        {
            get { return documentLevels; }
            set { documentLevels = value; }
        }
        [XmlAttribute()]
        public string LevelName
        {
            get { return levelName; }
            set { levelName = value; }
        }
        [XmlIgnore]
        public string InnerJoinTables
        {
            get { return innerJoinTables; }
            set { innerJoinTables = value; }
        }

        [XmlIgnore]
        public string InnerJoinCondition
        {
            get { return innerJoinCondition; }
            set { innerJoinCondition = value; }
        }

        [XmlIgnore]
        public string WhereCondition
        {
            get { return whereCondition; }
            set { whereCondition = value; }
        }

        [XmlIgnore]
        public string LeftOuterJoinTables
        {
            get { return leftOuterJoinTables; }
            set { leftOuterJoinTables = value; }
        }

        [XmlIgnore]
        public string LeftOuterJoinCondition
        {
            get { return leftOuterJoinCondition; }
            set { leftOuterJoinCondition = value; }
        }

        [XmlIgnore]
        public string DocInnerJoinTables
        {
            get { return docInnerJoinTables; }
            set { docInnerJoinTables = value; }
        }

        [XmlIgnore]
        public string DocInnerJoinCondition
        {
            get { return docInnerJoinCondition; }
            set { docInnerJoinCondition = value; }
        }

        /// <summary>
        /// Checks for null because the setter may assign null to the collection.
        /// </summary>
        public bool HasFolderLevel => (objectLevels != null && objectLevels.Count >= 1);

        public bool HasDocumentLevel => (documentLevels != null && documentLevels.Count >= 1);

        /// <summary>
        /// Returns null when there are no object levels; otherwise returns the level held by the
        /// collection's first entry.
        /// </summary>
        public HierarchyLevel FolderLevel
        {
            get
            {
                if (!HasFolderLevel)
                {
                    return null;
                }
                var firstLevel = ObjectLevels.GetFirstLevel();
                return firstLevel.HierarchyLevel;
            }
        }

        /// <summary>
        /// Same pattern as FolderLevel, applied to the document levels.
        /// </summary>
        public HierarchyLevel DocumentLevel
        {
            get
            {
                if (!HasDocumentLevel)
                {
                    return null;
                }
                var firstLevel = documentLevels.GetFirstLevel();
                return firstLevel.HierarchyLevel;
            }
        }
        [XmlAttribute()]
        public string UriPath
        {
            get { return uriPath; }
            set { uriPath = value; }
        }

        [XmlAttribute]
        public string NamedUriPath
        {
            get { return namedUriPath; }
            set { namedUriPath = value; }
        }

        /// <summary>
        /// Explicit interface members that forward to the ComponentID and InternalID inherited from
        /// the base class.
        /// </summary>
        string IComponent.ComponentID
        {
            get { return ComponentID; }
            set { ComponentID = value; }
        }

        string IComponent.InternalID
        {
            get { return InternalID; }
            set { InternalID = value; }
        }

        #endregion
    }
}

#region Using

using System;
using System.Runtime.Serialization;

#endregion

namespace HierarchyCommon
{
    #region Enumeration

    /// <summary>
    /// The different types of hierarchies.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum HierarchyType
    {
        /// <summary>
        /// DataContract enum: renaming a member or changing a number breaks serialized data that
        /// already stores it.
        /// </summary>
        [EnumMember] NotSet = 0,
        [EnumMember] Standard = 1,
        [EnumMember] Classification = 2,
        [EnumMember] XML = 3,
        [EnumMember] AUView=4,
        [EnumMember] Share = 5,
        // Used by AccessControlModule; the numbers are this project's own.
        [EnumMember] Structure = 6,
        [EnumMember] DocumentStructure = 7,
        [EnumMember] ArchiveTreeStructure = 8,
        // Used by the docdesk module: hierarchies over file-system folders.
        [EnumMember] FileSystem = 9,
        // Used by HierarchyModule. Stored by name (HIERARCHYTYPE column);
        // NONE is the "not set" spelling and ARCHIVE/Archive name one type.
        [EnumMember] NONE = NotSet,
        [EnumMember] Folder = 10,
        [EnumMember] Workspace = 11,
        [EnumMember] Site = 12,
        [EnumMember] ARCHIVE = 13,
        [EnumMember] Archive = ARCHIVE,
        [EnumMember] ArchiveObject = 14,
        [EnumMember] COLLABORATION = 15,
        [EnumMember] DOCUMENT_FIRST = 16,
        [EnumMember] DispatcherLog = 17,
        [EnumMember] EmailDispatcherLog = 18,
        [EnumMember] INFO = 19,
        [EnumMember] List = 20,
        [EnumMember] LoadedFiles = 21,
        [EnumMember] LogArchive = 22,
        [EnumMember] MainDetail = 23,
        [EnumMember] RepStructConfigurableDoc = 24,
        [EnumMember] RepStructConfigurableFld = 25,
        [EnumMember] RepStructUnconfigurableDoc = 26,
        // Used by the search engine; the numbers are this project's own.
        [EnumMember] AU = 27,
        [EnumMember] Compound = 28,
        [EnumMember] Hierarchy = 29,
        [EnumMember] INFOSHAREHIERARCHY = 30,
        [EnumMember] IndexData = 31,
        [EnumMember] Link = 32,
        [EnumMember] SecureData = 33,
        [EnumMember] View = 34,
        [EnumMember] htFTS = 35,
        [EnumMember] multiLevelFolderStructure = 36,
        [EnumMember] store = 37,
        // Used by NorneniaWCF; the numbers are this project's own.
        // shared names the share hierarchy (Share).
        [EnumMember] shared = Share,
        [EnumMember] Global = 38,
        [EnumMember] User = 39,
        [EnumMember] process = 40,
        [EnumMember] COMMON_REPOSITORY = 41,
        [EnumMember] DOCUMENTFLOW_ACTIVE_OBJECTS = 42,
        [EnumMember] OUTGOING_MAILS = 43,
        // Used by UnifyWcf: DMS names the standard document hierarchy; the tenant
        // administration hierarchy has a number of its own.
        [EnumMember] DMS = Standard,
        [EnumMember] TenantAdministration = 44,
        // Used by VersionCleanUpJob: the test/live hierarchies and the area hierarchies
        // of a tenant; the numbers are this project's own.
        [EnumMember] TestLive = 45,
        [EnumMember] Area = 46
    }

    /// <summary>
    /// Level types that exist in a hierarchy.
    /// This type is overrided for the hierarchy
    /// directories used in my inboxes - because
    /// their hierarchies do not use the new
    /// directory view architecture and thus the
    /// LevelType must be overrided to Item instead
    /// of Folder.
    /// </summary>
    [Serializable]
    public enum LevelType
    {
        /// <summary>
        /// NotSet at zero lets a default-initialised value stay distinguishable from a real level.
        /// </summary>
        NotSet = 0,
        Item = 1,
        Folder = 2,
        Document = 3,
        ArchiveUnit = 4,
        // Used by AccessControlModule; the numbers are this project's own.
        DocumentLevel = 5,
        // Used by HierarchyModule. The level spellings name the types the
        // repository setter assigns (Folder, Document, ArchiveUnit); object levels are Item levels and
        // inner levels are document levels that hold further levels.
        FOLDER_LEVEL = Folder,
        FolderLevel = Folder,
        DOCUMENT_LEVEL = Document,
        InnerLevel = Document,
        ArchiveLevel = ArchiveUnit,
        OBJECT_LEVEL = Item,
        MasterData = 6,
        // Used by the search engine; the numbers are this project's own.
        None = NotSet,
        Object = Item,
        ltTreeElement = Folder,
        ltListElement = Document,
        Container = 7,
        TABLE = 8,
        SubItem = 9,
        RecordDescription = 10,
        FulltextRecord = 11
    }

    /// <summary>
    /// Defines the IP Nornenia area codes, which
    /// are specific to each modul.
    /// G - Generic modul
    /// P - Public modul
    /// E - Ekstra modul
    /// 
    /// The names should correspond with <ip:IPLevel /> tags in XML.
    /// </summary>
    public enum AreaCode
    {
        NotSet = 0,

        /// <summary>
        /// Single letters are matched by name against the IPLevel tags in XML, so they must not be
        /// renamed.
        /// </summary>
        G = 1,

        P = 2,

        E = 3,

        // Used by NorneniaWCF and RepositoryDB: area codes of the process server
        // and of the two customer installations that pick a template archive unit on import.
        PROCESS_SERVER = 4,
        Municipi = 5,
        Privodor = 6,
        // Used by NorneniaWCF: hierarchies of the service area.
        SERVICE = 7
    }

    /// <summary>
    /// Storage types for items.
    /// The naming corresponds to previous nornenia storage
    /// formats.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum RepositoryObjectType
    {
        /// <summary>
        /// Numbers are persisted through the data contract; append new storage types after
        /// ArchiveUnit.
        /// </summary>
        [EnumMember] NotSet = 0,
        [EnumMember] Folder = 1,
        [EnumMember] FolderView = 2,
        [EnumMember] Document = 3,
        [EnumMember] DocumentView = 4,
        [EnumMember] Pool = 5,
        [EnumMember] FullText = 6,
        [EnumMember] XMLFolder = 7,
        [EnumMember] XMLSchemaMapping = 8,
        [EnumMember] LookupTable = 9,
        [EnumMember] ArchiveUnit = 10,
        // Used by AccessControlModule; the numbers are this project's own.
        [EnumMember] DocumentType = 11,
        [EnumMember] FolderType = 12,
        [EnumMember] WorkFlowDocumentType = 13,
        [EnumMember] DocumentTemplateRepository = 14,
        [EnumMember] DescriptorRepository = 15,
        [EnumMember] DocumentDeskType = 16,
        [EnumMember] Description = 17,
        [EnumMember] Modell = 18,
        [EnumMember] rotDocument = 19,
        [EnumMember] rotDocToc = 20,
        [EnumMember] NORNENIA_Anchors = 21,
        [EnumMember] ARCHIVE = 22,
        [EnumMember] FOLDER = 23,
        // Used by RepositoryDB; the numbers are this project's own.
        // None and Unknown are the "not set" spellings and have the value of NotSet.
        [EnumMember] None = NotSet,
        [EnumMember] Unknown = NotSet,
        [EnumMember] UserView = 24,
        [EnumMember] LookupView = 25,
        [EnumMember] IndepTable = 26,
        [EnumMember] SPIDER = 27,
        [EnumMember] SYSTEMTABLE = 28,
        [EnumMember] TABLEWITHTABLETYPE = 29,
        [EnumMember] CompleteKeyUnitIsolation = 30,
        [EnumMember] Table = 31,
        [EnumMember] View = 32,
        [EnumMember] ViewGroup = 33,
        [EnumMember] CompleteKeyUnit = 34,
        [EnumMember] CoreTable = 35,
        [EnumMember] NorneniaRowUnit = 36,
        [EnumMember] TableBased = 37,
        [EnumMember] BulkDocument = 38,
        [EnumMember] Unmanaged = 39,
        [EnumMember] LocatorDefinition = 40,
        [EnumMember] RegistryDefinition = 41,
        // Used by the search box module; the numbers are this project's own.
        [EnumMember] LookupItem = 42,
        [EnumMember] File = 43,
        [EnumMember] FileInfo = 44,
        [EnumMember] Dokument = 45,
        [EnumMember] Smail = 46,
        // Used by the docdesk module: document repositories.
        [EnumMember] Docs = 47,
        // Used by HierarchyModule; the numbers are this project's own.
        [EnumMember] ArchiveObjectProcessDoc = 48,
        [EnumMember] ArchiveObjectTableDoc = 49,
        [EnumMember] ArchiveView = 50,
        [EnumMember] Category = 51,
        [EnumMember] Desktop = 52,
        [EnumMember] DocTemplate = 53,
        [EnumMember] DocTemplateFolder = 54,
        [EnumMember] DocTemplateTable = 55,
        [EnumMember] DocTemplateView = 56,
        [EnumMember] DocTemplatesChild = 57,
        [EnumMember] DocTemplatesParent = 58,
        [EnumMember] H12Document = 59,
        [EnumMember] Hierarchy = 60,
        [EnumMember] Individual = 61,
        [EnumMember] IndividualFromLink = 62,
        [EnumMember] Link = 63,
        [EnumMember] LinkCustom = 64,
        [EnumMember] LinkedDocument = 65,
        [EnumMember] MasterItem = 66,
        [EnumMember] ObjHierDocRef = 67,
        [EnumMember] ObjHierFolder = 68,
        [EnumMember] ObjHierView = 69,
        [EnumMember] ReportDocument = 70,
        [EnumMember] ReportSelection = 71,
        [EnumMember] RepositoryTable = 72,
        [EnumMember] RepositoryView = 73,
        // Used by the search engine; the numbers are this project's own.
        [EnumMember] ApplicationMenu = 74,
        [EnumMember] DocRepository = 75,
        [EnumMember] DocumentShortcut = 76,
        [EnumMember] EXTERNALREPOSITORY = 77,
        [EnumMember] INTERNALREPOSITORY = 78,
        [EnumMember] ImageRepository = 79,
        [EnumMember] LibraryDocument = 80,
        [EnumMember] Report = 81,
        [EnumMember] Search = 82,
        [EnumMember] Structure = 83,
        // Used by NorneniaWCF: the "Ix" names of the archive unit, document
        // and folder repositories, LookupRepository for LookupTable and Archive for ARCHIVE; the others are own numbers.
        [EnumMember] IxArchiveUnit = ArchiveUnit,
        [EnumMember] IxDocument = Document,
        [EnumMember] IxFolder = Folder,
        [EnumMember] LookupRepository = LookupTable,
        [EnumMember] Archive = ARCHIVE,
        [EnumMember] WorkFormShortCut = 84,
        [EnumMember] directoryDocument = 85
    }

    /// <summary>
    /// Specifies Result of compare between two corresponding columns in two tables.
    /// </summary>
    public enum ColumnComparisonStatus
    {
        /// <summary>
        /// No explicit values, so the order defines the numbers; insert new members at the end
        /// only.
        /// </summary>
        Identical,
        Changed,
        Missing,
        // Used by RepositoryDB: a column present only in the new table.
        Added
    }

    /// <summary>
    /// Typed enum for docsys fields, so that camelCased database names can be used in code and the rest of systems fields can have capital letters as usual.
    /// </summary>
    [Serializable]
    public enum FolderDocSystemFields
    {
        /// <summary>
        /// The nornenia sh a r e_ ID
        /// </summary>
        NORNENIA_SHARE_ID = 0,
        /// <summary>
        /// The doccreatorid
        /// </summary>
        DOCCREATORID = 1,
        /// <summary>
        /// The creato r_ ID
        /// </summary>
        CREATOR_ID = 2, // In the view, Creator_ID is an alias for DocCreatorID
        /// <summary>
        /// The ac l_ ID
        /// </summary>
        ACL_ID = 3,// In the view, acl_id is an alias for id
        /// <summary>
        /// The ac l_ asssignment type
        /// </summary>
        ACL_ASSIGNMENT_TYPE = 4,
        /// <summary>
        /// The deleted
        /// </summary>
        DELETED = 5,
        /// <summary>
        /// The linkid
        /// </summary>
        LINKID = 6,
        /// <summary>
        /// The name
        /// </summary>
        NAME = 7,// In the view, Name is an alias for DocLabel
        /// <summary>
        /// The sit e_ ID
        /// </summary>
        SITE_ID = 8,
        /// <summary>
        /// The webdavname
        /// </summary>
        WEBDAVNAME = 9,
        /// <summary>
        /// The mailbo x_ ID
        /// </summary>
        MAILBOX_ID = 10,
        /// <summary>
        /// The docfilesize
        /// </summary>
        DOCFILESIZE = 11,
        /// <summary>
        /// The paren t_ ID
        /// </summary>
        PARENT_ID = 12,
        /// <summary>
        /// The modifie d_ ID
        /// </summary>
        MODIFIED_ID = 13,// In the view, modified_ID is an alias for ModifiedID, which is DocModifierID
        /// <summary>
        /// The identifier
        /// </summary>
        ID = 14,
        /// <summary>
        /// The creationdate
        /// </summary>
        CREATIONDATE = 15,
        /// <summary>
        /// The modifieddate
        /// </summary>
        MODIFIEDDATE = 16
    }

    /// <summary>
    /// Represents the repositories different RepositorySecurityModes
    /// For example if a repository has the CalculateOnDemand Mode, 
    /// then the various hierarchies that work on the repository 
    /// may not necessarily work on the same mode as the repository.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum RepositorySecurityMode
    {
        /// <summary>
        /// Kept below zero so that zero stays DefaultPermTable and an unset mode can be detected
        /// apart from it.
        /// </summary>
        [EnumMember] Invalid = -2, //Must be negative, so Security-Mode 0 remains uninitialized
        [EnumMember] NotSet = -1, //Must be negative, so Security-Mode 0 remains uninitialized
        [EnumMember] DefaultPermTable = 0,
        [EnumMember] CustomPermTable = 1,
        [EnumMember] CalculateOnDemand = 2,
        [EnumMember] Preprocessed = 3,
        [EnumMember] Static = 4,
        [EnumMember] FullPermission = 5,
        [EnumMember] InheritedFromAncestor = 6,
        // Used by AccessControlModule; the numbers are this project's own.
        [EnumMember] PreProcessedPermissionTableMFR = 7,
        [EnumMember] SecurityModePreprocessed = 8,
        [EnumMember] DocumentManagerSecurity = 9,
        [EnumMember] RepositoryDefaultAcl = 10,
        [EnumMember] PreprocessedPermissions = 11,
        [EnumMember] InheritFromAncestor = 12,
        [EnumMember] CustomRepositoryPermission = 13,
        [EnumMember] Template_ACLs = 14,
        [EnumMember] SecurityModeXAcl = 15,
        [EnumMember] SecurityModeNone = 16,
        [EnumMember] SecurityModeInherit = 17,
        [EnumMember] NotSecure = 18,
        [EnumMember] DocumentManagerSecurityWithOptimization = 19,
        // Used by RepositoryDB; the numbers are this project's own.
        [EnumMember] CustomPerms1 = 20,
        [EnumMember] NoSecurity = 21,
        // Used by HierarchyModule; the numbers are this project's own.
        [EnumMember] ArchiveUnit = 22,
        [EnumMember] LowerModule = 23,
        [EnumMember] ProcessedPermTable = 24,
        [EnumMember] RepositorySecurityModeNone = 25,
        [EnumMember] RepositorySecurityModeTable = 26,
        [EnumMember] RootFieldOnly = 27,
        [EnumMember] SecuredByPermTable = 28,
        // Used by the search engine; the numbers are this project's own.
        [EnumMember] ACLColumn = 29,
        [EnumMember] Acl = 30,
        [EnumMember] AclRule = 31,
        [EnumMember] ActiveDirectory = 32,
        [EnumMember] AllMembersIsParticipant = 33,
        [EnumMember] Custom = 34,
        [EnumMember] CustomColumns = 35,
        [EnumMember] Custom_Preproc = 36,
        [EnumMember] Custom_Preproc_Only = 37,
        [EnumMember] Custom_Preproc_Retval = 38,
        [EnumMember] Dictionary = 39,
        [EnumMember] DocRepository = 40,
        [EnumMember] DocumentLevelAcl = 41,
        [EnumMember] External_Acl = 42,
        [EnumMember] FollowAncestor = 43,
        [EnumMember] Indexed = 44,
        [EnumMember] LoginGroupIdLinks = 45,
        [EnumMember] ModeElement = 46,
        [EnumMember] ModeElement2 = 47,
        [EnumMember] NONE = 48,
        [EnumMember] NoAccessControl = 49,
        [EnumMember] None = 50,
        [EnumMember] Normal = 51,
        [EnumMember] NorneniaAdvanced = 52,
        [EnumMember] NorneniaAdvancedWithBasicAclsOnLastLevel = 53,
        [EnumMember] NotSecured = 54,
        [EnumMember] ParentIndexed = 55,
        [EnumMember] Permission = 56,
        [EnumMember] Range = 57,
        [EnumMember] ReadAll = 58,
        [EnumMember] ReadWrite = 59,
        [EnumMember] RepositoryOwnership = 60,
        [EnumMember] RepositorySecurityACL = 61,
        [EnumMember] Rights = 62,
        [EnumMember] RightsEx = 63,
        [EnumMember] SingleACL = 64,
        [EnumMember] SingleACL_User = 65,
        [EnumMember] TableDependent = 66,
        [EnumMember] UserIsAuthor = 67,
        [EnumMember] WseBasic = 68,
        [EnumMember] custom = 69,
        [EnumMember] granularity = 70,
        [EnumMember] hide = 71,
        [EnumMember] readonly_ = 72,
        // Used by NorneniaWCF; the number is this project's own.
        [EnumMember] EnforceStrictRepositorySecurity = 73
    }

    ///<summary>
    /// Indicates how the webDAV column should be computed when syncing a folder with a document repository/GSR
    ///</summary>
    public enum ImportAction
    {
        /// <summary>
        /// Numbers follow declaration order starting at NotSet = 0; reordering changes stored
        /// meanings.
        /// </summary>
        NotSet,
        ///<summary>
        /// Webdav column has just been created
        /// </summary>
        Create,
        ///<summary>
        ///webdav column has been modified
        /// </summary>
        Modify,
        ///<summary>
        ///Row has been Deleted Flag
        /// </summary>
        DeleteGSR
    }

    #endregion
}

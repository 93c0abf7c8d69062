#region Using

using System;
using Nornenia.DB;
using Resources;
using workplace.AccessControlCommon;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

#endregion

namespace workplace.AccessControlCommon
{
    /// <summary>
    /// The AccessControlModul access rights, identifies modules that uses GSTAR-ACL
    /// for access control.
    /// </summary>
    [Serializable]
    [SuppressMessage( "ReSharper", "InconsistentNaming" )]
    public enum Nornenia4Module
    {
        /// <summary>
        /// Numbers identify modules in stored ACL data; keep them unchanged.
        /// </summary>
        SearchBox = 0,
        ResultBox = 1,
        TaskModule = 2,
        Hierarchy = 3,
        AccessControl = 4,
        UserModule = 5
    }


    /// <summary>
    /// data type for search users
    /// </summary>
    [DataContract]
    [Flags]
    [SuppressMessage( "ReSharper", "InconsistentNaming" )]
    public enum SearchUserType
    {
        /// <summary>
        /// Flag values leave bits 2 to 8 unused, so they can be combined with other members freely.
        /// </summary>
        [EnumMember]
        User = 1,
        [EnumMember]
        PublicGroup = 16,
        [EnumMember]
        PrivateGroup = 32,
        [EnumMember]
        PredefinedGroup = 64,
        /// <summary>
        /// AnyGroup is 112, the three group flags together; Any at 255 also covers User and unused
        /// bits.
        /// </summary>
        [EnumMember]
        AnyGroup = PublicGroup | PrivateGroup | PredefinedGroup,
        [EnumMember]
        Any = 255,
        // Members below, used by the user module's user and group search; they use the free bits 2 to 8.
        [EnumMember]
        TenantGroup = 2,
        [EnumMember]
        MyGroup = 4,
        [EnumMember]
        DelegatedGroup = 8,
        /// <summary>Users and every group kind the list query knows.</summary>
        [EnumMember]
        SearchAlways = User | TenantGroup | MyGroup | DelegatedGroup,
        [EnumMember]
        All = Any
    }

    /// <summary>
    /// Specifies the GST-AR Security Model 2.1.
    /// </summary>
    [Serializable]
    public enum AclType
    {
        /// <summary>
        /// Object at zero is the default ACL kind.
        /// </summary>
        Object = 0,
        Module = 1,
        RepositoryField = 2,
        Pool = 3,
        // Used by AccessControlModule; the numbers are this project's own.
        ACL_TYPE_NORMAL = 4,
        FOLDER_ACL = 5,
        DOCUMENT_ACL = 6,
        AclTypeSystem = 7
    }


    #region AclObject Enum

    /// <summary>
    /// Values are persisted; FolderAcl, ReposistoryFieldAcl and ActionMenuAcl pass Folder,
    /// RepositoryField and ActionMenu to their base.
    /// </summary>
    [Serializable]
    [DataContract]
    [SuppressMessage( "ReSharper", "InconsistentNaming" )]
    public enum AclObjectType
    {
        [EnumMember]
        NotSet = 0,
        [EnumMember]
        Folder = 1,
        [EnumMember]
        Document = 2,
        [EnumMember]
        Content = 3,
        [EnumMember]
        Annotation = 4,
        [EnumMember]
        Pool = 5,
        [EnumMember]
        RepositoryField = 6,
        [EnumMember]
        ActionMenu = 7,
        // Members below, used by AccessControlModule and NorneniaWCF; the numbers are this project's own.
        [EnumMember]
        aclObjInboxItem = 8,
        [EnumMember]
        aclObjOutboxItem = 9,
        [EnumMember]
        aclObjScratchItem = 10,
        [EnumMember]
        aclObjArchiveItem = 11,
        [EnumMember]
        SECURIY_RULE = 12,
        [EnumMember]
        SECURIY_RULE_WITH_USERS = 13,
        [EnumMember]
        SecurityRuleGenerated = 14,
        [EnumMember]
        StorageFolder = 15
    }

    #endregion

    #region AclAssignmentType Enum

    /// <summary>
    /// Standard at zero is the default assignment when none is recorded.
    /// </summary>
    [Serializable]
    [DataContract]
    [SuppressMessage( "ReSharper", "InconsistentNaming" )]
    public enum AclAssignmentType
    {
        [EnumMember]
        Standard = 0,
        [EnumMember]
        ItemRule = 1,
        [EnumMember]
        FormatRule = 2,
        [EnumMember]
        Explicit = 3,
        // Members below, used by AccessControlModule and NorneniaWCF; the numbers are this project's own.
        [EnumMember]
        None = -1,
        [EnumMember]
        Unknown = -2,
        [EnumMember]
        Inherit = 4,
        [EnumMember]
        Direct = 5,
        [EnumMember]
        User = 6,
        [EnumMember]
        Normal = 7,
        [EnumMember]
        SemiManual = 8,
        [EnumMember]
        Default = 9
    }

    #endregion
}

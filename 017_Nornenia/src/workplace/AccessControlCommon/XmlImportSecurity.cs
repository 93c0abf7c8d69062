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
        Any = 255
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
        Pool = 3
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
        ActionMenu = 7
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
        Explicit = 3
    }

    #endregion
}

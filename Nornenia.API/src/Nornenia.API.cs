/*
 * Data contracts describing users, groups, the parent-group links between them, principal search
 * requests and results, a default archive unit, and directory sync job settings. They are used
 * with the DataContractSerializer and contain no behaviour: every member is a plain field or a
 * property that reads and writes its backing field. The tenant detail and search result classes
 * nest the reference classes in lists, and GroupInfo nests itself through GroupMembers. Each
 * DataMember's EmitDefaultValue setting decides whether null, zero or false values appear on the
 * wire. The wire element order comes from the serializer's default alphabetical ordering, not from
 * declaration order, so reordering members in source does not change the payload.
 */
namespace Nornenia.API
{
    using Nornenia.Archive.API;
    
    
    /// <summary>
    /// Links one user to one parent group at a given MemberLevel; the nullable tenant ids let
    /// either side carry its own tenant. The debugger display falls back to TenantId when a side's
    /// tenant is null and shows "?" for a missing name: with UserName null, UserId 12, UserTenantId
    /// null, TenantId 5, ParentGroupName null, ParentGroupId 7, ParentGroupTenantId 3 and
    /// MemberLevel 1, it reads "User ?12/5, ParentGroup '?'7/3, Level 1".
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("User {UserName??\"?\"}{UserId}/{UserTenantId??TenantId}, ParentGroup \'{ParentGro" +
        "upName??\"?\"}\'{ParentGroupId}/{ParentGroupTenantId??TenantId}, Level {MemberLevel}" +
        "")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class UserGroupRef
    {
        
        private int TenantIdField;
        
        /// <summary>
        /// Null is the default here, so with EmitDefaultValue=false a null value is left out of the
        /// payload and reads back as null.
        /// </summary>
        private System.Nullable<int> UserTenantIdField;
        
        private int UserIdField;
        
        private string UserNameField;
        
        private System.Nullable<int> ParentGroupTenantIdField;
        
        private int ParentGroupIdField;
        
        private string ParentGroupNameField;
        
        private int MemberLevelField;
        
        /// <summary>
        /// With EmitDefaultValue=false a TenantId of 0 is not written, and IsRequired=false lets
        /// the reader accept the missing element, leaving the field at 0, so 0 survives a round
        /// trip without being sent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public int TenantId
        {
            get
            {
                return this.TenantIdField;
            }
            set
            {
                this.TenantIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public System.Nullable<int> UserTenantId
        {
            get
            {
                return this.UserTenantIdField;
            }
            set
            {
                this.UserTenantIdField = value;
            }
        }
        
        /// <summary>
        /// A UserId of 0 is omitted on the wire like every other default value in this class; a
        /// receiver cannot tell a sent 0 from an absent id.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public int UserId
        {
            get
            {
                return this.UserIdField;
            }
            set
            {
                this.UserIdField = value;
            }
        }
        
        /// <summary>
        /// A null UserName is omitted; an empty string is not the default, so it is written and
        /// read back as an empty string.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public string UserName
        {
            get
            {
                return this.UserNameField;
            }
            set
            {
                this.UserNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public System.Nullable<int> ParentGroupTenantId
        {
            get
            {
                return this.ParentGroupTenantIdField;
            }
            set
            {
                this.ParentGroupTenantIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public int ParentGroupId
        {
            get
            {
                return this.ParentGroupIdField;
            }
            set
            {
                this.ParentGroupIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public string ParentGroupName
        {
            get
            {
                return this.ParentGroupNameField;
            }
            set
            {
                this.ParentGroupNameField = value;
            }
        }
        
        /// <summary>
        /// A MemberLevel of 0 is omitted and reads back as 0; the class places no range on the
        /// value.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public int MemberLevel
        {
            get
            {
                return this.MemberLevelField;
            }
            set
            {
                this.MemberLevelField = value;
            }
        }
    }
    
    /// <summary>
    /// Pairs a list of principals with the user-to-group links among them. Both lists may be null,
    /// since null lists are not written and nothing creates them; the debugger display then shows
    /// an empty count through the null-conditional operator.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("Users {Users?.Count}, Refs {References?.Count}")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class TenantUserDetails
    {
        
        private System.Collections.Generic.List<PrincipalInfo> UsersField;
        
        private System.Collections.Generic.List<UserGroupRef> ReferencesField;
        
        /// <summary>
        /// The explicit Name pins the wire name to "Users", so renaming the property in code does
        /// not change the payload.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false, Name="Users")]
        public System.Collections.Generic.List<PrincipalInfo> Users
        {
            get
            {
                return this.UsersField;
            }
            set
            {
                this.UsersField = value;
            }
        }
        
        /// <summary>
        /// The wire name is pinned to "References" here; PrincipalSearchResult uses the names
        /// UserReferences and GroupReferences for the same kinds of links.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false, Name="References")]
        public System.Collections.Generic.List<UserGroupRef> References
        {
            get
            {
                return this.ReferencesField;
            }
            set
            {
                this.ReferencesField = value;
            }
        }
    }
    
    /// <summary>
    /// Describes one group with its nested member groups and member users. No DataMember sets
    /// EmitDefaultValue, so every member, including null strings, null lists and zero ids, is
    /// written on each serialization. The debugger display joins the parts without separators:
    /// DisplayName "Sales", Id 4 and TenantId 2 show as "Group Sales4/2".
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("Group {DisplayName}{Id}/{TenantId}")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class GroupInfo
    {
        
        private int IdField;
        
        private string NameField;
        
        private string DisplayNameField;
        
        private string EMailField;
        
        private int OwnerField;
        
        private System.Collections.Generic.List<GroupInfo> GroupMembersField;
        
        private System.Collections.Generic.List<UserInfo> UserMembersField;
        
        private string DescriptionField;
        
        private string GroupGuidField;
        
        private UserDeletionState DeletedField;
        
        private int MemberLevelField;
        
        private int TenantIdField;
        
        /// <summary>
        /// The DataContractSerializer does not run constructors when it reads an object, so any
        /// defaults placed in this constructor would not apply to deserialized instances.
        /// </summary>
        public GroupInfo()
        {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id
        {
            get
            {
                return this.IdField;
            }
            set
            {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return this.NameField;
            }
            set
            {
                this.NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DisplayName
        {
            get
            {
                return this.DisplayNameField;
            }
            set
            {
                this.DisplayNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EMail
        {
            get
            {
                return this.EMailField;
            }
            set
            {
                this.EMailField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Owner
        {
            get
            {
                return this.OwnerField;
            }
            set
            {
                this.OwnerField = value;
            }
        }
        
        /// <summary>
        /// Each nested GroupInfo is written in full, with its own member lists, so the payload
        /// grows with the depth of nesting.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<GroupInfo> GroupMembers
        {
            get
            {
                return this.GroupMembersField;
            }
            set
            {
                this.GroupMembersField = value;
            }
        }
        
        /// <summary>
        /// Holds member users as UserInfo objects; a null list is written as a nil element rather
        /// than omitted.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<UserInfo> UserMembers
        {
            get
            {
                return this.UserMembersField;
            }
            set
            {
                this.UserMembersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description
        {
            get
            {
                return this.DescriptionField;
            }
            set
            {
                this.DescriptionField = value;
            }
        }
        
        /// <summary>
        /// Carried as a string, so the class itself does not check that the value is a valid GUID.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GroupGuid
        {
            get
            {
                return this.GroupGuidField;
            }
            set
            {
                this.GroupGuidField = value;
            }
        }
        
        /// <summary>
        /// Deletion state of the group, using the same UserDeletionState type that
        /// PrincipalSearchOptions.DeletedStates filters on.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public UserDeletionState Deleted
        {
            get
            {
                return this.DeletedField;
            }
            set
            {
                this.DeletedField = value;
            }
        }
        
        /// <summary>
        /// Unlike the reference classes, a MemberLevel of 0 is written here because this member
        /// keeps the default EmitDefaultValue.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MemberLevel
        {
            get
            {
                return this.MemberLevelField;
            }
            set
            {
                this.MemberLevelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TenantId
        {
            get
            {
                return this.TenantIdField;
            }
            set
            {
                this.TenantIdField = value;
            }
        }
    }
    
    /// <summary>
    /// Group-to-parent-group link with the same shape as UserGroupRef, a group taking the place of
    /// the user. The debugger display uses the same tenant fallback but puts no quotes around the
    /// parent name: GroupName null, GroupId 9, GroupTenantId null, TenantId 5, ParentGroupName
    /// "Admins", ParentGroupId 2, ParentGroupTenantId null and MemberLevel 2 show as "Group ?9/5,
    /// ParentGroup Admins2/5, Level 2".
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("Group {GroupName??\"?\"}{GroupId}/{GroupTenantId??TenantId}, ParentGroup {Paren" +
        "tGroupName??\"?\"}{ParentGroupId}/{ParentGroupTenantId??TenantId}, Level {MemberLevel" +
        "}")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class GroupGroupRef
    {
        
        private int TenantIdField;
        
        private System.Nullable<int> GroupTenantIdField;
        
        private int GroupIdField;
        
        private string GroupNameField;
        
        private System.Nullable<int> ParentGroupTenantIdField;
        
        private int ParentGroupIdField;
        
        private string ParentGroupNameField;
        
        private int MemberLevelField;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public int TenantId
        {
            get
            {
                return this.TenantIdField;
            }
            set
            {
                this.TenantIdField = value;
            }
        }
        
        /// <summary>
        /// Null when the group shares TenantId, if the debugger fallback is followed; null is
        /// omitted on the wire.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public System.Nullable<int> GroupTenantId
        {
            get
            {
                return this.GroupTenantIdField;
            }
            set
            {
                this.GroupTenantIdField = value;
            }
        }
        
        /// <summary>
        /// A GroupId of 0 is omitted and reads back as 0, so 0 cannot be told apart from an unset
        /// id.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public int GroupId
        {
            get
            {
                return this.GroupIdField;
            }
            set
            {
                this.GroupIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public string GroupName
        {
            get
            {
                return this.GroupNameField;
            }
            set
            {
                this.GroupNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public System.Nullable<int> ParentGroupTenantId
        {
            get
            {
                return this.ParentGroupTenantIdField;
            }
            set
            {
                this.ParentGroupTenantIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public int ParentGroupId
        {
            get
            {
                return this.ParentGroupIdField;
            }
            set
            {
                this.ParentGroupIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public string ParentGroupName
        {
            get
            {
                return this.ParentGroupNameField;
            }
            set
            {
                this.ParentGroupNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public int MemberLevel
        {
            get
            {
                return this.MemberLevelField;
            }
            set
            {
                this.MemberLevelField = value;
            }
        }
    }
    
    /// <summary>
    /// Group counterpart of TenantUserDetails: a list of group principals and the group-to-group
    /// links between them, both omitted when null.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("Groups {Groups?.Count}, Refs {References?.Count}")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class TenantGroupDetails
    {
        
        private System.Collections.Generic.List<PrincipalInfo> GroupsField;
        
        private System.Collections.Generic.List<GroupGroupRef> ReferencesField;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false, Name="Groups")]
        public System.Collections.Generic.List<PrincipalInfo> Groups
        {
            get
            {
                return this.GroupsField;
            }
            set
            {
                this.GroupsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false, Name="References")]
        public System.Collections.Generic.List<GroupGroupRef> References
        {
            get
            {
                return this.ReferencesField;
            }
            set
            {
                this.ReferencesField = value;
            }
        }
    }
    
    /// <summary>
    /// Request options for a principal search; the class only carries values, and how they are
    /// applied is left to the receiving code.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("PrincipalSearchOptions SearchCriteria {SearchCriteria}}")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class PrincipalSearchOptions
    {
        
        /// <summary>
        /// A null SearchCriteria is omitted; an empty string is written.
        /// </summary>
        private string SearchCriteriaField;
        
        private bool IncludeReferencesField;
        
        private bool IncludeUsersField;
        
        private bool IncludeGroupsField;
        
        private bool IncludeCustomFieldsField;
        
        private UserDeletionState[] DeletedStatesField;
        
        private int[] IDsField;
        
        private System.Nullable<System.DateTime> IncludeAfterField;
        
        private bool IncludeExternalInfoField;
        
        public PrincipalSearchOptions()
        {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public string SearchCriteria
        {
            get
            {
                return this.SearchCriteriaField;
            }
            set
            {
                this.SearchCriteriaField = value;
            }
        }
        
        /// <summary>
        /// The four Include flags keep the default EmitDefaultValue, so false is still written on
        /// the wire and a reader receives an explicit false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=false)]
        public bool IncludeReferences
        {
            get
            {
                return this.IncludeReferencesField;
            }
            set
            {
                this.IncludeReferencesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=false)]
        public bool IncludeUsers
        {
            get
            {
                return this.IncludeUsersField;
            }
            set
            {
                this.IncludeUsersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=false)]
        public bool IncludeGroups
        {
            get
            {
                return this.IncludeGroupsField;
            }
            set
            {
                this.IncludeGroupsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=false)]
        public bool IncludeCustomFields
        {
            get
            {
                return this.IncludeCustomFieldsField;
            }
            set
            {
                this.IncludeCustomFieldsField = value;
            }
        }
        
        /// <summary>
        /// A null array is omitted, but an empty array is not the default and is written as an
        /// empty element, so a receiver can tell "no filter given" from "empty filter".
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public UserDeletionState[] DeletedStates
        {
            get
            {
                return this.DeletedStatesField;
            }
            set
            {
                this.DeletedStatesField = value;
            }
        }
        
        /// <summary>
        /// Same null-versus-empty rule as DeletedStates applies to this array of ids.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public int[] IDs
        {
            get
            {
                return this.IDsField;
            }
            set
            {
                this.IDsField = value;
            }
        }
        
        /// <summary>
        /// A null value is omitted; a set DateTime is written with its Kind as the serializer
        /// records it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public System.Nullable<System.DateTime> IncludeAfter
        {
            get
            {
                return this.IncludeAfterField;
            }
            set
            {
                this.IncludeAfterField = value;
            }
        }
        
        /// <summary>
        /// Unlike the other flags, this one has EmitDefaultValue=false, so false is not written and
        /// reads back as false through the default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public bool IncludeExternalInfo
        {
            get
            {
                return this.IncludeExternalInfoField;
            }
            set
            {
                this.IncludeExternalInfoField = value;
            }
        }
    }
    
    /// <summary>
    /// Search response holding found users and groups as detail objects plus the user and group
    /// links. Each list is omitted when null, so a receiver should expect null as well as empty
    /// lists.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("Groups {Groups?.Count}, Users {Users?.Count}")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class PrincipalSearchResult
    {
        
        private System.Collections.Generic.List<UserDetails> UsersField;
        
        private System.Collections.Generic.List<GroupDetails> GroupsField;
        
        private System.Collections.Generic.List<UserGroupRef> UserReferencesField;
        
        private System.Collections.Generic.List<GroupGroupRef> GroupReferencesField;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public System.Collections.Generic.List<UserDetails> Users
        {
            get
            {
                return this.UsersField;
            }
            set
            {
                this.UsersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public System.Collections.Generic.List<GroupDetails> Groups
        {
            get
            {
                return this.GroupsField;
            }
            set
            {
                this.GroupsField = value;
            }
        }
        
        /// <summary>
        /// Carries the same UserGroupRef links as TenantUserDetails.References but under the wire
        /// name UserReferences.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public System.Collections.Generic.List<UserGroupRef> UserReferences
        {
            get
            {
                return this.UserReferencesField;
            }
            set
            {
                this.UserReferencesField = value;
            }
        }
        
        /// <summary>
        /// Carries GroupGroupRef links under the wire name GroupReferences.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public System.Collections.Generic.List<GroupGroupRef> GroupReferences
        {
            get
            {
                return this.GroupReferencesField;
            }
            set
            {
                this.GroupReferencesField = value;
            }
        }
    }
    
    /// <summary>
    /// Pairs an archive id with an optional archive unit id; both are short, so values are limited
    /// to -32768 through 32767.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class DefaultArchiveUnitInfo
    {
        
        private short ArchiveIdField;
        
        private System.Nullable<short> ArchiveUnitIdField;
        
        public DefaultArchiveUnitInfo()
        {
        }
        
        /// <summary>
        /// No EmitDefaultValue is set, so an ArchiveId of 0 is written.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public short ArchiveId
        {
            get
            {
                return this.ArchiveIdField;
            }
            set
            {
                this.ArchiveIdField = value;
            }
        }
        
        /// <summary>
        /// A null ArchiveUnitId is written as a nil element rather than left out, because
        /// EmitDefaultValue keeps its default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<short> ArchiveUnitId
        {
            get
            {
                return this.ArchiveUnitIdField;
            }
            set
            {
                this.ArchiveUnitIdField = value;
            }
        }
    }
    
    /// <summary>
    /// Settings for a directory sync job, mixing public fields and properties; the
    /// DataContractSerializer treats both kinds of DataMember alike. None of the members set
    /// EmitDefaultValue, so null strings, null arrays and false flags are all written.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class AdSyncJobSettings
    {
        
        /// <summary>
        /// The type AdSynchronizeSetting is used as given; its values and meaning are decided by
        /// its own declaration.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AdSynchronizeSetting SyncSetting;
        
        private string ImportIntoGroupField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool RunOnce;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Recursive;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ImportGroups;
        
        /// <summary>
        /// Public field serialized under its own name; renaming it changes the wire name because no
        /// Name is given.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TenantGroup;
        
        private string[] SyncGroupsMembersNameField;
        
        private System.Guid[] SyncGroupsMembersGuidField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeAllKnownGroups;
        
        public AdSyncJobSettings()
        {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ImportIntoGroup
        {
            get
            {
                return this.ImportIntoGroupField;
            }
            set
            {
                this.ImportIntoGroupField = value;
            }
        }
        
        /// <summary>
        /// Group names and group GUIDs are kept in two separate arrays; nothing in this class ties
        /// their lengths or order to each other.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] SyncGroupsMembersName
        {
            get
            {
                return this.SyncGroupsMembersNameField;
            }
            set
            {
                this.SyncGroupsMembersNameField = value;
            }
        }
        
        /// <summary>
        /// A null array is written as a nil element, and an empty array as an empty one.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid[] SyncGroupsMembersGuid
        {
            get
            {
                return this.SyncGroupsMembersGuidField;
            }
            set
            {
                this.SyncGroupsMembersGuidField = value;
            }
        }
    }
}

using Nornenia.API;
using Nornenia.API.Loader;
using Nornenia.Archive;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using Nornenia.DB.Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using wpcommon;

namespace workplace.AccessControlCommon
{
    /// <summary>
    /// This is an instance of a row of the ACL5_AuditInfo table.
    /// </summary>
    [Serializable]
    public class AclAuditInfo
    {
        public int userID;
        public int groupID;
        public int rightID;
        public int permission;

        public AclAuditInfo()
        {
        }

        public AclAuditInfo(int _userID, int _groupID, int _rightID, int _permission)
        {
            this.userID = _userID;
            this.groupID = _groupID;
            this.rightID = _rightID;
            this.permission = _permission;
        }
    }

    /// <summary>
    /// An ArrayList containing many AclAuditInfos objects.
    /// This is equal to many rows of the ACL5_AuditInfo table.
    /// </summary>
    [Serializable]
    public class AclAuditInfoList : ArrayList
    {
        public AclAuditInfoList()
        {
        }

        /// <summary>
        /// Hides the ArrayList indexer with a typed cast. Any non-AclAuditInfo element added
        /// through the base API throws InvalidCastException on read.
        /// </summary>
        public new AclAuditInfo this[int index]
        {
            get { return (AclAuditInfo)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Serializes the AclAuditInfoList object to a string.
        /// </summary>
        /// <param name="list">The object to serialize.</param>
        /// <returns>The serialized string.</returns>
        static public string serialize(AclAuditInfoList list)
        {
            //serialize
            StringWriter sw = new StringWriter();
            // Uses the runtime type of the list, so a null argument throws. A new XmlSerializer is
            // built on every call.
            XmlSerializer xmlSer = new XmlSerializer(list.GetType());
            xmlSer.Serialize(sw, list);
            String xml = sw.ToString();
            sw.Close();

            return xml;
        }
    }
    
    /// <summary>
    /// This is an instance of a row of the ACL5_ObjectType table.
    /// </summary>
    [Serializable]
    public class ObjectType
    {
        public ObjectType()
        {
        }

        public int objectTypeId; // primary key
        public string objectTypeDescription;
    }

    /// <summary>
    /// This is an instance of a row of the Core_Module table.
    /// </summary>
    [Serializable]
    public class Module
    {
        public Module()
        {
        }

        public int moduleId; // primary key
        public string moduleDescription;
    }

    /// <summary>
    /// The UserSettings contains some definitions which are neccessary for our taskbox:
    /// The user can use the open button or the finish button, but normally not both of them.
    /// That will be set, depending on the status model.
    /// So we have to enable these buttons for specific users.
    /// </summary>
    [Serializable]
    public class UserSettings
    {
        public UserSettings()
        {
        }

        public bool openTaskboxAllowed;
        public bool finishTaskboxAllowed;
    }

    /// <summary>
    /// Summary description for UserGroup that is the common class for a group and a user.
    /// This is equal to a row of the ACL5_UserGroup table.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("displayName={displayName} ID={ID}")]
    public partial class UserGroup : Nornenia.API.Loader.IComponent, IComparable
    {
        [XmlAttribute]
        public UserType userType; //0 = user, 1 = group

        private int _userGroupID;

        [XmlAttribute]
        public string userGroupDescription; // only for groups

        private string _userGroupName;
        private string _fullName;
        private string _displayName;

        [XmlAttribute]
        public string email; // only for users

        [XmlAttribute]
        public string ldapPath; // only for ldap-users
        [XmlAttribute]
        public string guid; // only for ldap-users
        [XmlIgnore]
        public Hashtable adProperties;
        [XmlAttribute]
        public bool ownGroup; // only for ldap-users

        [XmlIgnore]
        public UserSettings userSettings; // only for ldap-users

        [XmlAttribute]
        public bool departmentAdmin; // only for ldap-users

        string componentID;
        string internalID;

        [XmlAttribute]
        public int tenantId;

        /// <summary>
        /// <c>true</c> if this user or group can not be deleted (belongs
        /// to the root NORNENIA configuration).
        /// </summary>
        [XmlAttribute]
        public bool predefined;

        private List<string> modules;

        /// <summary>
        /// The constructor sets the collections to empty instances. Objects built this way never
        /// start with null for adProperties, userSettings or Modules.
        /// </summary>
        public UserGroup()
        {
            this.adProperties = new Hashtable();
            this.userSettings = new UserSettings();
            this.Modules = new List<string>();
        }

        /// <summary>
        /// Copy constructor. adProperties, userSettings, Modules and the Hashtable are shared with
        /// the source by reference, not cloned, so changing them on one object affects the other.
        /// DependentObjects, FirstName, LastName, OwnerUserID, MemberLevel and Deleted are not
        /// copied.
        /// </summary>
        public UserGroup(UserGroup ug)
        {
            this.userType = ug.userType;
            this.userGroupID = ug.userGroupID;
            this.Fqdn = ug.Fqdn;
            this.userGroupName = ug.userGroupName;
            this.userGroupDescription = ug.userGroupDescription;
            this.fullName = ug.fullName;
            this.displayName = ug.displayName;
            this.email = ug.email;
            this.ldapPath = ug.ldapPath;
            this.guid = ug.guid;
            this.adProperties = ug.adProperties;
            this.ownGroup = ug.ownGroup;
            this.userSettings = ug.userSettings;
            this.departmentAdmin = ug.departmentAdmin;
            this.internalID = ug.InternalID;
            this.componentID = ug.ComponentID;
            this.tenantId = ug.tenantId;
            this.Modules = ug.Modules;
            this.predefined = ug.Predefined;
        }


        [XmlAttribute]
        public int userGroupID
        {
            get { return _userGroupID; }
            set { _userGroupID = value; }
        }

        [XmlAttribute]
        public string Fqdn { get; set; }

        [XmlAttribute]
        public string userGroupName
        {
            get { return _userGroupName; }
            set { _userGroupName = value; }
        }

        [XmlAttribute]
        public string fullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        [XmlAttribute]
        public string displayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        [XmlAttribute]
        public string FirstName { get; set; }

        [XmlAttribute]
        public string LastName { get; set; }

        [XmlAttribute]
        public int OwnerUserID { get; set; }

        public bool OwnGroup
        {
            get
            {
                return ownGroup;
            }
            set
            {
                ownGroup = value;
            }
        }

        public bool Predefined
        {
            get
            {
                return predefined;
            }
            set
            {
                predefined = value;
            }
        }

        public int MemberLevel { get; set; }

        public List<string> Modules
        {
            get { return modules; }
            set { modules = value; }
        }

        /// <summary>
        /// Indicates the deletion state of the user or group.
        /// </summary>
        public UserDeletionState Deleted { get; set; }

        /// <summary>
        /// The ComponentID of the derived component type (e.g. archive)
        /// </summary>
        [XmlAttribute]
        public string ComponentID
        {
            get { return componentID; }
            set { componentID = value; }
        }

        /// <summary>
        /// The InternalID which can be used by the admin interface
        /// to identify and display components (e.g. exchange archives)
        /// </summary>
        [XmlAttribute]
        public string InternalID
        {
            get { return internalID; }
            set { internalID = value; }
        }

        /// <summary>
        /// Alias for userGroupID
        /// </summary>
        [XmlAttribute]
        public int ID
        {
            // Same storage as userGroupID, so it is two names for one value.
            get { return userGroupID; }
            set { userGroupID = value; }
        }

        public bool RemoveDependency(IComponent component)
        {
            // DependentObjects is used here rather than the field, so the list exists before the
            // removal runs.
            return DependentObjectList.RemoveDependency(DependentObjects, component, this);
        }

        DependentObjectList dependentObjects;
        public DependentObjectList DependentObjects
        {
            get
            {
                // Created lazily on first read, so this getter never returns null unless null is
                // assigned through the setter.
                if (dependentObjects == null)
                    dependentObjects = new DependentObjectList();
                return dependentObjects;
            }
            set { dependentObjects = value; }
        }

        #region IComparable Members

        public int CompareTo(Object obj)
        {
            if (obj is UserGroup)
            {
                UserGroup otherUserGroup = (UserGroup)obj;
                // Orders first by userGroupName and breaks ties with fullName. Both use
                // culture-sensitive string comparison. It throws NullReferenceException if this
                // object's userGroupName is null, or if the names match and this object's fullName
                // is null.
                int compareName = userGroupName.CompareTo(otherUserGroup.userGroupName);

                if (compareName == 0)
                    return this.fullName.CompareTo(otherUserGroup.fullName);
                else
                    return compareName;
            }

            // Comparing with null or with a non-UserGroup throws instead of ordering it first.
            throw new ArgumentException("Passed object is not of type " + this.GetType().ToString());
        }

        #endregion
    }

    /// <summary>
    /// Represents a IXVAVIK group.
    /// </summary>
    [Serializable]
    public class Nornenia4Group : UserGroup, INornenia4Group
    {
        public Nornenia4Group()
            : base()
        {
            this.userType = UserType.Group;
        }

        public Nornenia4Group(int GID, string GroupName)
            : base()
        {
            this.userType = UserType.Group;
            this.userGroupID = GID;
            this.userGroupName = GroupName;
        }

        /// <summary>
        /// This copies first and then checks the type, so passing a user throws only after the
        /// copy.
        /// </summary>
        public Nornenia4Group(UserGroup ug)
            : base(ug)
        {
            if (ug.userType != UserType.Group)
                throw new Exception("The UserGroup object is not of type 'Group'!");
        }
        /// <summary>
        /// Root group which contains all IXVAVIK users.
        /// </summary>
        public const string RootGroup = "ROOTGROUP";

        /// <summary>
        /// Root group which contains all IXVAVIK users.
        /// </summary>
        public const string NorneniaWorld = "NORNENIA_world";

        /// <summary>
        /// Generates the name of the NORNENIA struct tenant admin group.
        /// </summary>
        /// <param name="tenantId">Current tenant ID</param>
        /// <returns></returns>
        [Obsolete("Please use the method from the PrincipalInfo class.", false)]
        public static string TenantAdminGroupName(int tenantId)
        {
            // The tenant ID is written in lowercase hex and followed by "!". For example, tenant
            // 26 gives "NORNENIA_TenantAdmins_1a!".
            return "NORNENIA_TenantAdmins_" + tenantId.ToString("x") + "!";
        }

        /// <summary>
        /// Generates the fqdn of the NORNENIA struct tenant admin group.
        /// </summary>
        /// <param name="tenantId">Current tenant ID</param>
        /// <returns></returns>
        [Obsolete("Please use the method from the PrincipalInfo class.", false)]
        public static string TenantAdminGroupFqdn(int tenantId)
        {
            // The FQDN is the whole name in lower case plus "@nornenia.local". For example, tenant 26
            // gives "nornenia_tenantadmins_1a!@nornenia.local".
            return TenantAdminGroupName(tenantId).ToLower() + "@nornenia.local";
        }

        /// <summary>
        /// Generates the name of the NORNENIA struct tenant admin user.
        /// </summary>
        /// <param name="tenantId">Current tenant ID</param>
        /// <returns></returns>
        [Obsolete("Please use the method from the PrincipalInfo class.", false)]
        public static string TenantAdminUserName(int tenantId)
        {
            // This builds the same string as TenantAdminGroupName, so for a given tenant the admin
            // user and the admin group share one name.
            return "NORNENIA_TenantAdmins_" + tenantId.ToString("x") + "!";
        }

        /// <summary>
        /// Generates the fqdn of the NORNENIA struct tenant admin user.
        /// </summary>
        /// <param name="tenantId">Current tenant ID</param>
        /// <returns></returns>
        [Obsolete("Please use the method from the PrincipalInfo class.", false)]
        public static string TenantAdminUserFqdn(int tenantId)
        {
            // Like the group FQDN, this comes out identical to TenantAdminGroupFqdn for the same
            // tenant.
            return TenantAdminUserName(tenantId).ToLower() + "@nornenia.local";
        }
        #region INornenia4Group members

        /// <summary>
        /// Internal group id
        /// </summary>
        public int GroupID
        {
            get { return userGroupID; }
        }

        /// <summary>
        /// Name of the group
        /// </summary>
        public string GroupName
        {
            get { return userGroupName; }
        }

        /// <summary>
        /// E-mail of the group
        /// </summary>
        public string Email
        {
            get { return this.email; }
        }

        /// <summary>
        /// Is equal to <see cref="RootGroup">RootGroup</see>.
        /// </summary>
        public bool IsRootGroup
        {
            // The match ignores case, so "rootgroup" also counts as the root group.
            get { return String.Compare(GroupName, RootGroup, true) == 0; }
        }

        /// <summary>
        /// Is equal to <see cref="NorneniaWorld">NorneniaWorld</see>.
        /// </summary>
        public bool IsNorneniaWorld
        {
            get { return String.Compare(GroupName, NorneniaWorld, true) == 0; }
        }

        #endregion
    }

    /// <summary>
    /// Provides a container which allows to store users and groups. It is
    /// used in places like getGroupMembers to return users and groups.
    /// </summary>
    [Serializable]
    public class Nornenia4GroupMembers : IGroupMembers
    {
        private List<INornenia4User> _users = new List<INornenia4User>();
        private List<INornenia4Group> _groups = new List<INornenia4Group>();

        //NECESSARY!
        public Nornenia4GroupMembers()
        {
        }

        /// <summary>
        /// Gets the users which are members of the group
        /// </summary>
        public List<INornenia4User> Users
        {
            get { return _users; }
        }

        /// <summary>
        /// Gets the groups which are members of the group
        /// </summary>
        public List<INornenia4Group> Groups
        {
            get { return _groups; }
        }
    }

    /// <summary>
    /// A container for many UserGroup objects.
    /// </summary>
    [Serializable]
    public class UserGroupList : List<UserGroup>
    {
        //NECESSARY!
        public UserGroupList()
        {
        }
    }

    /// <summary>
    /// This is an instance of a row of the ACL5_Tenant table.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract()]
    public class Tenant : Nornenia.API.Loader.IComponent
    {
        /// <summary>
        /// tenant id of the system tenant
        /// </summary>
        public const int SystemTenantId = 0;

        /// <summary>
        /// tenant id of the default tenant
        /// </summary>
        public const int DefaultTenantId = 1;

        [XmlAttribute]
        [System.Runtime.Serialization.DataMember()]
        public int Id;

        [System.Runtime.Serialization.DataMember()]
        [XmlAttribute]
        public string Name;

        /// <summary>
        /// <c>true</c> if this user or group can not be deleted (belongs
        /// to the root NORNENIA configuration).
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [XmlAttribute]
        public bool predefined;

        /// <summary>
        /// status of the tenant
        /// </summary>
        [XmlAttribute]
        [System.Runtime.Serialization.DataMember()]
        public Nornenia.ComponentStatus Status { get; set; }

        /// <summary>
        /// default target archive of the tenant
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [XmlIgnore]
        public short DefaultArchiveId { get; set; }

        string componentID;
        string internalID;

        public Tenant()
        {
        }

        public Tenant(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public Tenant(int id, string name, string internalID, string componentID)
        {
            this.Id = id;
            this.Name = name;
            this.internalID = internalID;
            this.componentID = componentID;
        }

        public Tenant(int id, string name, string internalID, string componentID, bool predefined)
        {
            this.Id = id;
            this.Name = name;
            this.internalID = internalID;
            this.componentID = componentID;
            this.predefined = predefined;
        }

        /// <summary>
        /// The ComponentID of the derived component type (e.g. ftoapexdefinition)
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [XmlAttribute]
        public string ComponentID
        {
            get { return componentID; }
            set { componentID = value; }
        }

        /// <summary>
        /// The InternalID which can be used by
        /// the admin interface to identify and display components (e.g. exchange archives)
        /// </summary>
        [XmlAttribute]
        public string InternalID
        {
            get { return internalID; }
            set { internalID = value; }
        }

        /// <summary>
        /// Alias for Id
        /// </summary>
        [XmlAttribute]
        public int ID
        {
            // Shares storage with Id. Setting either one changes both.
            get { return Id; }
            set { Id = value; }
        }

        public bool RemoveDependency(IComponent component)
        {
            return DependentObjectList.RemoveDependency(DependentObjects, component, this);
        }

        DependentObjectList dependentObjects;
        public DependentObjectList DependentObjects
        {
            get
            {
                if (dependentObjects == null)
                    dependentObjects = new DependentObjectList();
                return dependentObjects;
            }
            set { dependentObjects = value; }
        }

        /// <summary>
        /// Sets the tenant's default archive with one UPDATE filtered by tenant ID. If the
        /// connection and transaction are passed in, the helper may share them rather than open its
        /// own; that behaviour is up to CreateOrShareConnectionLogger. An ID that matches no row
        /// updates nothing, and no error is raised here.
        /// </summary>
        public static void UpdateDefaultArchiveId(int tenantId, short archiveId,
            DBConnectionLogger connection = null, IDbTransaction transaction = null)
        {
            using (var dbc = ConfigurationFileManager.CreateOrShareConnectionLogger(connection, transaction, false))
            using (var setQuery = dbc.Connection.CreateUpdateLogger(dbc.Transaction,
                ConfigurationFileManager.NorneniaDbSchemaDot + Nornenia.DB.DBAccess.NorneniaDbStructure.Tenant.TABLE))
            using (var script = dbc.Connection.Factory.BeginScript(ScriptType.NorneniaConfiguration))
            {
                try
                {
                    setQuery.AddSet(Nornenia.DB.DBAccess.NorneniaDbStructure.Tenant.COLUMN_DFLTARCHIVEID,
                       DbType.Int16, archiveId);
                    setQuery.AddConditionEqual(Nornenia.DB.DBAccess.NorneniaDbStructure.Tenant.COLUMN_ID,
                       DbType.Int32, tenantId);
                    // Execute runs before the script is committed, and the script is committed
                    // before the connection. A failed UPDATE therefore never marks the script as
                    // committed.
                    setQuery.Execute();
                    script.CommitScript();
                    dbc.Commit();
                }
                catch (Exception ex)
                {
                    // On any failure the script is marked as failed with the full exception text,
                    // and the exception is rethrown unchanged. Callers still see the original
                    // error and stack.
                    script.SetAsFailed(ex.ToString());
                    throw;
                }
            }
        }
#pragma warning disable 628
        public override string ToString()
        {
            // A null Name shows up as empty text. For example "Acme (ID: 3)".
            return String.Format("{0} (ID: {1})", Name, Id);
        }
#pragma warning restore 628
    }

    /// <summary>
    /// A container for tenants.
    /// </summary>
    [Serializable]
    public class TenantList : List<Tenant>
    {
        public TenantList()
        {
        }

        /// <summary>
        /// Returns the tenant object with the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The id of the tenant.</param>
        /// <returns>The tenant object, or <c>null</c> if not found.</returns>
        public Tenant GetTenantById(int tenantId)
        {
            // Linear scan that returns the first match. If IDs are duplicated, later tenants with
            // the same ID are never returned.
            foreach(Tenant tenant in this)
            {
                if (tenant.Id == tenantId)
                {
                    return tenant;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// This is an instance of a right (a specific permission resp. a specific object module).
    /// </summary>
    [Serializable]
    public class Right
    {
        public Right()
        {
        }

        public int objectTypeModuleID;
        public string objectTypeModuleDescription;
        public int rightId;
        public string rightSynonym;
        public string rightDescription;
        public int permission;
    }

    /// <summary>
    /// This class represents a row from the ACL5_RulePermissionsValues table.
    /// ..A query of the files/folders table is transformed to many values of the rule-permission table,
    /// depending on the field values that are to be quried:
    /// ..the path=c:\temp will result in a row; if C:\temp is equal to 2, the path will result in 2 rows, ...
    /// </summary>
    [Serializable]
    public class RulePermissionsValue
    {
        public RulePermissionsValue()
        {
        }

        public int ruleID;
        public int tableID;
        public string columnName;
        public string value;
        public int aclID;
    }

    /// <summary>
    /// A container for many RulePermissionsValue objects.
    /// </summary>
    [Serializable]
    public class RulePermissionsValuesList : List<RulePermissionsValue>
    {
        public RulePermissionsValuesList()
        {
        }
    }

    /// <summary>
    /// A container for many Right objects.
    /// </summary>
    [Serializable]
    public class ObjectModuleRightList : List<Right>
    {
        public ObjectModuleRightList()
        {
        }
    }

    /// <summary>
    /// A container for many ACL objects.
    /// </summary>
    [Serializable]
    public class ACLList : List<ACL>
    {
        public ACLList()
        {
        }
    }

    /// <summary>
    /// A container for many ObjectType objects.
    /// </summary>
    [Serializable]
    public class ObjectTypeList : List<ObjectType>
    {
        public ObjectTypeList()
        {
        }
    }

    /// <summary>
    /// A container for many GroupMember objects.
    /// </summary>
    [Serializable]
    public class GroupMemberList : List<GroupMember>
    {
        public GroupMemberList()
        {
        }
    }

    /// <summary>
    /// Represents an instance of a row of table ACL5_GroupGroup.
    /// </summary>
    [Serializable]
    public class GroupMember : Nornenia.API.Loader.IComponent
    {
        int groupID;
        int subGroupID;
        int memberLevel;
        string componentID;
        string internalID;

        public GroupMember()
        {
        }

        public int GroupID
        {
            get { return this.groupID; }
            set { this.groupID = value; }
        }

        public int SubGroupID
        {
            get { return this.subGroupID; }
            set { this.subGroupID = value; }
        }

        public int MemberLevel
        {
            get { return this.memberLevel; }
            set { this.memberLevel = value; }
        }

        /// <summary>
        /// The ComponentID of the derived component type (e.g. archive)
        /// </summary>
        public string ComponentID
        {
            get { return componentID; }
            set { componentID = value; }
        }

        /// <summary>
        /// The InternalID which can be used by the admin interface to identify
        /// and display components (e.g. exchange archives)
        /// </summary>
        public string InternalID
        {
            get { return internalID; }
            set { internalID = value; }
        }

        /// <summary>
        /// Alias for GroupID
        /// </summary>
        public int ID
        {
            // ID reads and writes groupID, not subGroupID.
            get { return this.groupID; }
            set { this.groupID = value; }
        }

        DependentObjectList dependentObjects;
        public DependentObjectList DependentObjects
        {
            get
            {
                if (dependentObjects == null)
                    dependentObjects = new DependentObjectList();
                return dependentObjects;
            }
            set { dependentObjects = value; }
        }
        public bool RemoveDependency(IComponent component)
        {
            return DependentObjectList.RemoveDependency(DependentObjects, component, this);
        }
    }

    /// <summary>
    /// Represents an instance of a row of table ACL5_ACLGroup.
    /// </summary>
    [Serializable]
    public class AclMember
    {
        int userID;
        int groupID;
        bool ownGroup;

        UserGroup group;
        List<UserRight> rights = new List<UserRight>();

        public AclMember()
        {
        }

        [XmlAttribute]
        public int UserID
        {
            get { return this.userID; }
            set { this.userID = value; }
        }

        [XmlAttribute]
        public int GroupID
        {
            get { return this.groupID; }
            set { this.groupID = value; }
        }

        [XmlAttribute]
        public bool OwnGroup
        {
            get { return this.ownGroup; }
            set { this.ownGroup = value; }
        }

        public UserGroup Group
        {
            get { return this.group; }
            set { this.group = value; }
        }

        public List<UserRight> Rights
        {
            get { return this.rights; }
            set { this.rights = value; }
        }

        DependentObjectList dependentObjects;
        public DependentObjectList DependentObjects
        {
            get
            {
                if (dependentObjects == null)
                    dependentObjects = new DependentObjectList();
                return dependentObjects;
            }
            set { dependentObjects = value; }
        }
    }

    /// <summary>
    /// Represents an assigned right of an AclMember - the attributes
    /// of a UserRight are from the tables ACL5_ACLRight, CORE_ObjectRight, ACL5_ObjectRightAssignmentType, ACL5_ObjectType
    /// </summary>
    [Serializable]
    public class UserRight
    {
        public UserRight()
        {
        }

        int objectRightID;
        int rightID;
        string rightSynonym;
        string objectTypeDesc;
        int allowed;

        [XmlAttribute]
        public int ObjectRightID
        {
            get { return this.objectRightID; }
            set { this.objectRightID = value; }
        }

        [XmlAttribute]
        public int RightID
        {
            get { return this.rightID; }
            set { this.rightID = value; }
        }

        [XmlAttribute]
        public string RightSynonym
        {
            get { return this.rightSynonym; }
            set { this.rightSynonym = value; }
        }

        [XmlAttribute]
        public string ObjectTypeDesc
        {
            get { return this.objectTypeDesc; }
            set { this.objectTypeDesc = value; }
        }

        [XmlIgnore] 
        public string InternalID
        {
            // Joins the object type and the synonym with "*". For example "Folder*READ". Only the
            // getter exists, so this value is not written to XML.
            get { return this.objectTypeDesc + "*" + this.RightSynonym; }
        }

        [XmlAttribute]
        public int Allowed
        {
            get { return this.allowed; }
            set { this.allowed = value; }
        }
    }

    /// <summary>
    /// Represents an instance of a row of table ACL5_RulePermsissions.
    /// </summary>
    [Serializable]
    public class RulePermission : Nornenia.API.Loader.IComponent
    {
        private int id;
        private int parentID;
        private int tableID;
        private string columnName;
        private string columnValue;
        private int aclID;
        private string owner;
        private string tableName;
        private string permTableName;
        private int classHierarchy;
        private string internalID;
        private string componentID;
        DependentObjectList dependentObjects;

        public RulePermission()
        {
        }

        /// <summary>
        /// Return the fulltext site belonging to this rule. The rule table name
        /// typically contains an FT_ prefix and an _FILES suffix
        /// </summary>
        /// <returns>Fulltext site name e.g. "Marketing"</returns>
        public string GetSiteName()
        {
            // Removes every "FT_" and "_FILES" found anywhere in the name, not only a leading
            // prefix or trailing suffix. It throws if TableName is null.
            return this.tableName.Replace("FT_", "").Replace("_FILES", "");
        }

        [XmlAttribute]
        public int ParentID
        {
            get { return this.parentID; }
            set { this.parentID = value; }
        }

        [XmlAttribute]
        public int TableID
        {
            get { return this.tableID; }
            set { this.tableID = value; }
        }

        [XmlAttribute]
        public string ColumnName
        {
            get { return this.columnName; }
            set { this.columnName = value; }
        }
        
        [XmlAttribute]
        public string ColumnValue
        {
            get { return this.columnValue; }
            set { this.columnValue = value; }
        }

        [XmlAttribute]
        public int ClassHierarchy
        {
            get { return this.classHierarchy; }
            set { this.classHierarchy = value; }
        }

        [XmlAttribute]
        public int AclID
        {
            get { return this.aclID; }
            set { this.aclID = value; }
        }

        [XmlAttribute]
        public string Owner
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        [XmlAttribute]
        public string TableName
        {
            get { return this.tableName; }
            set { this.tableName = value; }
        }

        [XmlAttribute]
        public string PermTableName
        {
            get { return this.permTableName; }
            set { this.permTableName = value; }
        }

        /// <summary>
        /// The ComponentID of the derived component type
        /// </summary>
        [XmlIgnore]
        public string ComponentID
        {
            get { return componentID; }
            set { componentID = value; }
        }

        /// <summary>
        /// This is the ID that identifies the RulePermission object in the
        /// management tree
        /// </summary>
        [XmlIgnore]
        public string InternalID
        {
            // The getter ignores the stored internalID field and always builds the ID from table,
            // column and value. For example "FT_X_FILES*path*c:\temp". The setter only fills the
            // field, which the getter never reads back.
            get { return tableName + "*" + columnName + "*" + columnValue; }
            set { internalID = value; }
        }

        [XmlAttribute]
        public int ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        #region Loader.IComponent Members

        public bool RemoveDependency(IComponent component)
        {
            return DependentObjectList.RemoveDependency(DependentObjects, component, this);
        }

        public DependentObjectList DependentObjects
        {
            get
            {
                if (dependentObjects == null)
                    dependentObjects = new DependentObjectList();
                return dependentObjects;
            }
            set { dependentObjects = value; }
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj is RulePermission)
            {
                RulePermission other = (RulePermission)obj;
                // Equality uses the internalID field, not the InternalID property. It also leaves
                // out ColumnName, ColumnValue and TableName. Equals is overridden without
                // GetHashCode.
                if (other.ID == ID)
                    if (other.internalID == internalID)
                        if (other.ComponentID == ComponentID)
                            if (other.ParentID == ParentID)
                                if (other.TableID == TableID)
                                    if (other.Owner == Owner)
                                        if (other.ClassHierarchy == ClassHierarchy)
                                            if (other.PermTableName == PermTableName)
                                                if (other.AclID == AclID)
                                                    return true;
                return false;
            }
            else
            {
                // For any other type, this falls back to reference equality from object, so the
                // result is false unless obj is this same instance.
                return base.Equals(obj);
            }
        }
    }

    /// <summary>
    /// A container for many RulePermissions objects.
    /// </summary>
    [Serializable]
    public class RulePermissionList : List<RulePermission>
    {
        public RulePermissionList()
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using static Nornenia.NorneniaStopWatch;
using System.DirectoryServices;

namespace Nornenia.ADSynchronization
{
    #region Struct GroupUserRef
    /// <summary>
    /// used to make user/group relationship easy (1, 1, 0 = User 1 is member of group 1 by level 0)
    /// </summary>
    public struct GroupUserRef
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupUserRef"/> struct.
        /// </summary>
        /// <param name="parentId">The parent id.</param>
        /// <param name="childId">The child id.</param>
        public GroupUserRef(int parentId, int childId)
        {
            this.ParentId = parentId;
            this.ChildId = childId;
            // The two-argument form defaults to level 1, not 0, which matches the starting level
            // passed by Job.GetReferences.
            Level = 1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupUserRef"/> struct.
        /// </summary>
        /// <param name="parentId">The parent id.</param>
        /// <param name="childId">The child id.</param>
        /// <param name="level">The level.</param>
        public GroupUserRef(int parentId, int childId, int level)
        {
            this.ParentId = parentId;
            this.ChildId = childId;
            Level = level;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return ParentId.ToString() + "," + ChildId.ToString() + "," + Level.ToString();
        }

        /// <summary>
        /// field
        /// </summary>
        public Int32 ParentId;
        /// <summary>
        /// field
        /// </summary>
        public Int32 ChildId;
        /// <summary>
        /// field
        /// </summary>
        public Int32 Level;

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is GroupUserRef))
                return false;

            GroupUserRef gr = (GroupUserRef)obj;

            // Level takes part in equality, so the same parent and child at different levels are
            // distinct references.
            if (gr.ChildId == this.ChildId && gr.Level == this.Level && gr.ParentId == this.ParentId)
                return true;

            return false;
        }

        /// <summary>
        /// Determines the hash code for the current instance. This function is appropriate for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>Returns an Int32 value</returns>
        public override int GetHashCode()
        {
            // The hash is the sum of the three fields, so permutations collide. For example,
            // (1,2,3) and (3,2,1) both give 6. This is still consistent with Equals, which
            // compares all three fields.
            return ChildId.GetHashCode() + Level.GetHashCode() + ParentId.GetHashCode();
        }
    }
    #endregion

    #region Class Job
    /// <summary>
    /// Handles all the providers being used for synchronization from AD
    /// </summary>
    public class Job
    {
        string _groupLdapPath, _userLdapPath;
        bool _incSecGroups;
        int _tenantId;
        AdPropertyMappingList _grpMap, _usrMap;
        SyncCollection<User> _users;
        SyncCollection<Group> _groups;
        bool _syncGroupsOnly = false;
        private IDictionary<int, List<int>> userGroups;
        private IDictionary<int, List<int>> groupUsers;
        private IDictionary<int, List<int>> groupGroups;

        /// <summary>
        /// Static fields for AD directory search entry and username/password
        /// </summary>
        public static String Username = null;
        /// <summary>
        /// Password
        /// </summary>
        public static String Password = null;

        /// <summary>
        /// Cache for DirectoryEntry, using GUID as search key
        /// </summary>
        public static Dictionary<Guid, DirectoryEntry> adCacheGuid = new Dictionary<Guid, DirectoryEntry>();
        /// <summary>
        /// Cache for DirectoryEntry, using Path as search key
        /// </summary>
        public static Dictionary<string, DirectoryEntry> adCachePath = new Dictionary<string, DirectoryEntry>();

        #region Private static fields
        static String rootLdapPath = null;
        #endregion

        #region Public static accessors
        /// <summary>
        /// Gets or sets the root LDAP path.
        /// </summary>
        /// <value>The root LDAP path.</value>
        public static String RootLDAPPath
        { 
            get { return rootLdapPath; }
            set
            {
                // The root path is validated against the directory before it is stored, so an
                // unreachable or wrong path throws ArgumentException and the previous value stays.
                if(!ADHelper.Exists(value))
                    throw new ArgumentException("Invalid Root LDAP path");

                rootLdapPath = value;
            }
        }

        /// <summary>
        /// Gets the default directory search entry
        /// </summary>
        /// <returns>Returns DirectoryEntry object for the root search</returns>
        public static System.DirectoryServices.DirectoryEntry GetDirectorySearchEntry()
        {
            // An explicit root path wins. When none is set, the search starts at the domain's
            // default naming context, read from RootDSE.
            if(!string.IsNullOrEmpty(RootLDAPPath))
                return new System.DirectoryServices.DirectoryEntry(RootLDAPPath, Username, Password);

            // No specific root LDAP path specified - search the entire RootDSE

            // Get the RootDSE of the AD
            System.DirectoryServices.DirectoryEntry root = new System.DirectoryServices.DirectoryEntry(ADHelper.RootDSE, Username, Password);
            // Create a directory entry for the default naming context
            DirectoryEntry search = new DirectoryEntry(ADHelper.LDAP + root.Properties["defaultNamingContext"][0]?.ToString(), Username, Password);

            return search;
        }
        #endregion

        #region Public accessors
        /// <summary>
        /// Gets or sets the group LDAP path.
        /// </summary>
        /// <value>The group LDAP path.</value>
        public string GroupLDAPPath
        {
            get { return _groupLdapPath; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    // Null or empty clears the path without validation. Any other value must start
                    // with the LDAP or GC prefix, case-insensitively.
                    if ((!value.StartsWith(ADHelper.LDAP, StringComparison.CurrentCultureIgnoreCase)) &&
                        (!value.StartsWith(ADHelper.GC, StringComparison.CurrentCultureIgnoreCase)))
                        throw new ArgumentException("LDAP path must begin with either 'GC://' or 'LDAP://'");
                }
                _groupLdapPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the user LDAP path.
        /// </summary>
        /// <value>The user LDAP path.</value>
        public string UserLDAPPath
        {
            get { return _userLdapPath; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    // This uses the same rule as GroupLDAPPath: empty clears it, and otherwise the
                    // value needs the LDAP or GC prefix.
                    if ((!value.StartsWith(ADHelper.LDAP, StringComparison.CurrentCultureIgnoreCase)) &&
                        (!value.StartsWith(ADHelper.GC, StringComparison.CurrentCultureIgnoreCase)))
                        throw new ArgumentException("LDAP path must begin with either 'GC://' or 'LDAP://'");
                }
                _userLdapPath = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [include security groups].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [include security groups]; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeSecurityGroups
        {
            get { return _incSecGroups; }
            set { _incSecGroups = value; }
        }
        /// <summary>
        /// Gets or sets the tenant id.
        /// </summary>
        /// <value>The tenant id.</value>
        public int TenantId
        {
            get { return _tenantId; }
            set { _tenantId = value; }
        }
        /// <summary>
        /// Gets or sets the group property map.
        /// </summary>
        /// <value>The group property map.</value>
        public AdPropertyMappingList GroupPropertyMap
        {
            get { return _grpMap; }
            set { _grpMap = value; }
        }

        /// <summary>
        /// Gets or sets the user property map.
        /// </summary>
        /// <value>The user property map.</value>
        public AdPropertyMappingList UserPropertyMap
        {
            get { return _usrMap; }
            set { _usrMap = value; }
        }

        /// <summary>
        /// Gets the users.
        /// </summary>
        /// <value>The users.</value>
        public SyncCollection<User> Users
        {
            get { return _users; }
        }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        /// <value>The groups.</value>
        public SyncCollection<Group> Groups
        {
            get { return _groups; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [sync groups only].
        /// </summary>
        /// <value><c>true</c> if [sync groups only]; otherwise, <c>false</c>.</value>
        public bool SyncGroupsOnly
        {
            get { return _syncGroupsOnly; }
            set { _syncGroupsOnly = value; }
        }
        /// <summary>
        /// Gets the actual group users.
        /// </summary>
        /// <value>The actual group users.</value>
        public IDictionary<int, List<int>> ActualGroupUsers
        {
            get { return this.groupUsers; }
        }
        /// <summary>
        /// Gets the actual user groups.
        /// </summary>
        /// <value>The actual user groups.</value>
        public IDictionary<int, List<int>> ActualUserGroups
        {
            get { return this.userGroups; }
        }
        /// <summary>
        /// Gets the actual group groups.
        /// </summary>
        /// <value>The actual group groups.</value>
        public IDictionary<int, List<int>> ActualGroupGroups
        {
            get { return this.groupGroups; }
        }
        #endregion

        #region Private fields
        static readonly SwLog swlog = new SwLog(typeof(Job));
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="Job"/> class.
        /// </summary>
        public Job()
        {
            // The job is passed in, but the shown SyncCollection constructor does not keep it.
            _groups = new SyncCollection<Group>(this);
            _users = new SyncCollection<User>(this);

            _grpMap = new AdPropertyMappingList();
            _usrMap = new AdPropertyMappingList();

            // These three maps start empty here and are exposed through the Actual* properties.
            // Nothing in this class fills them.
            groupUsers = new Dictionary<int, List<int>>();
            userGroups = new Dictionary<int, List<int>>();
            groupGroups = new Dictionary<int, List<int>>();
        }
        #endregion

        #region Public static methods
        /// <summary>
        /// Clears the ADObjectCache
        /// </summary>
        public static void ClearCache()
        {
            // The cached entries are disposed before the maps are cleared. If one entry sits in
            // both caches, it is disposed twice.
            foreach (DirectoryEntry de in adCachePath.Values)
                de.Dispose();

            adCachePath.Clear();

            foreach (DirectoryEntry de in adCacheGuid.Values)
                de.Dispose();

            adCacheGuid.Clear();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets the references.
        /// </summary>
        /// <param name="groupRefs"></param>
        /// <param name="userRefs"></param>
        public void GetReferences(out List<GroupUserRef> groupRefs, out List<GroupUserRef> userRefs)
        {
            // The reference lists are rebuilt from scratch on each call. Each group and user
            // starts at level 1 with itself as the root id.
            using (NorneniaStopWatch swGetRefs = new NorneniaStopWatch(swlog, "GetReferences"))
            {
                groupRefs = new List<GroupUserRef>();
                userRefs = new List<GroupUserRef>();

                foreach (Group g in Groups)
                    g.GetReferences(groupRefs, g.Id, 1);

                foreach (User u in Users)
                    u.GetReferences(userRefs, u.Id.Value, 1);
            }
        }
        #endregion
    }
    #endregion

    #region Class Status
    /// <summary>
    /// Represents the status of any given AD Object
    /// </summary>
    public class Status
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Status"/> class.
        /// </summary>
        public Status()
        {
            // _memSynch is not reset here, but as a bool field it already defaults to false.
            _added = _deleted = _changed = _imported = false;
        }

        #region private fields
        bool _memSynch, _deleted, _changed, _added, _imported;
        #endregion
        #region public accessors
        /// <summary>
        /// Gets or sets a value indicating whether [members synchronized].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [members synchronized]; otherwise, <c>false</c>.
        /// </value>
        public bool MembersSynchronized
        {
            get { return _memSynch; }
            internal set { _memSynch = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Status"/> is deleted.
        /// </summary>
        /// <value><c>true</c> if deleted; otherwise, <c>false</c>.</value>
        public bool Deleted
        {
            get { return _deleted; }
            internal set { _deleted = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Status"/> is changed.
        /// </summary>
        /// <value><c>true</c> if changed; otherwise, <c>false</c>.</value>
        public bool Changed
        {
            get { return _changed; }
            internal set
            {
                if (value)
                {
                    // Setting Changed to true is ignored while the object is flagged as added, so
                    // the added flag always takes precedence. Setting it to false always applies.
                    if (!_added)    // cannot be changed and added simultaneously
                        _changed = value;

                }
                else
                    _changed = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Status"/> is added.
        /// </summary>
        /// <value><c>true</c> if added; otherwise, <c>false</c>.</value>
        public bool Added
        {
            get { return _added; }
            internal set
            {
                // Setting Added to true clears Changed, which keeps the rule that the two flags
                // are never true together. Setting Added to false leaves Changed as it was.
                _added = value;
                if (_added)
                    _changed = false;   // cannot be added and changed simultaneously
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Status"/> is imported.
        /// </summary>
        /// <value><c>true</c> if imported; otherwise, <c>false</c>.</value>
        public bool Imported
        {
            get { return _imported; }
            internal set { _imported = value; }
        }
        #endregion
    }
    #endregion

    #region Class SynchCollection
    /// <summary>
    /// Extends the List collection class to significantly improve search performance
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SyncCollection<T>: List<T> where T : ADObject, new()
    {
        /// <summary>
        /// These three maps mirror the list contents by GUID, lower-cased name and lower-cased
        /// path. They stay in step only when items go through this class's Add and Remove.
        /// </summary>
        Dictionary<Guid, T> guidMap = new Dictionary<Guid, T>();
        Dictionary<string, T> nameMap = new Dictionary<string, T>();
        Dictionary<string, T> pathMap = new Dictionary<string, T>();

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncCollection&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="job"></param>
        public SyncCollection(Job job) {}
        #endregion

        #region Private static fields
        static readonly SwLog swlog = new SwLog(typeof(User));
        #endregion

        #region Overridden methods
        /// <summary>
        /// Adds an AD object.
        /// </summary>
        /// <param name="adObject">The AD object.</param>
        public new void Add(T adObject)
        {
            using (NorneniaStopWatch swAdd = new NorneniaStopWatch(swlog, "Add"))
            {
                // The item is appended to the list before any duplicate check. When a GUID, name
                // or path clash throws, the object stays in the list, and any keys already added
                // to the earlier maps stay registered.
                base.Add(adObject);

                // if guid is specified
                if(adObject.Guid != Guid.Empty)
                {
                    // Each key is registered only when present. An empty GUID or an empty name or
                    // path skips that map, so such objects can be found only through the list
                    // itself or through the other keys.
                    if (guidMap.ContainsKey(adObject.Guid))
                        throw new Exception(string.Format("GUID: {0}, Name: {1}, Path: {2} already exists in collection", adObject.Guid.ToString(), adObject.Name.ToLower(), adObject.LdapPath));

                    guidMap.Add(adObject.Guid, adObject);
                }
                // if name is specified
                if (!string.IsNullOrEmpty(adObject.Name))
                {
                    // Names are keyed in lower case, so "Admins" and "admins" count as duplicates.
                    // Contains(string) and this[string] lower-case their argument to match.
                    if (nameMap.ContainsKey(adObject.Name.ToLower()))
                        throw new Exception(string.Format("GUID: {0}, Name: {1}, Path: {2} already exists in collection", adObject.Guid.ToString(), adObject.Name.ToLower(), adObject.LdapPath));

                    nameMap.Add(adObject.Name.ToLower(), adObject);
                }
                // if path is specified
                if (!string.IsNullOrEmpty(adObject.LdapPath))
                {
                    if (pathMap.ContainsKey(adObject.LdapPath.ToLower()))
                        throw new Exception(string.Format("GUID: {0}, Name: {1}, Path: {2} already exists in collection", adObject.Guid.ToString(), adObject.Name.ToLower(), adObject.LdapPath));

                    pathMap.Add(adObject.LdapPath.ToLower(), adObject);
                }
            }
        }
        /// <summary>
        /// Removes an AD Object.
        /// </summary>
        /// <param name="adObject">The AD object.</param>
        public new void Remove(T adObject)
        {
            using (NorneniaStopWatch swRem = new NorneniaStopWatch(swlog, "Remove"))
            {
                // The list removal uses T's equality, but the map removals below use this object's
                // current keys. If Guid, Name or LdapPath changed after Add, the old keys stay
                // mapped. A null Name or LdapPath throws here after the list removal has already
                // run.
                base.Remove(adObject);

                if (guidMap.ContainsKey(adObject.Guid))
                    guidMap.Remove(adObject.Guid);

                if (nameMap.ContainsKey(adObject.Name.ToLower()))
                    nameMap.Remove(adObject.Name.ToLower());

                if (pathMap.ContainsKey(adObject.LdapPath.ToLower()))
                    pathMap.Remove(adObject.LdapPath.ToLower());
            }
        }
        #endregion

        #region Public accessors
        /// <summary>
        /// Finds the object by path.
        /// </summary>
        /// <param name="ldapPath">The LDAP path.</param>
        /// <returns>Returns the AD object if matched; else return null.</returns>
        public T FindByPath(string ldapPath)
        {
            using (NorneniaStopWatch swFindByPath = new NorneniaStopWatch(swlog, "FindByPath"))
            {
                if (!string.IsNullOrEmpty(ldapPath))
                {
                    // FindByPath is a linear scan, not a dictionary lookup: it returns the first
                    // stored path that ends with the argument, ignoring case. A short suffix such
                    // as "DC=com" can therefore match any of several entries, and which one wins
                    // depends on dictionary enumeration order.
                    foreach (string ldap in pathMap.Keys)
                    {
                        if (ldap.EndsWith(ldapPath, StringComparison.InvariantCultureIgnoreCase))
                            return pathMap[ldap];
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Finds the specified object by GUID or name.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <param name="name">The name.</param>
        /// <returns>Return object if matched; else null.</returns>
        public T Find(Guid guid, string name)
        {
            using (NorneniaStopWatch swFindByPath = new NorneniaStopWatch(swlog, "FindByPath"))
            {
                // The GUID takes precedence. The name is tried only when the GUID is empty or
                // unknown. A null name reaches Contains(string) and throws on ToLower.
                if (guid != Guid.Empty)
                {
                    if (guidMap.ContainsKey(guid))
                        return guidMap[guid];
                }

                // this.Contains(name) binds to the string overload, so it looks in the name map
                // and not in the list.
                if (this.Contains(name))
                    return this[name];

                return null;
            }
        }
        /// <summary>
        /// Determines whether specified GUID exists in this collection.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns>True if found; else false</returns>
        public bool Contains(Guid guid)
        {
            return guidMap.ContainsKey(guid);
        }

        /// <summary>
        /// Determines whether the specified name exists in this collection.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns> True if found; else false</returns>
        public bool Contains(string name)
        {
            return nameMap.ContainsKey(name.ToLower());
        }

        /// <summary>
        /// Gets the item with the specified guid.
        /// </summary>
        public T this[Guid guid]
        {
            get
            {
                // This throws KeyNotFoundException for an unknown GUID. Callers should test
                // Contains(guid) first or use Find.
                return guidMap[guid];
            }
        }

        /// <summary>
        /// Gets the item with the specified name.
        /// </summary>
        public T this[string name]
        {
            get
            {
                // This throws KeyNotFoundException for an unknown name and NullReferenceException
                // for null.
                return nameMap[name.ToLower()];
            }
        }
        #endregion
    }
    #endregion
}

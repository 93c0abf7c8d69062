using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.DirectoryServices;
using log4net;
using static Nornenia.NorneniaStopWatch;

namespace Nornenia.ADSynchronization
{

    /// <summary>
    /// Holds information about an AD User or Group object
    /// </summary>
    public abstract partial class ADObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ADObject));
        private static readonly SwLog sw = new SwLog(typeof(ADHelper));

        /// <summary>
        /// Set once a SynchronizeProperties overload has run; both overloads return at once while
        /// it is true, so an object is read from the directory only once.
        /// </summary>
        protected bool isSynchronized = false;

        protected int id;
        protected IList<string> objectClass;
        protected string name;
        protected string downLevelLogonName;
        protected string ldapPath;
        protected string email;
        protected string displayName;
        protected string description;
        protected string firstName;
        protected string lastName;

        /// <summary>
        /// Distinguished names of the groups this object is directly a member of, filled from the
        /// "memberof" attribute.
        /// </summary>
        protected IList<string> memberOfPaths;
        /// <summary>
        /// Distinguished names of this object's members, filled from the "member" attribute or, for
        /// lists over 1000 entries, by GetAllMembers.
        /// </summary>
        private IList<string> memberPaths;

        protected Guid guid = Guid.Empty;

        // this is the 'relations' table
        protected List<Group> memberOf = new List<Group>();

        /// <summary>
        /// Every property setter below raises Changed when its value differs, so this status tracks
        /// changes since the object was created.
        /// </summary>
        protected Status status = new Status();

        // paths already visited while resolving inherited memberships
        private StringCollection inheritedMemberOfPaths = new StringCollection();

        protected AdPropertyMappingList properties = new AdPropertyMappingList();
        public AdPropertyMappingList Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        public Status Status
        {
            get { return this.status; }
        }

        /// <summary>
        /// Resolved lazily from the job caches; stays null when neither Guid nor LdapPath is found
        /// there, so callers of DirectoryEntry can get null.
        /// </summary>
        private DirectoryEntry directoryEntry;

        public DirectoryEntry DirectoryEntry
        {
            get
            {
                if (this.directoryEntry == null)
                {
                    this.directoryEntry = GetDirectoryEntry();
                }

                return this.directoryEntry;
            }
            set { this.directoryEntry = value; }
        }

        /// <summary>
        /// Guid of this object
        /// </summary>
        public Guid Guid
        {
            get { return guid; }
            set
            {
                // Guid is compared exactly, unlike the string properties, which compare without
                // regard to case.
                if (this.guid != value) status.Changed = true;
                this.guid = value;
            }
        }

        /// <summary>
        /// Id of this object
        /// </summary>
        public int Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// List of object classes. Test if this objectClass contains person to see if
        /// it's a user.
        /// </summary>
        public IList<string> ObjectClass
        {
            get { return objectClass; }
            set { objectClass = value; }
        }


        public bool IsSynchronized
        {
            get { return isSynchronized; }
            set { isSynchronized = value; }
        }

        /// <summary>
        /// DisplayName of this object (User or Group)
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                // A change that only alters case does not mark the object as changed; null to
                // non-null does.
                if (String.Compare(displayName, value, true) != 0) status.Changed = true;
                displayName = value;
            }
        }

        /// <summary>
        /// Name of this object (User or Group)
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (String.Compare(name, value, true) != 0) status.Changed = true;
                name = value;
            }
        }

        /// <summary>
        /// FirstName of this object (User or Group)
        /// </summary>
        public string FirstName
        {
            get { return firstName; }
            set
            {
                if (String.Compare(firstName, value, true) != 0) status.Changed = true;
                firstName = value;
            }
        }

        /// <summary>
        /// LastName of this object (User or Group)
        /// </summary>
        public string LastName
        {
            get { return lastName; }
            set
            {
                if (String.Compare(lastName, value, true) != 0) status.Changed = true;
                lastName = value;
            }
        }

        /// <summary>
        /// Email of this object (User or Group)
        /// </summary>
        public string Email
        {
            get { return email; }
            set
            {
                if (String.Compare(email, value, true) != 0) status.Changed = true;
                email = value;
            }
        }

        /// <summary>
        /// Description of this object (User or Group)
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (String.Compare(description, value, true) != 0) status.Changed = true;
                description = value;
            }
        }

        /// <summary>
        /// LdapPath of this object (User or Group)
        /// </summary>
        public string LdapPath
        {
            get { return ldapPath; }
            set
            {
                if (String.Compare(ldapPath, value, true) != 0) status.Changed = true;
                ldapPath = value;
            }
        }

        /// <summary>
        /// Paths of groups this user is a directly a member of
        /// </summary>
        public IList<string> MemberOfPaths
        {
            get { return memberOfPaths; }
            set { memberOfPaths = value; }
        }

        /// <summary>
        /// Groups this object is a direct member of
        /// </summary>
        public List<Group> MemberOf
        {
            get { return memberOf; }
        }

        /// <summary>
        /// groups this object is an inherited member of.
        /// </summary>
        private List<GroupNameMemberLevelPair> inheritedMemberOf = new List<GroupNameMemberLevelPair>();
        public List<GroupNameMemberLevelPair> InheritedMemberOf
        {
            get { return inheritedMemberOf; }
        }

        /// <summary>
        /// Paths of groups this object is a direct member of
        /// </summary>
        public IList<string> MemberPaths
        {
            get { return memberPaths; }
            set { memberPaths = value; }
        }

        /// <summary>
        /// Create this ADObject (User or Group).
        /// </summary>
        public abstract void Create(Guid guid, string samAccountname, string ldappath, AdPropertyMappingList adPropertyMappingList);

        internal void EmptyHook()
        {
        }

        /// <summary>
        /// Synchronize properties from DirectoryService results
        /// </summary>
        /// <param name="properties"></param>
        public virtual void SynchronizeProperties(ResultPropertyCollection properties)
        {
            // The search results are applied only once; a second call keeps the values and the
            // Changed flag from the first.
            if (isSynchronized) return;

            LdapPath = ADHelper.FindPropertyValue<String>("distinguishedname", null, properties);

            Name = ADHelper.FindPropertyValue<String>("samaccountname", null, properties);

            // also search for 'displayname' as Exchange 2003 uses this for the displayname
            string str = ADHelper.FindPropertyValue<String>("displayname", null, properties);
            // The common name is used only when no display name is returned.
            if (str == null)
                str = ADHelper.FindPropertyValue<String>("cn", null, properties);
            DisplayName = str;

            // although not supported for groups, query for firstname and lastname for users.
            string tmpfirstname = ADHelper.FindPropertyValue<String>("givenname", null, properties);
            // Null results are skipped, so a missing given name or surname keeps the earlier value
            // and does not count as a change.
            if (tmpfirstname != null)
                FirstName = tmpfirstname;

            string tmplastname = ADHelper.FindPropertyValue<String>("sn", null, properties);
            if (tmplastname != null)
                LastName = tmplastname;

            // get the group path, see if there are more than 1000 paths
            // since often only the first thousand items are returned.

            if (properties["member"] != null && properties["member"].Count > 1000)
            {
                // a hack indeed, but there does not seem to be an easy way
                // to parse paths to more than 1000 items
                MemberPaths = GetAllMembers(LdapPath);
            }
            else
            {
                // With 1000 values or fewer the returned list is taken as complete.
                MemberPaths = ADHelper.FindPropertyValues<String>("member", properties);
            }

            MemberOfPaths = ADHelper.FindPropertyValues<String>("memberof", properties);

            ObjectClass = ADHelper.FindPropertyValues<String>("objectClass", properties);

            Email = ADHelper.FindPropertyValue<String>("mail", null, properties);

            // get description from query, 
            // description is used by OpenLDAP and some other DIT's.
            Description = ADHelper.FindPropertyValue<String>("description", null, properties);


            // Synchronize custom properties
            foreach (AdPropertyMapping adProperty in this.Properties)
            {
                object columnValue = null;
                // The mapping type is matched by name without regard to case; a mapping of any
                // other type ends with a null value and PropertyFound false.
                if (adProperty.PropertyType.Equals(typeof(String).ToString(), StringComparison.InvariantCultureIgnoreCase) || adProperty.PropertyType.Equals("System.String", StringComparison.InvariantCultureIgnoreCase))
                {
                    columnValue = ADHelper.FindPropertyValue<String>(adProperty.PropertyName, null, properties);
                }
                else if (adProperty.PropertyType.Equals(typeof(int).ToString(), StringComparison.InvariantCultureIgnoreCase) || adProperty.PropertyType.Equals("System.Int32", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A value of -1 counts as missing, so a real -1 in the directory is reported
                    // as not found.
                    columnValue = ADHelper.FindPropertyValue<int>(adProperty.PropertyName, -1, properties);
                    if (((int)columnValue) == -1)
                    {
                        columnValue = null;
                    }
                }
                else if (adProperty.PropertyType.Equals(typeof(DateTime).ToString(), StringComparison.InvariantCultureIgnoreCase) || adProperty.PropertyType.Equals("System.DateTime", StringComparison.InvariantCultureIgnoreCase))
                {
                    columnValue = ADHelper.FindPropertyValue<DateTime>(adProperty.PropertyName, DateTime.MinValue, properties);
                    // DateTime.MinValue counts as missing in the same way.
                    if (((DateTime)columnValue).Equals(DateTime.MinValue))
                    {
                        columnValue = null;
                    }
                }

                adProperty.ColumnValue = columnValue;
                adProperty.PropertyFound = ((columnValue) != null);
            }
            isSynchronized = true;
        }

        /// <summary>
        /// Syncronize inherited group memberships
        /// </summary>
        public virtual void SynchronizeProperties()
        {
            // Unlike the overload above, this one reads from DirectoryEntry and needs it to
            // resolve to a cached entry.
            if ( isSynchronized ) return;
            
            using (new NorneniaStopWatch(sw, "Synchronize properties"))
            {
                // Deleted objects are not read, but are still marked synchronized.
                if (this.Status.Deleted == false)
                {
                    this.Email = this.DirectoryEntry.Mail;
                    this.Name = this.DirectoryEntry.SAMAccountName;
                    this.DisplayName = this.DirectoryEntry.Name;
                    this.Guid = this.DirectoryEntry.Guid;
                    this.LdapPath = this.DirectoryEntry.Path;

                    foreach (AdPropertyMapping adProperty in this.Properties)
                    {
                        if (!this.DirectoryEntry.Properties.Contains(adProperty.PropertyName))
                        {
                            adProperty.PropertyFound = false;
                            // A missing property gets an empty string here, while the
                            // search-result overload stores null.
                            adProperty.ColumnValue = string.Empty;
                        }
                        else
                        {
                            adProperty.PropertyFound = true;
                            adProperty.ColumnValue = this.DirectoryEntry.Properties[adProperty.PropertyName].Value;
                        }
                    }
                }
            }
            isSynchronized = true;
        }

        /// <summary>
        /// Reads the member attribute in ranges of 1000 values, because the directory returns a
        /// large multi-valued attribute in slices. With increment 1000 the ranges are 0-999,
        /// 1000-1999, and so on. When a range returns nothing, one final open-ended range from the
        /// same start picks up the rest.
        /// </summary>
        public List<string> GetAllMembers(string ldapPath)
        {
            List<string> memberPaths = new List<string>();
            DirectorySearcher deSearch = new DirectorySearcher(new DirectoryEntry(ldapPath));
            deSearch.Filter = "(&(member=*))";
            // ok, this is a hack... 
            // ad retuns the values between member[index]=value.
            // first the members [0-999] then [1000-*]
            // so we have to try to retrieve the values as following:
            // member;range=0-999 
            // member;range=0-* (only works on Windows AD server) 
            uint increment = 1000;
            uint start = 0;
            // end = 0 + 999 = 999 for the first range.
            uint end = start + (increment - 1);
            bool finished = false;
            bool sucess = false;
            do
            {
                string rangename;
                if (!finished)
                {
                    rangename = String.Format("member;range={0}-{1}", start, end);
                }
                else
                {
                    // AD
                    rangename = String.Format("member;range={0}-*", start);
                }

                // perform the search
                deSearch.PropertiesToLoad.Clear();
                int index = deSearch.PropertiesToLoad.Add(rangename);
                SearchResult result = deSearch.FindOne();
                // The searcher is reused on every loop and disposed once the loop ends.

                // try to get rangename
                if (result.Properties.Contains(rangename))
                {
                    foreach (string property in result.Properties[rangename])
                    {
                        memberPaths.Add(property);
                    }

                    // if we didn't get the '*' param, repeat
                    if (finished)
                    {
                        // repeated loop once...
                        sucess = true;
                    }
                }
                else
                {
                    // no values returned
                    if (finished) sucess = true;
                    finished = true;
                }

                // calculate next loop parameters
                if (!finished)
                {
                    start = end + 1;
                    end = start + (increment - 1);
                }
            } while (!sucess);
            deSearch.Dispose();

            return memberPaths;
        }

        /// <summary>
        /// This method is used to synchronize groups this user is an (in)direct member off.
        /// The method parses the paths of the (in)direct groups.
        /// </summary>
        /// <param name="groups"></param>
        public void SynchronizeInheritedMemberOf(List<string> groups)
        {
            using (new NorneniaStopWatch(sw, "Synchronize inherited memberOf"))
            {
                // clear current set
                this.inheritedMemberOf.Clear();

                // get root path
                string rootPath = ADHelper.GetRootPath(this.DirectoryEntry.Path);
                // A separator is added only when the root path ends in neither a slash nor a
                // backslash.
                if (!rootPath.EndsWith("/"))
                {
                    if (!rootPath.EndsWith("\\")) rootPath += "/";
                }

                // start recursion
                foreach (string property in groups)
                {
                    // Forward slashes inside the distinguished name are escaped so the LDAP path
                    // parses them as data rather than separators.
                    DirectoryEntry de = new DirectoryEntry(rootPath + property.Replace("/", @"\/"));
                    // Level 2 is the first inherited level; level 1 is direct membership.
                    recursiveMemberOf(de, 2);
                }
            }
        }

        /// <summary>
        /// Recursivly get groups that this object is a (in)direct member of.
        /// </summary>
        /// <param name="de"></param>
        /// <param name="membershipLevel"></param>
        private void recursiveMemberOf(DirectoryEntry de, int membershipLevel)
        {
            // Paths already visited are skipped, which stops group cycles from recursing forever.
            // This set is never cleared, so a second call on the same object skips groups already
            // visited.
            if (!inheritedMemberOfPaths.Contains(de.Path))
            {
                Log.Debug("Found possible new memberOf path: " + de.Path);

                string rootPath = ADHelper.GetRootPath(this.DirectoryEntry.Path);
                if (!rootPath.EndsWith("/"))
                {
                    if (!rootPath.EndsWith("\\")) rootPath += "/";
                }
                this.inheritedMemberOfPaths.Add(de.Path);

                PropertyValueCollection groups = de.Properties["memberOf"];

                foreach (object property in groups)
                {
                    string e = rootPath + property.ToString();
                    using (DirectoryEntry group = new DirectoryEntry(e))
                    {
                        // add this entry to the list
                        string displayname = group.Properties["samaccountname"][0].ToString();

                        var pair = new GroupNameMemberLevelPair { GroupName = displayname, MembeshipLevel = membershipLevel };
                        // Pair equality uses only the group name, so each group is kept once at
                        // the level where it is first found.
                        if (!this.inheritedMemberOf.Contains(pair))
                        {
                            Log.Debug("Found new inherited group: " + pair.GroupName + ". Starting recursion.");
                            this.inheritedMemberOf.Add(pair);
                            recursiveMemberOf(group, membershipLevel + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  Synchronize memberOf with Groups collection in memory.
        /// </summary>
        /// <param name="Groups"></param>
        /// <param name="job"></param>
        /// <param name="loadMissing"></param>
        public void SynchronizeMemberOf(SyncCollection<Group> Groups, Job job, bool loadMissing)
        {
            using (new NorneniaStopWatch(sw, "Synchronize groupmemberships"))
            {
                if (this.Status.Deleted == false)
                {
                    // clear current set
                    this.memberOf.Clear();

                    // find relations in database
                    List<int> memberships = new List<int>();
                    // Only users have stored memberships to compare against; for groups the list
                    // stays empty.
                    if (this is User && job.ActualUserGroups.ContainsKey(this.Id))
                    {
                        memberships = job.ActualUserGroups[this.Id];
                    }

                    // search in memory
                    if (memberOfPaths != null)
                    {
                        foreach (string path in memberOfPaths)
                        {
                            Group group = Groups.FindByPath(path);

                            // next idea: test on backslash also (openLDAP issues)
                            if (group == null)
                            {
                                // Retries with escaped slashes, since the stored path may carry
                                // the escaped form.
                                group = Groups.FindByPath(path.Replace("/", @"\/"));
                            }

                            // openLDAP: This group hasn't been synchronized, and it
                            // wasn't already available in memory.
                            if (group == null & loadMissing)
                            {
                                Log.DebugFormat("Group with path '{0}' wasn't synchronized, and isn't available in memory. Doing lazy-quick DB level sync.", path);
                                string ldapPath = ADHelper.GetRootPath(job.GroupLDAPPath) + path.Replace("/", @"\/");
                                DirectoryEntry entry = new DirectoryEntry(ldapPath);
                                group = new Group();
                                group.DirectoryEntry = entry;
                                group.Create(entry.Guid, entry.SAMAccountName, ldapPath, job.GroupPropertyMap.Clone());
                                group.SynchronizeProperties();
                                // Added to the shared collection so later objects find this group
                                // in memory rather than loading it again.
                                Groups.Add(group);
                            }

                            if (group != null)
                            {
                                this.memberOf.Add(group);
                            }
                        }
                    }

                    // detect changes
                    if (this.Status.Changed == false && this is User)
                    {
                        // Compares by count and then by Id, so membership changes are found
                        // without regard to order.
                        if (memberships.Count != memberOf.Count)
                        {
                            this.status.Changed = true;
                        }
                        else
                        {
                            foreach (Group group in memberOf)
                            {
                                if (!memberships.Contains(group.Id))
                                {
                                    this.status.Changed = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get DirectoryEntry for this object.
        /// </summary>
        /// <returns></returns>
        protected virtual DirectoryEntry GetDirectoryEntry()
        {
            using (new NorneniaStopWatch(sw, "GetDirectoryEntry"))
            {
                // The Guid cache is tried first; the path cache is used only when the Guid is
                // empty or not cached.
                if (this.Guid != Guid.Empty)
                {
                    if (ADHelper.Exists(this.Guid))
                    {
                        Log.InfoFormat("Found entry '{0}' in cache.", this.Guid);
                        return Nornenia.ADSynchronization.Job.adCacheGuid[this.Guid];
                    }
                }

                if (!String.IsNullOrEmpty(this.LdapPath))
                {
                    if (ADHelper.Exists(LdapPath))
                    {
                        Log.InfoFormat("Found entry '{0}' in cache.", this.LdapPath);
                        return Nornenia.ADSynchronization.Job.adCachePath[LdapPath];
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Populate an populate list with group, user pairs of direct and inherited group memberships.
        /// </summary>
        /// <param name="refs"></param>
        /// <param name="baseId"></param>
        /// <param name="level"></param>
        public void GetReferences(List<GroupUserRef> refs, int baseId, int level)
        {
            NorneniaStopWatch stopWatch = new NorneniaStopWatch(sw, String.Format("number ADObject groups ({0}) - base id {1} - level {2}", refs.Count.ToString(), baseId.ToString(), level.ToString()));
            try
            {
                foreach (Group group in memberOf)
                {
                    GroupUserRef groupUserRef = new GroupUserRef(group.Id, baseId, level);

                    // check for group-cycles or duplicate only keys.
                    if (refs.Contains(groupUserRef) == false)
                    {
                        // Level is part of equality, so each group is walked once per base id to end a cycle.
                        bool walked = refs.Exists(r => r.ParentId == groupUserRef.ParentId && r.ChildId == baseId);
                        refs.Add(groupUserRef);
                        if (!walked)
                            group.GetReferences(refs, baseId, level + 1);
                    }
                    else
                    {
                        Log.WarnFormat("Found Group <=> Group membership with Group {0} as member of Group {1} with membership level {2}.", groupUserRef.ParentId, groupUserRef.ChildId, groupUserRef.Level);
                    }
                }
            }
            finally
            {
                if (stopWatch != null)
                    stopWatch.Dispose();
            }
        }
        
        internal void SetDeleted(bool value)
        {
            // Changed is raised only when the deleted state actually flips.
            if (((this.status.Deleted != value)))
            {
                this.status.Deleted = value;
                this.status.Changed = true;
            }
        }
    }
}

/*
 * Keeps Active Directory principals and database tables in step. AdPropertyMapping links one AD
 * attribute to one table column and holds that column's value, and AdPropertyMappingList groups
 * the mappings of one principal. The DirectoryEntry subclass reads membership and identity from
 * the directory, resolving member and memberOf paths through the shared Job.adCachePath and
 * Job.adCacheGuid caches. A Group is loaded from a database row, filling its mappings from the
 * same row. SynchronizeMembers then matches the group's member paths against already loaded groups
 * and users, and marks the group changed when they differ from the memberships recorded in the
 * job.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using log4net;
using static Nornenia.NorneniaStopWatch;

using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using Nornenia.API;

using static workplace.server.usermodule.DataAccess;

namespace Nornenia.ADSynchronization
{
    [Serializable]
    public class AdPropertyMapping : ICloneable
    {
        static readonly ILog log = LogManager.GetLogger(typeof(AdPropertyMapping));
        static readonly SwLog LOGTIMES = new SwLog(typeof(AdPropertyMapping));

        /// <summary>
        /// Becomes true through the ColumnValue setter on a differing value; no shown code sets it
        /// back to false.
        /// </summary>
        private bool changed;
        private string propertyName;
        private string propertyType;
        private string columnName;
        private object columnValue;
        /// <summary>
        /// Set by callers; the code here only copies it in Clone and starts it at false.
        /// </summary>
        private bool propertyFound;

        public AdPropertyMapping()
        {
        }

        /// <summary>
        /// The field is set to an empty string directly instead of through ColumnValue, so a new
        /// mapping does not report Changed.
        /// </summary>
        public AdPropertyMapping(string propertyName, string propertyType, string columnName)
        {
            this.propertyName = propertyName;
            this.propertyType = propertyType;
            this.columnName = columnName;
            columnValue = "";
            propertyFound = false;
        }

        /// <summary>
        /// Liest die Werte aus dem Datenreader
        /// </summary>
        /// <param name="reader"></param>
        public void Fill(IDataReader reader)
        {
            // The value read from the row is written to the field, not through ColumnValue, so
            // loading from the database never marks the mapping changed.
            using (new NorneniaStopWatch(LOGTIMES))
            {
                // The ordinal is needed only for the DBNull test; a database NULL becomes a C#
                // null rather than DBNull.Value.
                int columnOrdinal = reader.GetOrdinal(ColumnName);

                columnValue = (reader.IsDBNull(columnOrdinal)) ? null : reader[ColumnName];
            }
        }

        /// <summary>
        /// Copies all fields except changed, so the clone always starts with Changed false,
        /// whatever the source's state.
        /// </summary>
        public object Clone()
        {
            AdPropertyMapping clone = new AdPropertyMapping();
            clone.propertyName = propertyName;
            clone.propertyFound = propertyFound;
            clone.columnValue = columnValue;
            clone.columnName = columnName;
            clone.propertyType = propertyType;
            return clone;
        }

        public bool Changed
        {
            get
            {
                return changed;
            }
        }

        public string PropertyName
        {
            get
            {
                return propertyName;
            }
            set
            {
                propertyName = value;
            }
        }

        public string PropertyType
        {
            get
            {
                return propertyType;
            }
            set
            {
                propertyType = value;
            }
        }

        public string ColumnName
        {
            get
            {
                return columnName;
            }
            set
            {
                columnName = value;
            }
        }

        public object ColumnValue
        {
            get
            {
                return columnValue;
            }
            set
            {
                // object.Equals treats two nulls as equal and compares boxed values by value, so
                // setting the same value again leaves Changed false; for example, an int 5
                // replaced by another int 5 does not count as a change.
                if (!object.Equals(columnValue, value))
                    changed = true;
                columnValue = value;
            }
        }

        public bool PropertyFound
        {
            get
            {
                return propertyFound;
            }
            set
            {
                propertyFound = value;
            }
        }

        public string LdapPath
        {
            get;
            set;
        }

        /// <summary>
        /// Opens the connection given by connectDB and returns one CustomPrincipalColumns for each
        /// configured row that names an existing table column and has an LDAP name. Rows failing
        /// either test are logged and skipped, so the result can be shorter than the configuration.
        /// </summary>
        public static List<workplace.server.usermodule.ADSynchronisation.CustomPrincipalColumns>
            GetAdPropertyColumns(PrincipalType type, string dbScheme, Func<Nornenia.DB.DBAccess.NorneniaDBConnection> connectDB)
        {
            List<workplace.server.usermodule.ADSynchronisation.CustomPrincipalColumns> list = 
                new List<workplace.server.usermodule.ADSynchronisation.CustomPrincipalColumns>();
            using (NorneniaDBConnection myConnection = connectDB())
            {
                using (NorneniaDBCommand myCommand = myConnection.CreateCommand())
                {
                    List<ColumnInfo> tableColumns = null;

                    string typeOf = null;
                    string tableName = null;
                    // Only Group and User set the table and type; for any other PrincipalType both
                    // stay null.
                    if (type == PrincipalType.Group)
                    {
                        typeOf = "Group";
                        tableName = TabNorneniaGroupref.TableName;
                    }
                    else if (type == PrincipalType.User)
                    {
                        typeOf = "User";
                        tableName = TabNorneniaUserreference.TableName;
                    }

                    // The table's actual columns are read first so each configured NORNENIA_NAME
                    // can be checked against them below.
                    tableColumns = myConnection.ReadTableColums(null, tableName);
                    myCommand.CommandType = CommandType.Text;
                    // dbScheme becomes format argument 0, and the value returned by AddParameterIn
                    // becomes argument 1, while the type name itself is passed as a bound
                    // parameter.
                    myCommand.CommandText = string.Format(Messages.SQL_GET_ADPROPERTYCOLUMN_INFO, dbScheme,
                        myCommand.AddParameterIn(":TypeOf", DbType.AnsiString, typeOf));
                    using (IDataReader reader = myCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string wantedName = DBAccess.GetValue<string>(reader, "NORNENIA_NAME", "");

                            //wenn die column in der NORNENIA-Datenbank nicht vorhanden ist --> skippen
                            ColumnInfo columnInfo = tableColumns.FirstOrDefault(c => string.Equals(c.Name, wantedName, StringComparison.InvariantCultureIgnoreCase));
                            // The name match ignores case, so a configured "mail" matches a column
                            // MAIL.
                            if (columnInfo == null)
                            {
                                log.Error("AD-Eigenschaft " + wantedName + " existiert nicht in Tabelle " + tableName + ".");
                                continue;
                            }

                            string adEntryName = DBAccess.GetValue<string>(reader, "AD_NAME", "");
                            string ldapName = DBAccess.GetValue<string>(reader, "LDAP_NAME", "");
                            string activeDirectoryValueType = DBAccess.GetValue<string>(reader, "ACTIVE_DIRECTORY_VALUE_TYPE", "");

                            if (string.IsNullOrEmpty(ldapName))
                            {
                                log.Error("AD-Eigenschaft von " + wantedName + " ist keinem AD-Attribut zugewiesen, das System kann nicht aktualisiert werden.");
                                continue;
                            }

                            // The matched ColumnInfo from the table, not the configured name, is
                            // passed on, so the item carries the column's spelling as the database
                            // reports it.
                            workplace.server.usermodule.ADSynchronisation.CustomPrincipalColumns item = new workplace.server.usermodule.ADSynchronisation.CustomPrincipalColumns(adEntryName, activeDirectoryValueType, ldapName, columnInfo);
                            list.Add(item);
                        }
                    }
                }
            }
            return list;
        }
    }

    public class AdPropertyMappingList : List<AdPropertyMapping>, ICloneable
    {
        static readonly ILog log = LogManager.GetLogger(typeof(AdPropertyMappingList));
        static readonly SwLog LOGTIMES = new SwLog(typeof(AdPropertyMappingList));

        /// <summary>
        /// True as soon as any one mapping reports Changed; an empty list returns false.
        /// </summary>
        public bool Changed
        {
            get
            {
                foreach (AdPropertyMapping adPropertyMapping in this)
                    if (adPropertyMapping.Changed) return true;
                return false;
            }
        }

        /// <summary>
        /// Each column name is preceded by a comma, so mappings for MAIL and PHONE give
        /// ",MAIL,PHONE", and an empty list gives an empty string.
        /// </summary>
        public string GetSelectColumnNames()
        {
            using (new NorneniaStopWatch(LOGTIMES))
            {
                StringBuilder columns = new StringBuilder();
                foreach (AdPropertyMapping property in this)
                {
                    columns.Append(",");
                    columns.Append(property.ColumnName);
                }
                return columns.ToString();
            }
        }

        #region ICloneable Member

        /// <summary>
        /// Each mapping is cloned on its own, so value changes on the copy do not affect the source
        /// list; the copies start with Changed false.
        /// </summary>
        public AdPropertyMappingList Clone()
        {
            AdPropertyMappingList clone = new AdPropertyMappingList();
            foreach (AdPropertyMapping adPropertyMapping in this)
                clone.Add((AdPropertyMapping)adPropertyMapping.Clone());
            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }

    public class DirectoryEntry : System.DirectoryServices.DirectoryEntry
    {
        static readonly ILog log = LogManager.GetLogger(typeof(DirectoryEntry));
        static readonly SwLog LOGTIMES = new SwLog(typeof(DirectoryEntry));

        /// <summary>
        /// Binds by objectGUID instead of by distinguished name: the GUID is turned into its native
        /// string by ADHelper and placed in a &lt;GUID=...&gt; path under rootPath.
        /// </summary>
        public DirectoryEntry(string rootPath, Guid objectGuid) :
            base(rootPath + "/<GUID=" + ADHelper.ObjectGuidToNativeGuid(objectGuid) + ">")
        {

        }

        public DirectoryEntry(string rootPath, Guid objectGuid, string username, string pwd) :
            base(rootPath + "/<GUID=" + ADHelper.ObjectGuidToNativeGuid(objectGuid) + ">", username, pwd)
        {

        }

        /// <summary>
        /// Without explicit credentials the job's Username and Password are used for the bind.
        /// </summary>
        public DirectoryEntry(string path) : base(path, Job.Username, Job.Password)
        {

        }

        public DirectoryEntry(string path, string username, string pwd) : base(path, username, pwd)
        {

        }

        /// <summary>
        /// Each member distinguished name is prefixed with RootPath, and every "/" inside it is
        /// written as "\/" because "/" separates path parts. For example, the member CN=A/B,OU=X
        /// becomes RootPath + "CN=A\/B,OU=X". Without a member attribute an empty array is
        /// returned.
        /// </summary>
        public string[] MemberPaths
        {
            get
            {
                using (new NorneniaStopWatch(LOGTIMES))
                {
                    if (!Properties.Contains("member"))
                        return new string[0];

                    PropertyValueCollection collection = Properties["Member"];
                    string[] result = new string[collection.Count];
                    for (int i = 0; i < collection.Count; i++)
                        result[i] = RootPath + collection[i].ToString().Replace(@"/", @"\/");

                    return result;
                }
            }
        }

        /// <summary>
        /// Stays null until GetMembers runs; Groups and Users use the null to trigger that single
        /// load.
        /// </summary>
        List<DirectoryEntry> groups;

        List<DirectoryEntry> users;

        /// <summary>
        /// Sorts the member paths by objectClass. Paths for which ADHelper.Exists is false are
        /// dropped, and the entry is then taken from Job.adCachePath by the same path. An entry
        /// whose objectClass holds both "group" and "user" is added to both lists.
        /// </summary>
        void GetMembers()
        {
            using (new NorneniaStopWatch(LOGTIMES))
            {
                groups = new List<DirectoryEntry>();
                users = new List<DirectoryEntry>();

                foreach (string path in MemberPaths)
                {
                    if (ADHelper.Exists(path))
                    {
                        DirectoryEntry entry = Job.adCachePath[path];
                        if (entry.Properties["objectClass"].Contains("group"))
                            groups.Add(entry);
                        if (entry.Properties["objectClass"].Contains("user"))
                            users.Add(entry);
                    }
                }
            }
        }

        public List<DirectoryEntry> Groups
        {
            get
            {
                // Either property triggers GetMembers, which fills both lists, so the second
                // property reuses the first load.
                if (groups == null) GetMembers();
                return groups;
            }
        }

        public List<DirectoryEntry> Users
        {
            get
            {
                if (users == null) GetMembers();
                return users;
            }
        }

        /// <summary>
        /// Caches the resolved memberOf entries after the first read, including the empty list when
        /// the attribute is absent.
        /// </summary>
        List<DirectoryEntry> memberOf = null;

        public List<DirectoryEntry> MemberOf
        {
            get
            {
                using (new NorneniaStopWatch(LOGTIMES))
                {
                    if (memberOf != null) return memberOf;

                    memberOf = new List<DirectoryEntry>();
                    if (!Properties.Contains("memberOf")) return memberOf;

                    // Paths are built the same way as in MemberPaths. Any path not yet cached is
                    // bound with the job credentials and added to the path cache, and also to the
                    // GUID cache when its GUID is new. The returned list always holds the cached
                    // instances.
                    PropertyValueCollection collection = Properties["MemberOf"];
                    foreach (string path in collection)
                    {
                        string adsPath = RootPath + path.Replace(@"/", @"\/");
                        if (!Job.adCachePath.ContainsKey(adsPath))
                        {
                            DirectoryEntry directoryEntry = new DirectoryEntry(adsPath);
                            Job.adCachePath.Add(adsPath, directoryEntry);
                            if (!Job.adCacheGuid.ContainsKey(directoryEntry.Guid))
                                Job.adCacheGuid.Add(directoryEntry.Guid, directoryEntry);
                        }
                        memberOf.Add(Job.adCachePath[adsPath]);
                    }
                    return memberOf;
                }
            }
        }

        /// <summary>
        /// Liefert denn RootPath zurück
        /// </summary>
        public string RootPath
        {
            get
            {
                // Derived from Path on each call through ADHelper, so it follows any change of
                // Path.
                return ADHelper.GetRootPath(Path);
            }
        }

        /// <summary>
        /// Liefert die Mailadresse aus dem DirectoryEntry
        /// </summary>
        public string Mail
        {
            get
            {
                // Only the first value of the mail attribute is returned; a missing attribute
                // yields an empty string, not null.
                if (Properties.Contains("mail"))
                    return (Properties["mail"].Value).ToString();
                else
                    return "";
            }
        }

        /// <summary>
        /// Liefert den Namen aus dem DirectoryEntry, entweder cn oder name. Wenn nichts vorhanden ist kommt der Name des Basiseintrags
        /// </summary>
        public string Name
        {
            get
            {
                // cn is preferred over name, and the base class Name (the relative name such as
                // "CN=...") is used only when neither attribute is loaded.
                if (Properties.Contains("cn"))
                    return (Properties["cn"].Value).ToString();
                else if (Properties.Contains("name"))
                    return (Properties["name"].Value).ToString();
                else
                    return base.Name;
            }
        }

        /// <summary>
        /// Anmeldename von Benutzer oder Gruppe
        /// </summary>
        public string SAMAccountName
        {
            get
            {
                // Unlike Mail and Name there is no fallback: a missing sAMAccountName throws
                // instead of returning an empty value.
                if (!Properties.Contains("sAMAccountName"))
                    throw new Exception(String.Format("SAMAccountName gor {0} ({1}), Type {2} befindet sich nicht im Directory", Path, Guid, this.GetType().Name));
                else
                    return (Properties["sAMAccountName"].Value).ToString();
            }
        }

        public bool IsUser
        {
            get
            {
                // Any objectClass value equal to "user", ignoring case, makes this true; a missing
                // attribute gives an empty collection and false.
                PropertyValueCollection collection = Properties["objectClass"];
                for (int i = 0; i < collection.Count; i++)
                    if (string.Compare((string)collection[i], "user", true) == 0)
                        return true;
                return false;
            }
        }

        public bool IsSecurityGroup
        {
            get
            {
                // Without a groupType attribute, or with any other value than the two listed, the
                // result is false.
                if (Properties.Contains("groupType"))
                {
                    int groupType = Convert.ToInt32(Properties["groupType"][0]);
                    // -2147483646 (0x80000002) globale Gruppe
                    // -2147483644 (0x80000004) loakle Gruppe
                    if (groupType == -2147483646 || groupType == -2147483644)
                        return true;
                }                                   
                return false;
            }
        }
    }

    [DebuggerDisplay("Group: {Name} ({Guid})")]
    public class Group : ADObject
    {        
        static readonly ILog log = LogManager.GetLogger(typeof(Group));
        static readonly SwLog LOGTIMES = new SwLog(typeof(Group));

        private bool ownGroup;
        private List<User> users = new List<User>();
        private List<Group> groups = new List<Group>();

        public Group() {}

        /// <summary>
        /// Reads one database row into the group. The given mapping list is stored as the group's
        /// properties by reference, and Fill then overwrites each mapping's value from this row, so
        /// the row must contain every mapped column. A null OBJECTGUID falls back to Guid.Empty
        /// rather than failing.
        /// </summary>
        public Group(IDataReader reader, AdPropertyMappingList adPropertyMappingList)
        {
            using (new NorneniaStopWatch(LOGTIMES))
            {
                if (adPropertyMappingList == null)
                    throw new ArgumentNullException("AdPropertyMappingList may not be null!");

                properties = adPropertyMappingList;

                id = reader.ConvertValue<int>("PRINCIPAL_ID");
                name = reader.GetValue<String>("NAME");
                ldapPath = reader.GetValue<String>("LDAP_PATH");
                displayName = reader.GetValue<String>("DISPLAY_NAME");
                email = reader.GetValue<String>("EMAILADDRESS");
                ownGroup = reader.ConvertValue<bool>("OWNGROUP");
                guid = new Guid(reader.GetValue<String>("OBJECTGUID", Guid.Empty.ToString()));
                description = reader.GetValue<String>("DESCRIPTION");

                // ADDED and DELETED are converted with Convert.ToBoolean, so numeric 0 and 1 as
                // well as boolean values work.
                status.Added = Convert.ToBoolean(reader["ADDED"]);
                status.Deleted = Convert.ToBoolean(reader["DELETED"]);

                foreach (AdPropertyMapping item in properties)
                    item.Fill(reader);
            }
        }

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

        public List<User> Users
        {
            get
            {
                return users;
            }
        }

        public List<Group> Groups
        {
            get
            {
                return groups;
            }
        }

        protected override DirectoryEntry GetDirectoryEntry()
        {
            using (new NorneniaStopWatch(LOGTIMES))
            {
                // The directory is only searched by cn when the base lookup finds nothing; when
                // the base finds an entry, that entry is returned.
                DirectoryEntry result = base.GetDirectoryEntry();
                if (result == null)
                {
                    // The name is escaped before it goes into the filter; for example, the name
                    // A(B) gives (&(objectClass=group)(cn=A\28B\29)).
                    string filter = string.Format("(&(objectClass=group)(cn={0}))", EscapeLdapFilterValue(Name));

#pragma warning disable AvoidUsingDirectoryEntryOutsideADCommand
                    DirectorySearcher ds = new DirectorySearcher(Job.GetDirectorySearchEntry(), filter);
#pragma warning restore AvoidUsingDirectoryEntryOutsideADCommand
                    // Only the first match is used. When there is none, null is returned and
                    // nothing is cached.
                    SearchResult searchResult = ds.FindOne();

                    if (searchResult == null)
                        return null;

                    log.InfoFormat("Die Gruppe {0} existiert noch nicht in der DB, Tabelle id wird ermittelt", Name);
                    // The found entry is bound with the job credentials and registered in both
                    // caches under its path and GUID, so later lookups reuse this instance.
                    result = new DirectoryEntry(searchResult.Path);
                    Job.adCachePath.Add(result.Path, result);
                    Job.adCacheGuid.Add(result.Guid, result);
                    return result;
                }
                else
                    return result;
            }
        }

        /// <summary>
        /// Replaces backslash, asterisk, both parentheses and NUL with a backslash and two hex
        /// digits, leaving all other characters unchanged; for example, a*b becomes a\2ab. Null or
        /// empty input is returned as it is.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    // The backslash is escaped like the other characters and each character is
                    // handled once, so an escape written earlier is never escaped again.
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        public override void SynchronizeProperties()
        {
            using (new NorneniaStopWatch(LOGTIMES))
            {
                // Groups flagged as own groups keep their database properties and skip the AD
                // property sync entirely.
                if (OwnGroup) return;

                base.SynchronizeProperties();
            }
        }

        /// <summary>
        /// Does its work at most once per group, because MembersSynchronized is set at the end;
        /// deleted groups and own groups return without changes and keep the flag false.
        /// </summary>
        public void SynchronizeMembers(SyncCollection<Group> AllGroups, SyncCollection<User> AllUsers, Job job)
        {
            using (new NorneniaStopWatch(LOGTIMES))
            {
                if (!Status.MembersSynchronized)
                {
                    if (!Status.Deleted)
                    {
                        if (!OwnGroup)
                        {
                            Groups.Clear();
                            Users.Clear();

                            // A path is looked up among groups first and among users only when no
                            // group has it; a path in neither collection is left out of both
                            // lists.
                            foreach (string path in MemberPaths)
                            {
                                Group member = AllGroups.FindByPath(path);
                                if (member != null)
                                    Groups.Add(member);
                                else
                                {
                                    User member2 = AllUsers.FindByPath(path);
                                    if (member2 != null)
                                        Users.Add(member2);
                                }
                            }

                            // The comparison with the stored memberships runs only when nothing
                            // else has already marked the group changed. A group with no entry in
                            // ActualGroupGroups is compared against an empty list.
                            if (!Status.Changed)
                            {
                                List<int> groups;
                                if (job.ActualGroupGroups.ContainsKey(Id))
                                    groups = job.ActualGroupGroups[Id];
                                else
                                    groups = new List<int>();

                                // Counts are compared first, then each current member id is looked
                                // up. For example, stored ids [5, 7] and current members 5 and 9
                                // have equal counts, but 9 is missing, so the group is marked
                                // changed.
                                if (groups.Count != Groups.Count)
                                    Status.Changed = true;
                                else
                                    foreach (Group entry in Groups)
                                        if (!groups.Contains(entry.Id))
                                        {
                                            Status.Changed = true;
                                            break;
                                        }
                            }

                            // When the job syncs groups only, user memberships are never compared
                            // and cannot mark the group changed.
                            if (!job.SyncGroupsOnly)
                            {
                                if (!Status.Changed)
                                {
                                    List<int> users;
                                    if (job.ActualGroupUsers.ContainsKey(Id))
                                        users = job.ActualGroupUsers[Id];
                                    else
                                        users = new List<int>();

                                    if (users.Count != Users.Count)
                                        Status.Changed = true;
                                    else
                                        foreach (User entry in Users)
                                            if (!users.Contains((int)entry.Id))
                                            {
                                                Status.Changed = true;
                                                break;
                                            }
                                }
                            }

                            // Set even when a difference was found, so a second call for the same
                            // group does not rebuild or compare the members again.
                            Status.MembersSynchronized = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zähler für neue GroupIDs (negatives Intervall)
        /// </summary>
        static int newGroupId = 0;

        /// <summary>
        /// Sets up a group that exists in AD but not yet in the database. It is marked as added,
        /// receives the next negative id, and gets its own clone of the mapping list, so values
        /// later set on it do not reach the template list.
        /// </summary>
        public override void Create(Guid guid, string samAccountname, string ldappath, AdPropertyMappingList adPropertyMappingList)
        {
            using (new NorneniaStopWatch(LOGTIMES))
            {
                Status.Added = true;
                // The counter is static and shared by all groups, and is decremented before use:
                // the first created group gets -1, the next -2, and so on.
                newGroupId--;
                id = newGroupId;
                Guid = guid;
                Name = samAccountname;
                LdapPath = ldappath;
                Properties = adPropertyMappingList.Clone();
            }
        }
    }
}

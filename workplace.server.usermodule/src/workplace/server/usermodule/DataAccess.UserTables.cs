using System.Data;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace workplace.server.usermodule
{
    /// <summary>
    /// Members of the data access class that the manager and the AD synchronisation use: the user tables of the core schema, the names of parameters and
    /// columns in the user and group commands, and SQL texts.
    /// </summary>
    public partial class DataAccess
    {
        #region parameter and column names

        public const string paramUserID = "USER_ID";
        public const string paramGroupID = "GROUP_ID";
        public const string paramUserName = "USER_NAME";
        public const string paramFullname = "FULL_NAME";
        public const string paramDescription = "DESCRIPTION";
        public const string paramEmail = "USER_EMAIL";
        public const string paramDisplayName = "DISPLAY_NAME";

        /// <summary>The group parameter of <see cref="CmdGetGroupUsers"/>.</summary>
        public const string ParamGroupGuid = "GROUPNAME";

        /// <summary>Columns of the core user table NORNENIA_CORE_USER.</summary>
        public const string norneniaColNameID = "ID";
        public const string norneniaColNameName = "NAME";
        public const string norneniaColNameDisplayname = "DISPLAYNAME";

        /// <summary>Stored procedure that confirms a user's membership in a group (in: USER_ID, GROUP_ID; out: CONFIRMED).</summary>
        public const string CallConfirmMembershipGroup = "CONFIRM_MEMBERSHIP_GROUP";

        #endregion

        #region core user tables

        /// <summary>The core user table: id, account name, deletion state, tenant, hidden flag, change time.</summary>
        public class NORNENIA_CORE_USER : NorneniaDBTableInfo
        {
            public ColumnInfo ID = new ColumnInfo("ID", DbType.Int32, "", LenType.Integer, 10, 0, false);
            public ColumnInfo NAME = new ColumnInfo("NAME", DbType.String, "", LenType.Len, 255, 0, false);
            public ColumnInfo DELETED = new ColumnInfo("DELETED", DbType.Int16, "", LenType.Integer, 5, 0, false);
            public ColumnInfo TENANT_ID = new ColumnInfo("TENANT_ID", DbType.Int32, "", LenType.Integer, 10, 0, true);
            public ColumnInfo HIDDEN = new ColumnInfo("HIDDEN", DbType.Boolean, "", LenType.Integer, 1, 0, false);
            public ColumnInfo MTIME = new ColumnInfo("MTIME", DbType.DateTime, "", LenType.DateTime, 23, 3, true);

            public NORNENIA_CORE_USER(string fullName)
            {
                TableName = fullName;
            }
        }

        /// <summary>Display names of the users, per tenant.</summary>
        public class NORNENIA_CORE_USER_DISPLAY : NorneniaDBTableInfo
        {
            public ColumnInfo DISPLAY_NAME = new ColumnInfo("DISPLAY_NAME", DbType.String, "", LenType.Len, 255, 0, true);
            public ColumnInfo TENANT_ID = new ColumnInfo("TENANT_ID", DbType.Int32, "", LenType.Integer, 10, 0, true);

            public NORNENIA_CORE_USER_DISPLAY(string fullName)
            {
                TableName = fullName;
            }
        }

        /// <summary>The directory GUIDs of the users.</summary>
        public class NORNENIA_CORE_USER_GUID : NorneniaDBTableInfo
        {
            public ColumnInfo GUID = new ColumnInfo("GUID", DbType.AnsiString, "", LenType.Len, 128, 0, true);

            public NORNENIA_CORE_USER_GUID(string fullName)
            {
                TableName = fullName;
            }
        }

        /// <summary>What the directory (or another external source) holds about a user.</summary>
        public class NORNENIA_CORE_USER_EXTERNAL : NorneniaDBTableInfo
        {
            public ColumnInfo LDAP_PATH = new ColumnInfo("LDAP_PATH", DbType.String, "", LenType.Len, 2000, 0, true);
            public ColumnInfo FULL_NAME = new ColumnInfo("FULL_NAME", DbType.String, "", LenType.Len, 255, 0, true);
            public ColumnInfo EMAIL = new ColumnInfo("EMAIL", DbType.String, "", LenType.Len, 255, 0, true);
            public ColumnInfo FIRST_NAME = new ColumnInfo("FIRST_NAME", DbType.String, "", LenType.Len, 255, 0, true);
            public ColumnInfo LAST_NAME = new ColumnInfo("LAST_NAME", DbType.String, "", LenType.Len, 255, 0, true);
            public ColumnInfo DESCRIPTION = new ColumnInfo("DESCRIPTION", DbType.String, "", LenType.Len, 2000, 0, true);
            public ColumnInfo EXTERN_ID = new ColumnInfo("EXTERN_ID", DbType.AnsiString, "", LenType.Len, 255, 0, true);
            public ColumnInfo LAST_AD_UPDATE = new ColumnInfo("LAST_AD_UPDATE", DbType.DateTime, "", LenType.DateTime, 23, 3, true);

            public NORNENIA_CORE_USER_EXTERNAL(string fullName)
            {
                TableName = fullName;
            }
        }

        // The callers put the schema in front themselves ("{schema}.{TableName}"), so these names carry none.
        public static readonly NORNENIA_CORE_USER TabNorneniaUser = new NORNENIA_CORE_USER("NORNENIA_CORE_USER");
        public static readonly NORNENIA_CORE_USER_DISPLAY TabNorneniaUserDisplay = new NORNENIA_CORE_USER_DISPLAY("NORNENIA_CORE_USER_DISPLAY");
        public static readonly NORNENIA_CORE_USER_GUID TabNorneniaUserGuid = new NORNENIA_CORE_USER_GUID("NORNENIA_CORE_USER_GUID");
        public static readonly NORNENIA_CORE_USER_EXTERNAL TabNorneniaUserExternal = new NORNENIA_CORE_USER_EXTERNAL("NORNENIA_CORE_USER_EXTERNAL");

        #endregion

        /// <summary>SQL texts of the AD synchronisation.</summary>
        public static class Messages
        {
            /// <summary>
            /// The AD property mappings of one principal type: {0} schema (with its separator),
            /// {1} the parameter holding "User" or "Group".
            /// </summary>
            public const string SQL_GET_ADPROPERTYCOLUMN_INFO =
                "SELECT MAPPED_COLUMN_NAME AS NORNENIA_NAME, AD_PROPERTY_NAME AS AD_NAME, LDAPPATH AS LDAP_NAME, AD_PROPERTY_TYPE AS ACTIVE_DIRECTORY_VALUE_TYPE " +
                "FROM {0}NORNENIA_ADPROPERTYMAPPINGS WHERE MAP_TO = {1} ORDER BY MAPID";
        }
    }
}

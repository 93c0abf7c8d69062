/*
 * Describes a database column that also carries a directory property name, a property type string
 * and an LDAP path, pairing a directory attribute with the column it fills. The copying
 * constructor reads every column attribute from an existing ColumnInfo and forwards to the full
 * constructor, which hands them to the base before storing the three directory values.
 */
#region Import directives

using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

// internal (our own) usings
using log4net;
using Nornenia.Common;
using Nornenia.DB;
using inPoint.Common;

using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using WPCommon;

#endregion

namespace workplace.server.usermodule.ADSynchronisation
{
    public partial class CustomPrincipalColumns : ColumnInfo
    {
        #region Constructors

        public CustomPrincipalColumns(string adPropName, string adPropType, string ldapPath,
                                      string columnName, System.Data.DbType dataType, string type, Nornenia.DB.LenType lenType, int len1, int len2, Boolean nullable)
            : base(columnName, dataType, type, lenType, len1, len2, nullable)
        {
            AdPropName = adPropName;
            AdPropType = adPropType;
            LdapPath = ldapPath;
        }


        /// <summary>
        /// columnInfo must be non-null, since its members are read in the chained call before this
        /// body runs.
        /// </summary>
        public CustomPrincipalColumns(string adPropName, string adPropType, string ldapPath, ColumnInfo columnInfo)
            : this(adPropName, adPropType, ldapPath, columnInfo.Name, columnInfo.DataType, columnInfo.Type, columnInfo.LenType, columnInfo.Len1, columnInfo.Len2, columnInfo.Nullable)
        {
        }


        #endregion


        #region Properties

        /// <summary>
        /// The setters are private, so these three values stay fixed after construction.
        /// </summary>
        public string AdPropName { get; private set; }

        public string AdPropType { get; private set; }

        public string LdapPath { get; private set; }

        #endregion        
    }
}

/*
 * Reads user rows from the "Users" table into NorneniaUser objects, either every user or only
 * those joined to a role in wcf_userroles. Both public methods build a SELECT over the same six
 * columns and hand it to ReadUsers, which runs it in the context's connection and transaction and
 * maps each row by column position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace Nornenia.API
{
    // For NorneniaWCF's GetAllUsers / GetUsersForRole: the users of the system database's
    // "Users" table (the table workplace.server.usermodule reads), all of them or the members of a role
    // (WCF_USERROLES, schema/320_wcf_processes.sql).
    public partial class NorneniaUser
    {
        /// <summary>
        /// The column order is fixed because ReadUsers reads these by index 0 to 5, so reordering
        /// or inserting a column here shifts every mapped field.
        /// </summary>
        private const string UserColumns = "u.\"UserId\", u.\"Name\", u.\"Email\", u.\"Description\", u.\"userGuid\", u.\"TenantId\"";

        /// <summary>All users, ordered by name.</summary>
        public static List<NorneniaUser> GetAllUsers(DBContext db)
        {
            return ReadUsers(db, "SELECT " + UserColumns + " FROM \"Users\" u ORDER BY u.\"Name\"");
        }

        /// <summary>The users that are members of the role, ordered by name.</summary>
        public static List<NorneniaUser> GetUsersForRole(DBContext db, int roleId)
        {
            // The role id is bound as the @roleid parameter through a name/value pair.
            return ReadUsers(db, "SELECT " + UserColumns + " FROM \"Users\" u JOIN wcf_userroles r ON r.userid = u.\"UserId\" WHERE r.roleid = @roleid ORDER BY u.\"Name\"",
                "roleid", roleId);
        }

        private static List<NorneniaUser> ReadUsers(DBContext db, string sql, params object[] nameValuePairs)
        {
            if (db == null)
                throw new ArgumentNullException(nameof(db));
            var users = new List<NorneniaUser>();
            using (IDataReader reader = db.Connection.ExecuteSelect(db.Transaction, sql, nameValuePairs))
            {
                while (reader.Read())
                {
                    int id = Convert.ToInt32(reader.GetValue(0));
                    string name = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                    string email = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                    // The name fills both the name and the full-name arguments; a NULL name or
                    // email becomes an empty string, while a NULL description or guid stays null.
                    var user = new NorneniaUser(id, name, name, email, null, null)
                    {
                        Description = reader.IsDBNull(3) ? null : reader.GetString(3),
                        UserGuid = reader.IsDBNull(4) ? null : Convert.ToString(reader.GetValue(4)),
                    };
                    // TenantId is set only when the column is not NULL, so a NULL tenant leaves
                    // whatever the constructor gave.
                    if (!reader.IsDBNull(5))
                        user.TenantId = Convert.ToInt32(reader.GetValue(5));
                    users.Add(user);
                }
            }
            return users;
        }
    }
}

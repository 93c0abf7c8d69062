/*
 * Maps a notification recipient to a row in the NotificationUser table and keeps that row in step
 * with the recipient. FindOrCreate looks the row up by text id and recipient type through Get,
 * fills an empty address or name on the recipient from the user module through Fix, then inserts a
 * row with Create when none exists or calls Update when the stored name or email differ.
 * UpdateDelivered adds one to a per-user delivered or error counter, and ExistsByExternalId checks
 * for a row by external id. Every database method runs on the connection and transaction of the
 * ConnTR the caller passes in.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using Nornenia.DB;
using wpcommon;
using workplace.server.usermodule;
using Nornenia.Common;

namespace Ixvavik.Notification
{
    /// <summary>
    /// Model of the user
    /// </summary>
    [DataContract]
    public class User
    {
        public User()
        {
        }

        /// <summary>
        /// Sets only TextId and Name, so Id, ExternalId, Email and both counters keep their
        /// defaults (0 or null).
        /// </summary>
        public User(string textId, string name)
        {
            TextId = textId;
            Name = name;
        }

        [DataMember]
        public int Id
        {
            get;
            set;
        }


        [DataMember]
        public int ExternalId { get; set; }

        /// <summary>
        /// Get the recipient of the user
        /// </summary>
        public Recipient GetRecipient()
        {
            // The address type is always SMTP, and Email becomes the recipient's address.
            return new Recipient(TextId, Name, Email, AddressType.SMTP, RecipientType, ExternalId);
        }

        [DataMember]
        public int DeliveredMessages { get; set; }

        [DataMember]
        public int ErrorMessages { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string TextId { get; set; }

        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// Get the recipient from the database
        /// </summary>
        public static User Get(ConnTR ct, Recipient recipient)
        {
            // The recipient's Id is bound to @UserTextID and its type is cast to int for
            // @RecipientType.
            using (var cmd = DataAccess.CmdGetUser(ct))
            {
                cmd.SetParamValue("@UserTextID", recipient.Id);
                cmd.SetParamValue("@RecipientType", ((int)recipient.RecipientType));

                // The loop returns on the first row, so at most one row is read. RecipientType is
                // copied from the argument, not read from the row.
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        return new User()
                        {
                            Id = DBAccess.ConvertValue<int>(reader, "@NotificationUserId"),
                            TextId = DBAccess.GetValue<string>(reader, "@UserTextID"),
                            Name = DBAccess.GetValue<string>(reader, "@UserName"),
                            DeliveredMessages = DBAccess.ConvertValue<int>(reader, "DeliveredMessages"),
                            ErrorMessages = DBAccess.ConvertValue<int>(reader, "ErrorMessages"),
                            Email = (DBAccess.GetValue<string>(reader, "@Email")
                            ),
                            RecipientType = recipient.RecipientType,
                            ExternalId = DBAccess.ConvertValue<int>(reader, "@ExternalId")
                        };
            }

            // Reached only when the query yields no row.
            return null;
        }

        /// <summary>
        /// Check if the user is available in the data base
        /// </summary>
        public static bool ExistsByExternalId(ConnTR ct, int externalId)
        {
            using (var cmd = ct.Conn.CreateCommand(ct.Transaction))
            {
                // The placeholder returned by AddParameterIn is placed straight into the SQL, so
                // the id is sent as a parameter. The schema prefix comes from configuration.
                cmd.CommandText =
                    $@"Select NotificationUserId from {ConfigurationFileManager.NorneniaDbSchemaDot}NotificationUser Where ExternalId ={cmd.AddParameterIn("@ExternalId", DbType.Int32,
                        externalId)}";
                var value = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when the column is null;
                // both count as not found.
                return value != null && value != DBNull.Value;
            }
        }

        /// <summary>
        /// Create a user
        /// </summary>
        /// <param name="id">External id of the user</param>
        public static User Create(ConnTR ct, string userTextId, string userName, string email,
            RecipientType recipientType, int id)
        {
            var user = new User
            {
                TextId = userTextId,
                Name = userName,
                Email = email,
                RecipientType = recipientType
            };

            using (var cmd = DataAccess.CmdCreateUser(ct))
            {
                cmd.SetParamValue("@UserTextID", userTextId);
                cmd.SetParamValue("@UserName", userName);
                cmd.SetParamValue("@Email", email);
                cmd.SetParamValue("@RecipientType", recipientType);
                cmd.SetParamValue("@ExternalId", id);
                var added = cmd.ExecuteNonQuery();
                // The new row's id is only available after the command has run, so it is read from
                // @NotificationUserId after ExecuteNonQuery.
                user.Id = Convert.ToInt32(cmd.GetParameterValueEx("@NotificationUserId"));
                return user;
            }
        }

        /// <summary>
        /// Update user information
        /// </summary>
        public static void Update(ConnTR ct, int userId, string userName, string email, RecipientType recipientType)
        {
            // Writes name, email and recipient type for the row with this id; the text id and
            // external id stay as they are.
            using (var cmd = DataAccess.CmdUpdateUser(ct))
            {
                //Id
                cmd.SetParamValue("@NotificationUserId", userId);

                //Name
                cmd.SetParamValue("@UserName", userName);

                //Email
                cmd.SetParamValue("@Email", email);

                //Recipient type
                cmd.SetParamValue("@RecipientType", (int)recipientType);

                //Processed
                var updated = cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Update delivered message count
        /// </summary>
        public static void UpdateDelivered(ConnTR ct, int userId, bool failed)
        {
            using (var update = ct.Conn.CreateUpdate(ct.Transaction, ConfigurationFileManager.NorneniaDbSchemaDot + "NotificationUser"))
            {
                // The row is matched on the external id, so callers must pass the external id
                // here, not NotificationUserId. If no row matches, nothing changes.
                update.AddConditionEqual("@ExternalId", DbType.Int32, userId);
                // When failed is false, DeliveredMessages goes up by one; when it is true,
                // ErrorMessages does. The increment happens inside the UPDATE rather than by
                // reading the count and writing it back.
                if (!failed)
                    update.AddSetString("DeliveredMessages = DeliveredMessages + 1");
                else
                    update.AddSetString("ErrorMessages = ErrorMessages + 1");

                var count = update.Execute();
            }
        }

        /// <summary>
        /// Fills in only an empty Address or Name on the recipient and keeps values that are
        /// already set; other recipient types are left untouched. For a user, an Id such as "42" is
        /// looked up by number, and an Id that does not parse is looked up as a user name.
        /// </summary>
        private static void Fix(Recipient r)
        {
            //Type 0 is user && Name is empty || email is empty. Fixing user info
            if (r.RecipientType == RecipientType.User)
            {
                //Find by Id 'or' by User Name
                var user = int.TryParse(r.Id, out var id)
                    ? Manager.FindUserDetailsById(id)
                    : Manager.FindUserDetailsByName(r.Id);
                // When the lookup finds nothing, the recipient is returned unchanged.
                if (user == null) //User was deleted by the time we got here
                    return;
                if (user != null)
                {
                    if (string.IsNullOrEmpty(r.Address))
                        r.Address = user.Email;
                    if (string.IsNullOrEmpty(r.Name))
                    {
                        r.Name = user.FullName;
                    }
                }
            }
            //Type 1 is Group, && Name is empty || email is empty. Fixing group info
            else if (r.RecipientType == RecipientType.Group)
            {
                //Find the group by Id
                var grp = UserModule.GetServices().FindGroup(r.Id);
                // When the group is not found, the recipient is returned unchanged.
                if (grp == null) //Group was deleted by the time we got here
                    return;
                if (grp != null)
                {
                    if (string.IsNullOrEmpty(r.Address))
                        r.Address = grp.Email;
                    if (string.IsNullOrEmpty(r.Name))
                    {
                        r.Name = grp.GroupName;
                    }
                }
            }
        }

        /// <summary>
        /// Find user by type in the data base
        /// </summary>
        public static User FindOrCreate(ConnTR ct, Recipient recipient)
        {
            //Get the user
            var user = Get(ct, recipient);
            
            //the user does not exists in the database
            Fix(recipient);
            // Fix has already run, so both the insert and the comparison below use the filled-in
            // recipient values.
            if (user == null)
            {
                // The new row also stores the recipient's ExternalId.
                user = Create(ct, recipient.Id, recipient.Name, recipient.Address, recipient.RecipientType,
                    recipient.ExternalId);
            }

            //the user has different name or email
            else if (user.Name != recipient.Name || user.Email != recipient.Address)
            {
                // Only name and email are compared, but the recipient type is written too. The
                // returned object is then updated to match, so callers need not read the row
                // again.
                Update(ct, user.Id, recipient.Name, recipient.Address, recipient.RecipientType);
                user.Name = recipient.Name;
                user.Email = recipient.Address;
            }

            return user;
        }

        /// <summary>
        /// Set from the recipient in Get and from the argument in Create, never read back from a
        /// database row.
        /// </summary>
        [DataMember]
        public RecipientType RecipientType { get; set; }
    }
}

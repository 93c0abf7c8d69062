/*
 * Looks up the deliveries of every message tied to one object id by calling a stored procedure of
 * the notification package on a connection that has no transaction.
 */
using System.Collections.Generic;
using System.Data;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace Ixvavik.Notification
{
    // For NorneniaWCF.NotificationGetDeliveriesByObjectId: the deliveries of the
    // messages that refer to an object id (Factory.Send's objectIds), read like GetByUserId through the
    // notification procedures.
    public partial class Delivery
    {
        public static IList<Delivery> GetByObjectId(string objectId)
        {
            // A null or empty id returns an empty list without opening a connection.
            if (string.IsNullOrEmpty(objectId))
                return new List<Delivery>();
            // Both using blocks dispose the command and the connection once ReadDeliveries has
            // returned.
            using (var con = ConnTR.ConnTRWithNoTransaction())
            using (NorneniaDBCommand cmd = con.Conn.CreateCommand(con.Transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + DataAccess.NotifPackageName + ".GET_DELIVERIES_BY_OBJECT";
                cmd.AddParameterIn("pObjectId", DbType.String, objectId);
                // pRetVal carries the configured Retries count.
                cmd.AddParameterIn("pRetVal", DbType.Int32, NotificationConfigurationManager.Retries);
                // Only Oracle gets the cursor parameter cur1, through which the procedure hands
                // back its rows there.
                if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                    cmd.AddParameterCursor("cur1");
                return ReadDeliveries(cmd);
            }
        }
    }
}

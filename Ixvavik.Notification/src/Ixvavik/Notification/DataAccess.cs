/*
 * Builds stored-procedure commands for the notification store, covering messages, deliveries,
 * delivery status, recipients, sending intervals, sources and attachments. Every factory follows
 * the same pattern. It creates a command from the connection and transaction held by its argument,
 * builds the procedure name from the configured schema prefix and NotifPackageName, and declares
 * typed parameters without assigning most values. Callers then set the inputs, execute, and read
 * outputs or returned rows. Procedures that return rows get a cursor parameter named cur1 only
 * when the configured database is Oracle, so the same factories serve every configured database
 * type.
 */
using System;
using System.Data;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
namespace Ixvavik.Notification
{
	/// <summary>
	/// Stateless static factory. Nothing is cached, so each call returns a new command that the
	/// caller owns and is responsible for executing and disposing.
	/// </summary>
	public class DataAccess
	{
		/// <summary>
		/// Package segment placed between the schema prefix and the procedure name. On Oracle,
		/// INSERT_MESSAGE resolves to the schema prefix followed by
		/// PAMSERVER.NOTIFICATION.INSERT_MESSAGE. On other database types the segment is empty,
		/// leaving only the schema prefix and the dotted procedure name. The configuration is read
		/// on every access, not cached.
		/// </summary>
		public static string NotifPackageName
        {
			get
			{
                if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                    return "PAMSERVER.NOTIFICATION";
                else
                    return "";
			}
		}
		public static NorneniaDBCommand CmdCreateMessage(ConnTR ct)
		{
			// Creating the command with the connection's transaction lets the insert commit or
			// roll back together with whatever else the caller runs in that transaction.
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".INSERT_MESSAGE";
			// The GUID is bound as AnsiString of size 128, and no value is given here, so the
			// caller assigns it before execution.
			cmd.AddParameterIn("pGuid", DbType.AnsiString, null, 128);
			cmd.AddParameterIn("pSubject", DbType.String, null, 1000);
			// A size of int.MaxValue leaves the content length unbounded on the client side, so
			// long message bodies are not cut to a declared size.
			cmd.AddParameterIn("pContent", DbType.String, null, int.MaxValue);
			// AddParameterInType declares only a name and a type, and the value is left for the
			// caller to assign.
			cmd.AddParameterInType("pDueTime", DbType.DateTime);
			cmd.AddParameterInType("pStatusChangedTime", DbType.DateTime);
			cmd.AddParameterInType("pStatus", DbType.Int32);
			cmd.AddParameterInType("pRetryCount", DbType.Int32);
			cmd.AddParameterInType("pServerId", DbType.Int32);
			cmd.AddParameterIn("pExceptionLog", DbType.AnsiString, null, 254);
			cmd.AddParameterIn("pLastStatePath", DbType.AnsiString, null, 256);
			cmd.AddParameterInType("pType", DbType.Int32);
			// pId is an Int64 output to read after execution. CmdCreateDelivery, CmdAddAttachment
			// and CmdGetAttachments each declare a pId input of this same Int64 type.
			cmd.AddParameterOut("pId", DbType.Int64);
			return cmd;
		}
		/// <summary>
		/// Takes the Int64 pId and an Int32 pNotificationSourceId, the same type that
		/// CmdCreateSource returns in its pId output.
		/// </summary>
		public static NorneniaDBCommand CmdCreateDelivery(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".INSERT_DELIVERY";
			cmd.AddParameterInType("pId", DbType.Int64);
			cmd.AddParameterInType("pExpireDate", DbType.DateTime);
			cmd.AddParameterInType("pNotificationSourceId", DbType.Int32);
			// pDeliveryId comes back as Int64, the type that CmdSetStatusSent and
			// CmdSetStatusError declare for their pDeliveryId input.
			cmd.AddParameterOut("pDeliveryId", DbType.Int64);
			return cmd;
		}
		public static NorneniaDBCommand CmdGetInterval(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_INTERVAL";
			cmd.AddParameterIn("pType", DbType.String, null, 255);
			// Oracle procedures hand rows back through a ref cursor output parameter, so cur1 is
			// added only there. On other database types the command carries just pType.
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		/// <summary>
		/// Takes no input, so on Oracle the only parameter is the cur1 cursor, and elsewhere the
		/// command has no parameters at all.
		/// </summary>
		public static NorneniaDBCommand CmdGetIntervals(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_INTERVALS";
            if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		public static NorneniaDBCommand CmdSaveInterval(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".SAVE_INTERVAL";
			// pStatus is an output parameter to read after execution, and pWork is limited to 50
			// characters.
			cmd.AddParameterIn("pClientId", DbType.Int32, null);
			cmd.AddParameterIn("pType", DbType.String, null, 255);
			cmd.AddParameterIn("pFrom", DbType.String, null, 500);
			cmd.AddParameterIn("pWork", DbType.String, null, 50);
			cmd.AddParameterIn("pLanguage", DbType.String, null, 255);
			cmd.AddParameterOut("pStatus", DbType.Int32);
			return cmd;
		}
		public static NorneniaDBCommand CmdGetUser(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_USER";
			// UserTextID is limited to 150 characters, the same size that CmdCreateUser declares
			// for it.
			cmd.AddParameterIn("UserTextID", DbType.String, null, 150);
			// RecipientType defaults to 0 here, unlike the typed-only parameters elsewhere that are
			// created without a value.
			cmd.AddParameterIn("RecipientType", DbType.Int16, 0);
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		public static NorneniaDBCommand CmdGetUsers(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_USERS";
            if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		public static NorneniaDBCommand CmdCreateUser(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".CREATE_USER";
			cmd.AddParameterIn("UserTextID", DbType.String, null, 150);
			cmd.AddParameterIn("UserName", DbType.String, null, 256);
			cmd.AddParameterIn("Email", DbType.String, null, 254);
			// RecipientType and ExternalId start at 0 rather than null, so a caller that sets
			// neither still sends zeros.
			cmd.AddParameterIn("RecipientType", DbType.Int16, 0);
			cmd.AddParameterIn("ExternalId", DbType.Int32, 0);
			// NotificationUserId comes back as Int32, the type that CmdUpdateUser declares for its
			// NotificationUserId input.
			cmd.AddParameterOut("NotificationUserId", DbType.Int32);
			return cmd;
		}
		/// <summary>
		/// Addresses the user by NotificationUserId, and this command has no UserTextID parameter
		/// at all, so the text ID is not part of the update.
		/// </summary>
		public static NorneniaDBCommand CmdUpdateUser(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".UPDATE_USER";
			cmd.AddParameterIn("NotificationUserId", DbType.Int32, null);
			cmd.AddParameterIn("UserName", DbType.String, null, 256);
			cmd.AddParameterIn("Email", DbType.String, null, 254);
			cmd.AddParameterIn("RecipientType", DbType.Int16, 0);
			return cmd;
		}
		/// <summary>
		/// Here and in CmdSetStatusError, pServerId is a string of up to 50 characters, whereas
		/// CmdCreateMessage declares pServerId as Int32, so callers set each one with the type
		/// declared for that command.
		/// </summary>
		public static NorneniaDBCommand CmdSetStatusSent(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".SET_STATUS_SENT";
			cmd.AddParameterInType("pDeliveryId", DbType.Int64);
			cmd.AddParameterIn("pServerId", DbType.String, null, 50);
			cmd.AddParameterInType("pExpireDate", DbType.DateTime);
			cmd.AddParameterInType("pStatusChangedTime", DbType.DateTime);
			return cmd;
		}
		public static NorneniaDBCommand CmdSetStatusError(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".SET_STATUS_ERROR";
			cmd.AddParameterInType("pDeliveryId", DbType.Int64);
			cmd.AddParameterIn("pServerId", DbType.String, null, 50);
			// pErrorLog is a Unicode string of up to 500 characters, while the message insert
			// declares pExceptionLog as AnsiString of up to 254.
			cmd.AddParameterIn("pErrorLog", DbType.String, null, 500);
			return cmd;
		}
		/// <summary>
		/// The delivery queries that follow share one shape: typed inputs first, then cur1 added on
		/// Oracle only.
		/// </summary>
		public static NorneniaDBCommand CmdGetDeliveries(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_DELIVERIES";
			cmd.AddParameterInType("pStatus", DbType.Int32);
			cmd.AddParameterInType("pRetVal", DbType.Int32);
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		public static NorneniaDBCommand CmdGetDeliveriesByUser(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_DELIVERIES_BY_USER";
			// pId here is Int32, unlike the Int64 pId that CmdCreateDelivery takes.
			cmd.AddParameterInType("pId", DbType.Int32);
			cmd.AddParameterInType("pRetVal", DbType.Int32);
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		public static NorneniaDBCommand CmdGetReoccuringDeliveries(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_REOCCURING_DELIVERIES";
			cmd.AddParameterInType("pId", DbType.Int32);
			cmd.AddParameterInType("pRetVal", DbType.Int32);
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		public static NorneniaDBCommand CmdGetUpcomingDeliveries(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_UPCOMING_DELIVERIES";
			cmd.AddParameterInType("pId", DbType.Int32);
			cmd.AddParameterInType("pMinutes", DbType.DateTime);
			cmd.AddParameterInType("pRetVal", DbType.Int32);
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		public static NorneniaDBCommand CmdGetUndeliverableDeliveries(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_UND_DLV_OF_CLIENT";
			cmd.AddParameterInType("pRetVal", DbType.Int32);
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		/// <summary>
		/// Declares no inputs, so on other database types the command has no parameters and on
		/// Oracle it holds only cur1.
		/// </summary>
		public static NorneniaDBCommand CmdGetFailedDeliveries(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_FAILED_DELIVERIES";
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		public static NorneniaDBCommand CmdDeleteErrors(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".DELETE_ERRORS";
			// pRetVal is declared as an output here, so its value is read after execution.
			cmd.AddParameterOut("pRetVal", DbType.Int32);
			return cmd;
		}
		public static NorneniaDBCommand CmdGetAllDeliveries(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_ALL_DELIVERIES";
            if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		public static NorneniaDBCommand CmdResetRetry(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".RESET_DELETE_UND_DELIVERIES";
			cmd.AddParameterInType("pRetVal", DbType.Int32);
			cmd.AddParameterOut("pRetVal", DbType.Int64);
			return cmd;
		}
		public static NorneniaDBCommand CmdDeleteUndeliverable(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".DELETE_UNDELIVERABLE";
			cmd.AddParameterInType("pRetVal", DbType.Int32);
			cmd.AddParameterOut("pRetVal", DbType.Int64);
			return cmd;
		}
		public static NorneniaDBCommand CmdCleanUp(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".CLEAN_UP";
			// p_Retries and p_Rows use an underscore prefix, unlike the plain p prefix of the
			// other procedures; p_Rows is an Int64 output read after execution.
			cmd.AddParameterInType("p_Retries", DbType.Int32);
			cmd.AddParameterOut("p_Rows", DbType.Int64);
			return cmd;
		}
		public static NorneniaDBCommand CmdDeleteMessage(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".DELETE_MESSAGE";
			// Takes the same AnsiString GUID of size 128 as CmdCreateMessage, so a message is
			// addressed here by its GUID rather than by the numeric pId.
			cmd.AddParameterIn("pGuid", DbType.AnsiString, null, 128);
			return cmd;
		}
		public static NorneniaDBCommand CmdGetSource(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_SOURCE";
			cmd.AddParameterIn("pType", DbType.String, null, 255);
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
		public static NorneniaDBCommand CmdCreateSource(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".INSERT_SOURCE";
			cmd.AddParameterIn("pType", DbType.String, null, 255);
			cmd.AddParameterIn("pFrom", DbType.String, null, 500);
			cmd.AddParameterIn("pRetryCount", DbType.Int32, null);
			cmd.AddParameterIn("pStatus", DbType.Int32, null);
			cmd.AddParameterOut("pId", DbType.Int32);
			return cmd;
		}
		public static NorneniaDBCommand CmdAddAttachment(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".ADD_ATTACHMENT";
			cmd.AddParameterInType("pId", DbType.Int64);
			cmd.AddParameterIn("pFileName", DbType.String, null, 255);
			// pFile2 starts as DBNull.Value rather than null, and its size of int.MaxValue places
			// no client-side limit on the binary content.
			cmd.AddParameterIn("pFile2", DbType.Binary, DBNull.Value, int.MaxValue);
			// pInsertedId is an Int64 output to read after execution.
			cmd.AddParameterOut("pInsertedId", DbType.Int64);
			return cmd;
		}
		public static NorneniaDBCommand CmdGetAttachments(ConnTR ct)
		{
			NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + NotifPackageName + ".GET_ATTACHMENTS";
			// pId is Int64, the same type as the pId of CmdAddAttachment.
			cmd.AddParameterInType("pId", DbType.Int64);
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
                cmd.AddParameterCursor("cur1");
			return cmd;
		}
	}
}

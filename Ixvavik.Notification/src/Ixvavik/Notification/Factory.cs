/*
 * Stores notification messages in the database and later delivers them through a sender looked up
 * by address type. Start must run before any delivery, because it fills the transports map that
 * Deliver(User, Message, ConnTR) reads. Send writes, in one transaction, a message row, an
 * optional object-id row, one attachment row per file and one delivery row per recipient.
 * Deliver() walks every interval and sends each pending delivery on its own, or, for
 * Immediately-priority ones outside interval -1, merges them per address in batches of up to 20.
 * Each success or failure is committed through CommitAndCreateTransaction as it happens, and the
 * other methods read and save sources and intervals, run clean-up commands and build test data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Localization;
using Nornenia.DB;
using wpcommon;

namespace Ixvavik.Notification
{
    /// <summary>
    /// Holds only static members, so the transports map and the IsStarted flag are shared by every
    /// caller in the process.
    /// </summary>
    public class Factory
    {        
        /// <summary>
        /// Maps an address type to the sender that handles it. Only Start assigns it, with a single
        /// SMTP entry, and Deliver(User, Message, ConnTR) indexes it without a check, so Start must
        /// have run before any delivery.
        /// </summary>
        static internal Dictionary<AddressType, IMailSender> transports;

        /// <summary>
        /// Guards Start against running twice. Stop only clears this flag and leaves transports in
        /// place, so a later Start configures logging again and builds a new map.
        /// </summary>
        public static bool IsStarted = false;
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Factory));

        /// <summary>
        /// Returns at once while IsStarted is true. Otherwise it configures log4net from the XML
        /// configuration, registers the SMTP sender and sets the flag.
        /// </summary>
        public static void Start()
        {
            if (IsStarted)
            {
                return;
            }

            //Logging initialization
            log4net.Config.XmlConfigurator.Configure();

            // A new dictionary is built on each real start, so a restart replaces the earlier
            // sender instances.
            transports = new Dictionary<AddressType, IMailSender>();
            transports.Add(AddressType.SMTP, new MailSender());

            try
            {
                IsStarted = true;
            }
            catch (Exception e)
            {
                IsStarted = false;
                log.Fatal("Métodos de novidades não inicializados.", e);
                throw new System.ApplicationException("Métodos de novidades não inicializados.", e);
            }
        }

        /// <summary>
        /// Only resets the flag, so the transports map stays filled and Deliver still finds the
        /// SMTP sender after Stop.
        /// </summary>
        public static void Stop()
        {
            IsStarted = false;
        }

        /// <summary>
        /// Forwards to the full overload with an empty attachment array, so both the attachment
        /// insert and the temporary-file deletion loop run zero times.
        /// </summary>
        public static Guid Send(string senderName, string senderAddress, string source, string[] objectIds, Recipient[] recipients,
                                string title, string body, MessageFormat format, Priority priority,
                                DateTime delivery, Reoccurrence reoccurrence, DateTime expiration)
        {
            return Send(senderName, senderAddress, source, objectIds, recipients,
                        title, body, format, priority,
                        delivery, reoccurrence, expiration, new string[] { });
        }

        /// <summary>
        /// Checks the arguments, then writes the message, its object-id list, its attachments and
        /// one delivery per recipient in a single transaction, and returns a GUID made here rather
        /// than the database id. The argument checks sit outside the try, so they throw
        /// ArgumentException as is, while every later failure reaches the caller wrapped in
        /// ApplicationException.
        /// </summary>
        public static Guid Send(string senderName, string senderAddress, string source, string[] objectIds, Recipient[] recipients,
                        string title, string body, MessageFormat format, Priority priority,
                        DateTime delivery, Reoccurrence reoccurrence, DateTime expiration, string[] attachments)
        {
            if (recipients == null)
                throw new ArgumentNullException("recipients");

            // An empty array is rejected as well as null, because a message with no deliveries
            // would never be sent.
            if (recipients.Length == 0)
                throw new ArgumentException("Pelo menos um recipients deve ser informado.", "recipients");

            // A null list becomes an empty array so that the Length check before the object-id
            // insert works without a null test.
            if (objectIds == null)
                objectIds = new string[] { };

            // DateTime.MinValue stands for "not set" and means deliver from the current local
            // time.
            if (delivery == DateTime.MinValue)
                delivery = DateTime.Now;

            // Every recipient is checked before any database work. A single recipient with a null
            // or empty Id rejects the whole call, and nothing is written.
            foreach (Recipient recipient in recipients)
            {
                if (recipient.Id == null || recipient.Id.Length == 0)
                    throw new ArgumentException("Recipient nome not specified.", "recipients");
            }

            try
            {     
                long messageId = 0;
                // The same GUID is stored in the message row and returned, so callers can find the
                // message without knowing its numeric id.
                Guid guid = Guid.NewGuid();
                // Commit runs only after all inserts succeed, so a throw at any step leaves this
                // method's inserts uncommitted.
                using (ConnTR cs = ConnTR.StartDBTransaction())
                {
                    // An unknown source name throws before the message row is inserted.
                    Source src = GetSource(cs, source);
                    using (var cmdI = DataAccess.CmdCreateMessage(cs))
                    {
                        cmdI.SetParamValue(MessageGateway.PAR_GUID, guid.ToString());
                        cmdI.SetParamValue(MessageGateway.PAR_TITLE, title);
                        cmdI.SetParamValue(MessageGateway.PAR_BODY, body);

                        // A MinValue expiration is stored as database NULL rather than as the
                        // minimum date.
                        if (expiration == DateTime.MinValue)
                            cmdI.SetParamValue(MessageGateway.PAR_EXPIRATIONDATE, DBNull.Value);
                        else
                            cmdI.SetParamValue(MessageGateway.PAR_EXPIRATIONDATE, expiration);

                        cmdI.SetParamValue(MessageGateway.PAR_FIRSTDELIVERYDATE, delivery);

                        cmdI.SetParamValue(MessageGateway.PAR_FORMAT, format);
                        cmdI.SetParamValue(MessageGateway.PAR_PRIORITY, priority);
                        cmdI.SetParamValue(MessageGateway.PAR_REOCCURRENCE, reoccurrence);
                        cmdI.SetParamValue(MessageGateway.PAR_SENDERADDRESS, senderAddress);
                        cmdI.SetParamValue(MessageGateway.PAR_SENDERNAME, senderName);
                        cmdI.SetParamValue(MessageGateway.PAR_SOURCE_ID, src.Id);

                        int rows = cmdI.ExecuteNonQuery();

                        // The new message id is read from the command's PAR_ID output parameter
                        // after execution. It is the key for the object-id, attachment and
                        // delivery rows that follow.
                        messageId = Convert.ToInt64(cmdI.GetParameterValueEx(MessageGateway.PAR_ID));

                        // The ids are joined with ";" into one column of a single row, so { "7",
                        // "12" } is stored as "7;12".
                        if (objectIds.Length > 0)
                        {
                            using (var cmdObjId = cs.Conn.CreateCommand(cs.TR))
                            {
                                StringBuilder strObjectIdList = new StringBuilder();
                                foreach (string s in objectIds)
                                {
                                    if (strObjectIdList.Length > 0) strObjectIdList.Append(";");
                                    strObjectIdList.Append(s);
                                }

                                // The schema name and the numeric message id are written straight
                                // into the SQL text. The joined id list is bound through
                                // AddParameterIn, whose return value fills the {1} slot.
                                cmdObjId.CommandText =
                                    string.Format("INSERT INTO {0}." + MessageObjectGateway.TABLENAME +
                                        " (" + MessageObjectGateway.COL_OBJECTIDLIST + ", " + MessageObjectGateway.COL_ID + ") VALUES ({1}, {2})",
                                        ConfigurationFileManager.NorneniaDbSchema,
                                        cmdObjId.AddParameterIn("p_" + MessageObjectGateway.COL_OBJECTIDLIST, DbType.String,
                                            strObjectIdList.ToString()),
                                        messageId);
                                cmdObjId.ExecuteNonQuery();
                            }
                        }

                        if (attachments != null && attachments.Length > 0)
                        {
                            // One command is reused for every file. The message id is bound once,
                            // and the name and content parameters are rebound before each
                            // execution.
                            using (var cmdAtt = DataAccess.CmdAddAttachment(cs))
                            {
                                cmdAtt.SetParamValue(MessageGateway.PAR_ID, messageId);

                                foreach (string sSourceFile in attachments)
                                {
                                    byte[] imgTemp = null;
                                    // The whole file is read into a byte array sized to the stream
                                    // length before it is bound as the attachment content.
                                    using (var fsFile = File.OpenRead(sSourceFile))
                                    {
                                        imgTemp = new byte[fsFile.Length];
                                        fsFile.Read(imgTemp, 0, (int)fsFile.Length);
                                    }

                                    // Only the file name is stored, without its directory, so
                                    // "C:\tmp\a.jpg" is saved as "a.jpg".
                                    cmdAtt.SetParamValue(MessageAttachmentGateway.COL_NAME, Path.GetFileName(sSourceFile));
                                    cmdAtt.SetParamValue(MessageAttachmentGateway.COL_FILE, imgTemp);
                                    int rows2 = cmdAtt.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    List<Delivery> deliveries = new List<Delivery>();

                    foreach (Recipient recipient in recipients)
                    {
                        // Each recipient gets its own delivery row that links the message id to
                        // the Id of the User returned by User.FindOrCreate. The delivered-date
                        // column starts with the first delivery date.
                        User address = User.FindOrCreate(cs, recipient);

                        using (var cmdD = DataAccess.CmdCreateDelivery(cs))
                        {
                            cmdD.SetParamValue(MessageGateway.PAR_ID, messageId);
                            cmdD.SetParamValue(MessageDelivery.PAR_DELIVEREDDATE, delivery);

                            cmdD.SetParamValue(MessageDelivery.PAR_ADDRESS_ID, address.Id);
                            cmdD.ExecuteNonQuery();
                        }
                    }
                    cs.TR.Commit();

                    if (attachments != null)
                    {
                        foreach (string sSourceFile in attachments)
                        {
                            //Apaga os arquivos temporários criados com fotos
                            try
                            {
                                // The source files are deleted only after the transaction commits.
                                // A failed delete is only logged and does not stop the send.
                                System.IO.File.Delete(sSourceFile);
                            }
                            catch (Exception e)
                            {
                                log.ErrorFormat("Erro ao remover o arquivo temporário [{0}] do alerta [{1}]. Descrição: {2}", sSourceFile, title, e.ToString());
                            }
                        }
                    }
                }

                // Reached only after the commit. A failure while deleting temporary files is
                // logged and does not stop this return.
                return guid;
            }
            catch (Exception e)
            {
                // Wraps everything thrown inside the try, including GetSource's "source not found"
                // error and file read errors, with the original kept as the inner exception.
                throw new System.ApplicationException("Erro ao criar Novidades.", e);
            }
        }   

        /// <summary>
        /// Creates a report with all delevery for all intervals
        /// </summary>
        public static Report GetReport()
        {
            // Evaluate fills the report before it is returned, so callers get a populated Report.
            Report report = new Report();

            report.Evaluate();

            return report;
        }

        #region Delivery
        /// <summary>
        /// Deliver messages at a given interval
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="processed"></param>
        /// <param name="errorCount"></param>
        public static void Deliver(IntervalDB interval, ref int processed, ref int errorCount)
        {
            // Everything for one interval runs on one connection. Each single or batched send
            // commits on its own through CommitAndCreateTransaction, and the final Commit covers
            // what is still open at the end.
            using (ConnTR ct = ConnTR.StartDBTransaction())
            {
                IList<Delivery> deliveries = Delivery.GetDeliveries(ct, interval.Id);
                IList<Delivery> list = new List<Delivery>();

                for (int i = 0; i < deliveries.Count; i++)
                {
                    // Deliveries come from Delivery.GetDeliveries for this interval id and are
                    // handled in the order that method returns them.
                    Delivery dev = deliveries[i];

                    //Outside the immediate interval, messages with Immediately priority are grouped per address
                    if (interval.Id != -1 &&
                        dev.Message.Priority == Priority.Immediately)
                    {
                        list.Add(dev);

                        continue;
                    }

                    // Single deliveries never throw from here: the overload returns false on
                    // failure, and that only moves the count from processed to errorCount.
                    if (Deliver(dev, ct))
                        processed++;
                    else
                        errorCount++;
                }

                // Grouped Immediately deliveries are sent after all single ones, in merged batches
                // per address.
                if (list.Count > 0)
                {
                    Deliver(ct, list, ref processed, ref errorCount);
                }
                ct.TR.Commit();
            }
        }

        /// <summary>
        /// Runs every interval returned by GetIntervals, in that order. The processed and error
        /// counters add up across intervals in these locals.
        /// </summary>
        public static void Deliver()
        {
        
            int processed=0;
            int errorCount=0;

            using (ConnTR ct = ConnTR.ConnTRWithNoTransaction())
            {
                foreach (IntervalDB interval in GetIntervals())
                {
                    Deliver(interval, ref processed, ref errorCount);
                }
            }
        }

        /// <summary>
        /// Send one message to one address
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public static bool Deliver(Delivery dev, ConnTR ct)
        {
            // A successful send marks the delivery sent and commits at once. On failure the open
            // work is rolled back, the error status is written and committed in a new transaction,
            // and false is returned, so exceptions do not reach the caller.
            try
            {
                Deliver(dev.Recipient, dev.Message, ct);

                dev.SetStatusSent(ct);

                ct.CommitAndCreateTransaction();

                log.InfoFormat("Sent message to [{0}] address [{1}].",
                    dev.Recipient.Name,
                    dev.Recipient.Email);
                return true;
            }
            catch (Exception e)
            {
                log.Error("Erro durate o processamento dos alertas.", e);

                // The rollback comes first so that any status change from the failed attempt is
                // discarded before the error status is recorded.
                ct.RollbackAndCreateTransaction();

                dev.SetStatusError(ct, e);

                ct.CommitAndCreateTransaction();

                return false;
            }
        }

        public static void Deliver(ConnTR ct, IList<Delivery> deliveries, ref int processed, ref int errorCount)
        {
            // Deliveries are grouped with their recipient User object as the dictionary key, so
            // grouping follows User's equality. Within each group the original order is kept.
            Dictionary<User, List<Delivery>> mapAddressDelevery = new Dictionary<User, List<Delivery>>();

            foreach (Delivery dev in deliveries)
            {
                User address = dev.Recipient;

                List<Delivery> list;

                if (!mapAddressDelevery.ContainsKey(address))
                {
                    list = new List<Delivery>();
                    mapAddressDelevery.Add(address, list);
                }
                else
                {
                    list = mapAddressDelevery[address];
                }

                list.Add(dev);
            }

            foreach (KeyValuePair<User, List<Delivery>> pair in mapAddressDelevery)
            {
                Deliver(ct, pair.Key, pair.Value, ref processed, ref errorCount);
            }
        }

        /// <summary>
        /// Splits one address's deliveries into batches of at most 20, so 45 deliveries are sent as
        /// batches of 20, 20 and 5.
        /// </summary>
        public static void Deliver(ConnTR ct, User address, List<Delivery> deliveries, ref int processed, ref int errorCount)
        {
            List<Delivery> toProcess = new List<Delivery>(20);

            foreach (Delivery dev in deliveries)
            {
                toProcess.Add(dev);

                if (toProcess.Count >= 20)
                {
                    DoDeliverMessages(ct, address, toProcess, ref processed, ref errorCount);

                    // Clearing the list reuses it for the next batch, because DoDeliverMessages
                    // has already finished with the current contents.
                    toProcess.Clear();
                }
            }

            if (toProcess.Count > 0)
            {
                DoDeliverMessages(ct, address, toProcess, ref processed, ref errorCount);
            }
        }

        private static void DoDeliverMessages(ConnTR ct, User address, List<Delivery> toProcess, ref int processed, ref int errorCount)
        {
            // Marks every delivery in the batch as sent before the send. If merging or sending
            // throws, the rollback undoes those marks and each delivery is then given the error
            // status in a fresh committed transaction.
            List<Message> msgList = new List<Message>(20);

            try
            {
                foreach (Delivery dev in toProcess)
                {
                    msgList.Add(dev.Message);

                    //Força a limpar os erros anteriores
                    dev.SetStatusSent(ct);
                }

                // The whole batch becomes one message for this address through Message.Merge, so
                // one send covers up to 20 deliveries.
                Message msg = Message.Merge(address, msgList);

                Deliver(address, msg, ct);

                ct.CommitAndCreateTransaction();

                // Counts deliveries rather than messages sent, so one merged send of 20 adds 20.
                processed += toProcess.Count;

                log.InfoFormat("Sent [{0}] messages to [{1}] address [{2}].",
                    toProcess.Count,
                    address.Name,
                    address.Email);
            }
            catch (Exception e)
            {
                log.Error(string.Format("Erro ao tentar enviar os [{0}] devs para [{1}] endereço [{2}].",
                                        toProcess.Count,
                                        address.Name,
                                        address.Email),
                    e);

                ct.RollbackAndCreateTransaction();

                // A failure counts the whole batch as errors, even when only one message in it
                // caused the problem.
                errorCount += toProcess.Count;

                foreach (Delivery dev in toProcess)
                {
                    dev.SetStatusError(ct, e);
                }

                ct.CommitAndCreateTransaction();
            }
        }

        /// <summary>
        /// Always uses the SMTP entry, whatever the recipient type, and hands the transport the
        /// recipient from address.GetRecipient() along with the connection.
        /// </summary>
        public static void Deliver(User address, Message message, ConnTR ct)
        {
            transports[AddressType.SMTP].Send(address.GetRecipient(), message, ct);
        }
        #endregion
        #region Source

        /// <summary>
        /// Recupera um source através do nome
        /// </summary>
        /// <param name="sourceName"></param>
        /// <returns></returns>
        public static Source GetSource(ConnTR ct, string sourceName)
        {
            // Looks up a source by name through the "pType" parameter and builds it together with
            // its interval from the same row. Only the first row is used. Days and hours are read
            // with an empty-string fallback.
            using (var cmdI = DataAccess.CmdGetSource(ct))
            {
                cmdI.SetParamValue("pType", sourceName);

                using (IDataReader dr = cmdI.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        int id =
                            DBAccess.ConvertValue<int>(dr, SourceGateway.COL_ID);
                        string name =
                            DBAccess.GetValue<string>(dr, SourceGateway.COL_NAME);
                        string desc =
                            DBAccess.GetValue<string>(dr, SourceGateway.COL_DESCRIPTION);
                        int priority =
                            DBAccess.ConvertValue<int>(dr, SourceGateway.COL_PRIORITY);

                        Source source = new Source(id, name, desc, priority);

                        int intervalId =
                            DBAccess.ConvertValue<int>(dr, IntervalGateway.COL_ID);
                        string intervalName =
                            DBAccess.GetValue<string>(dr, IntervalGateway.COL_NAME);
                        string intervalDesc =
                            DBAccess.GetValue<string>(dr, IntervalGateway.COL_DESCRIPTION);
                        string intervalDays =
                            DBAccess.GetValue<string>(dr, IntervalGateway.COL_SDAYS, "");
                        string intervalHours =
                            DBAccess.GetValue<string>(dr, IntervalGateway.COL_SHOURS, "");

                        IntervalDB interval = new IntervalDB(intervalId, intervalName, intervalDesc, 
                            intervalDays, intervalHours);

                        source.Interval = interval;

                        // Returning inside the loop means any later rows are ignored.
                        return source;
                    }
                }
            }

            // Reached only when the reader returns no rows, which the message ties to a source
            // that has no interval.
            throw new System.ApplicationException(string.Format("Source [{0}] não existe. Verifique se todos os source estão associados aos intervalos.", sourceName));
        }

        /// <summary>
        ///  Cria um source novo
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static int CreateSource(ConnTR ct, Source source)
        {
            // Binds name, description, priority and interval id, then returns the integer read
            // back from the parameter keyed by IntervalGateway.COL_ID, the same key used to pass
            // the interval id in.
            try
            {
                using (var cmdI = DataAccess.CmdCreateSource(ct))
                {
                    cmdI.SetParameter(SourceGateway.COL_NAME, source.Name);
                    cmdI.SetParameter(SourceGateway.COL_DESCRIPTION, source.Description);
                    cmdI.SetParameter(SourceGateway.COL_PRIORITY, source.Priority);
                    cmdI.SetParameter(IntervalGateway.COL_ID, source.Interval.Id);

                    int rows = cmdI.ExecuteNonQuery();
                    return Convert.ToInt32(cmdI.GetParameterValueEx(IntervalGateway.COL_ID));
                }
            }
            catch (Exception e)
            {
                // Logs the exception text and rethrows with a bare throw, so the original stack
                // trace is kept.
                log.Error(e.ToString());
                throw;
            }
        }


        #endregion

        #region Interval
        /// <summary>
        /// Recupera um intervalo através do nome
        /// </summary>
        /// <param name="intervalName"></param>
        /// <returns></returns>
        public static IntervalDB GetInterval(ConnTR ct, string intervalName)
        {
            try
            {
                // "Queued" is looked up as "Immediately", so both names resolve to the same
                // interval row.
                if (intervalName == Interval.Queued.ToString())
                    intervalName = Interval.Immediately.ToString();

                using (var cmdI = DataAccess.CmdGetInterval(ct))
                {
                    cmdI.SetParamValue(IntervalGateway.COL_NAME, intervalName);

                    using (IDataReader dr = cmdI.ExecuteReader())
                    {
                        List<IntervalDB> list = ReadIntervals(dr); 
                        
                        // Exactly one row must come back. Zero rows, or more than one, ends in the
                        // "not found" exception below.
                        if (list.Count == 1)
                        {
                            IntervalDB interval = list[0];

                            // The Immediately interval must have id -1. Deliver(IntervalDB, ...)
                            // uses -1 to tell the Immediately interval apart from the others,
                            // where it groups Immediately-priority deliveries per address.
                            if (intervalName == Interval.Immediately.ToString() &&
                                interval.Id != -1)
                            {
                                throw new System.ApplicationException(string.Format("Fatal error, o intervalo [{0}] não tem o identificador -1 como esperado.", Interval.Immediately.ToString()));
                            }

                            return interval;
                        }

                        throw new System.ApplicationException(string.Format("Fatal error, o intervalo [{0}] não foi encntrado.", intervalName));
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Recupera todos os intervalos existentes
        /// </summary>
        /// <returns></returns>
        public static List<IntervalDB> GetIntervals()
        {
            // Opens its own connection without a transaction and reads every row into a list
            // before that connection is disposed, so the result stays usable afterwards.
            try
            {
                using (ConnTR cs = ConnTR.ConnTRWithNoTransaction())
                {
                    using (var cmdI = DataAccess.CmdGetIntervals(cs))
                    {
                        using (IDataReader dr = cmdI.ExecuteReader())
                        {
                            return ReadIntervals(dr);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Reads the reader to its end. A reader with no rows gives an empty list rather than null.
        /// </summary>
        static List<IntervalDB> ReadIntervals(IDataReader dr)
        {
            List<IntervalDB> list = new List<IntervalDB>();
            while (dr.Read())
            {
                int id =
                    DBAccess.ConvertValue<int>(dr, IntervalGateway.COL_ID);
                string name =
                    DBAccess.GetValue<string>(dr, IntervalGateway.COL_NAME);
                string desc =
                    DBAccess.GetValue<string>(dr, IntervalGateway.COL_DESCRIPTION);
                string intervalDays =
                    DBAccess.GetValue<string>(dr, IntervalGateway.COL_SDAYS, "");
                string intervalHours =
                    DBAccess.GetValue<string>(dr, IntervalGateway.COL_SHOURS, "");

                IntervalDB interval = new IntervalDB(id, name, desc, intervalDays, intervalHours);

                list.Add(interval);
            }

            return list;
        }

        /// <summary>
        ///  Cria ou atualiza um intervalo
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        public static int SaveInterval(ConnTR ct, IntervalDB interval)
        {
            // Passes the interval id under the "p_"-prefixed name and returns the integer read
            // from the COL_ID output parameter, which the summary describes as the id of the
            // created or updated interval.
            try
            {
                using (var cmdI = DataAccess.CmdSaveInterval(ct))
                {
                    cmdI.SetParamValue("p_" + IntervalGateway.COL_ID, interval.Id);
                    cmdI.SetParamValue(IntervalGateway.COL_NAME, interval.Name);
                    cmdI.SetParamValue(IntervalGateway.COL_DESCRIPTION, interval.Description);
                    cmdI.SetParamValue(IntervalGateway.COL_SDAYS, interval.SDays);
                    cmdI.SetParamValue(IntervalGateway.COL_SHOURS, interval.SHours);
                
                    int rows = cmdI.ExecuteNonQuery();
                    return Convert.ToInt32(cmdI.GetParameterValueEx(IntervalGateway.COL_ID));
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                throw;
            }
        }
        #endregion

        #region Clean Up
        /// <summary>
        /// Removes all messages that existed delevery errors of deliver
        /// </summary>
        public static void DeleteErrors()
        {
            // The logged count comes from the "p_Rows" output parameter rather than from the value
            // ExecuteNonQuery returns.
            using (ConnTR cs = ConnTR.StartDBTransaction())
            {
                using (var cmdI = DataAccess.CmdDeleteErrors(cs))
                {
                    int cnt2 =  cmdI.ExecuteNonQuery();
                    
                    int rows = Convert.ToInt32(cmdI.GetParameterValueEx("p_Rows"));

                    cs.TR.Commit();

                    log.InfoFormat("{0} messages with errors were removed.", rows);
                }
            }
        }

        /// <summary>
        /// Resets the retries of the messages, given NotificationConfigurationManager.Retries
        /// </summary>
        public static void ResetRetry()
        {
            // Sends the configured retry limit to the command and logs the count returned in the
            // "p_Messages" output parameter after the commit.
            using (ConnTR cs = ConnTR.StartDBTransaction())
            {
                using (var cmdI = DataAccess.CmdResetRetry(cs))
                {
                    cmdI.SetParamValue("p_Retries", NotificationConfigurationManager.Retries);

                    int cnt2 = cmdI.ExecuteNonQuery();

                    long rows = Convert.ToInt64(cmdI.GetParameterValueEx("p_Messages"));

                    cs.TR.Commit();

                    log.InfoFormat("{0} message's retries was reset.", rows);
                }
            }
        }

        /// <summary>
        /// Remove as mensagens não entregáveis, dado NotificationConfigurationManager.Retries
        /// </summary>
        public static void DeleteUndeliverable()
        {
            // Same shape as ResetRetry, but the removed count is read from "p_Rows".
            using (ConnTR cs = ConnTR.StartDBTransaction())
            {
                using (var cmdI = DataAccess.CmdDeleteUndeliverable(cs))
                {
                    cmdI.SetParamValue("p_Retries", NotificationConfigurationManager.Retries);

                    int cnt2 = cmdI.ExecuteNonQuery();
                    
                    long cntMessages = Convert.ToInt64(cmdI.GetParameterValueEx("p_Rows"));

                    cs.TR.Commit();

                    log.InfoFormat("{0} undeliverables messages removed with retry > {1}.", cntMessages, NotificationConfigurationManager.Retries);
                }
            }
        }

        /// <summary>
        /// Remove all messages that have TRY greater than NotificationConfigurationManager.Retries
        /// </summary>
        public static void CleanUp()
        {
            // Same steps as DeleteUndeliverable but runs DataAccess.CmdCleanUp, and it logs the
            // same message text.
            using (ConnTR cs = ConnTR.StartDBTransaction())
            {
                using (var cmdI = DataAccess.CmdCleanUp(cs))
                {
                    cmdI.SetParamValue("p_Retries", NotificationConfigurationManager.Retries);

                    int cnt2 = cmdI.ExecuteNonQuery();
                    
                    long cntMessages = Convert.ToInt64(cmdI.GetParameterValueEx("p_Rows"));

                    cs.TR.Commit();

                    log.InfoFormat("{0} undeliverables messages removed with retry > {1}.", cntMessages, NotificationConfigurationManager.Retries);
                }
            }
        }
        #endregion

        #region Tests
        /// <summary>
        /// Get all address registred
        /// </summary>
        /// <returns></returns>
        public static List<User> GetUsers()
        {
            // Builds one User per row. The recipient type column is read as a short and cast to
            // RecipientType.
            List<User> list = new List<User>();

            using (ConnTR cs = ConnTR.ConnTRWithNoTransaction())
            {
                using (var cmdI = DataAccess.CmdGetUsers(cs))
                {
                    using (IDataReader dr = cmdI.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            User u = new User();

                            u.Id = DBAccess.ConvertValue<int>(dr, UserGateway.COL_ID);
                            u.TextId = DBAccess.GetValue<string>(dr, UserGateway.COL_GUID);
                            u.Name = DBAccess.GetValue<string>(dr, UserGateway.COL_NAME);
                            u.DeliveredMessages = DBAccess.ConvertValue<int>(dr, UserGateway.COL_DELIEVEDMESSAGES);
                            u.ErrorMessages = DBAccess.ConvertValue<int>(dr, UserGateway.COL_ERRORMESSAGES);
                            u.Email = DBAccess.GetValue<string>(dr, UserGateway.COL_EMAIL);
                            u.RecipientType = (RecipientType)DBAccess.ConvertValue<short>(dr, UserGateway.COL_RECIPIENTTYPE);
                            u.ExternalId = DBAccess.ConvertValue<int>(dr, UserGateway.COL_EXTERNALID);

                            list.Add(u);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Cria as informações necessárias para um teste
        /// </summary>
        /// <returns></returns>
        public static User GetTestUser(string email)
        {
			// The fixed name is used as the Recipient Id for the lookup and as both name arguments
			// when the user is created.
			string addressName = "alerta_teste";

            using (ConnTR ct = ConnTR.StartDBTransaction())
            {
                // Looks the user up, creates it only if missing and then reads it again, so the
                // returned User holds the stored values. The commit keeps the created row.
                User address = User.Get(ct, new Recipient() { Id = addressName });

                if (address == null)
                {
                    User u = User.Create(ct, addressName, addressName, email, RecipientType.User, 0);

                    address = User.Get(ct, new Recipient() { Id = addressName });
                }

                ct.TR.Commit();

                return address;
            }
        }

        /// <summary>
        /// Create 4 messages to test: Medium, High, Low, Immediately priority.
        /// </summary>
        /// <returns></returns>
        public static List<Message> GetTestMessages()
        {
            // Builds one base message, clones it four times and then sets the priority, title
            // suffix and, for the first clone, the format on each copy.
            Message baseMessage = new Message();
            using (ConnTR ct = ConnTR.ConnTRWithNoTransaction())
            {
                // Needs a source named "ALERTA_TESTE" with an interval in the database, otherwise
                // GetSource throws.
                baseMessage.Source = GetSource(ct, "ALERTA_TESTE");
            }
            baseMessage.Title = "Teste de alerta";
            baseMessage.Body = "Esse texto está <b>em negrito</b>";
            baseMessage.Format = MessageFormat.HTML;
            baseMessage.FirstDeliveryDate = DateTime.Now;
            baseMessage.Reoccurrence = Reoccurrence.Once;
            baseMessage.ExpirationDate = DateTime.MinValue;

            // Makes sure the test user exists, creating and committing it if needed, before the
            // messages are built.
            User testUser = GetTestUser("tester@mail.example");
            
            List<Message> msgs = new List<Message>(5) { baseMessage.Clone() };
            msgs.Add(baseMessage.Clone());
            msgs.Add(baseMessage.Clone());
            msgs.Add(baseMessage.Clone());

            // Priorities go in the order Medium, High, Low, Immediately, matching the summary's
            // list of four messages.
            msgs[0].Priority = Priority.Medium;
            msgs[1].Priority = Priority.High;
            msgs[2].Priority = Priority.Low;
            msgs[3].Priority = Priority.Immediately;

            msgs[0].Title = msgs[0].Title + " Para Teste";
            msgs[1].Title = msgs[1].Title + " Para Joana";
            msgs[2].Title = msgs[2].Title + " Para SistemaX";
            msgs[3].Title = msgs[3].Title + " Para ClienteY";

            // Only the first clone is switched to plain text. The other three keep the HTML format
            // and bold markup from the base message.
            msgs[0].Format = MessageFormat.Text;//- Para Teste
            
            return msgs;
        }
        #endregion
    }
}

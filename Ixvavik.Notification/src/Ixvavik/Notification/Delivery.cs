/*
 * Models one scheduled send of a message to a user. Deliveries are read from the database and
 * status is written back after each send attempt. The static query methods open a connection
 * without a transaction, resolve the user where needed, bind parameters (usually the configured
 * retry limit) and pass the command to ReadDeliveries. ReadDeliveries maps each row to a Delivery
 * with its Message, Source and IntervalDB, and reuses one User object per user id. After a send
 * attempt, SetStatusSent advances NextDeliveryDate and records the send time, while SetStatusError
 * records shortened exception text; both run on a connection the caller supplies.
 */
using System;
using System.Runtime.Serialization;
using Nornenia.DB;
using log4net;
using System.Collections.Generic;
using static Nornenia.DB.DBAccess;
using System.Linq;

namespace Ixvavik.Notification
{
    [DataContract]
    public partial class Delivery
    {
        /// <summary>
        /// Bound as the "pServerId" parameter by SetStatusSent and SetStatusError.
        /// </summary>
        public static readonly string StatusSent = "Sent";
        public static readonly string StatusError = "Error";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Delivery));

        [DataMember]
        public long DeliveryId { get; set; }

        [DataMember]
        public string LastDeliveryStatusMessage { get; set; }

        [DataMember]
        public int Retries { get; set; }

        [DataMember]
        public string LastDeliveryStatus { get; set; }

        [DataMember]
        public Message Message { get; set; }

        /// <summary>
        /// One ReadDeliveries call can give this same User instance to several deliveries, so a
        /// change made through one delivery shows in the others.
        /// </summary>
        [DataMember]
        public User Recipient { get; set; }

        /// <summary>
        /// Read from the database, then moved forward in place by CalculateNextDeliveryDate when a
        /// send succeeds.
        /// </summary>
        [DataMember]
        public DateTime NextDeliveryDate { get; set; }

        [DataMember]
        public DateTime LastDeliveryDate { get; set; }

        /// <summary>
        /// Delegates to the User; throws NullReferenceException if Recipient was never set.
        /// </summary>
        public Recipient GetRecipient()
        {
            return Recipient.GetRecipient();
        }

        /// <summary>
        /// Steps forward from the stored NextDeliveryDate by the message's recurrence interval
        /// until the date is no longer before now. Once, and any value without a case below, leaves
        /// it unchanged. Only the date part is compared against the full current time, so a
        /// delivery due earlier today still advances. For example, Daily, due today at 08:00 and
        /// checked at 10:00: today's midnight is before now, so it becomes tomorrow at 08:00,
        /// keeping the time of day.
        /// </summary>
        public void CalculateNextDeliveryDate()
        {
            if(Message.Reoccurrence == Reoccurrence.Once)
                return;

            var nextDeliveryDate = NextDeliveryDate;

            switch(Message.Reoccurrence)
            {
                case Reoccurrence.Daily:
                    while(nextDeliveryDate.Date < DateTime.Now)
                        nextDeliveryDate = nextDeliveryDate.AddDays(1);
                    break;
                case Reoccurrence.DailyWorkDays:
                    // Also steps past weekends, so a result that lands on Saturday moves on two
                    // more days to Monday.
                    while(nextDeliveryDate.Date < DateTime.Now || nextDeliveryDate.DayOfWeek == DayOfWeek.Saturday || nextDeliveryDate.DayOfWeek == DayOfWeek.Sunday)
                        nextDeliveryDate = nextDeliveryDate.AddDays(1);
                    break;
                case Reoccurrence.Weekly:
                    while(nextDeliveryDate.Date < DateTime.Now)
                        nextDeliveryDate = nextDeliveryDate.AddDays(7);
                    break;
                case Reoccurrence.Monthly:
                    // AddMonths clamps to the month's last day, so day 31 moved into a 30-day
                    // month becomes day 30 and stays 30 for later months.
                    while(nextDeliveryDate.Date < DateTime.Now)
                        nextDeliveryDate = nextDeliveryDate.AddMonths(1);
                    break;
                case Reoccurrence.Quarterly:
                    while(nextDeliveryDate.Date < DateTime.Now)
                        nextDeliveryDate = nextDeliveryDate.AddMonths(3);
                    break;
                case Reoccurrence.Yearly:
                    while(nextDeliveryDate.Date < DateTime.Now)
                        nextDeliveryDate = nextDeliveryDate.AddYears(1);
                    break;
            }

            NextDeliveryDate = nextDeliveryDate ; 
        }

        /// <summary>
        /// The next date is calculated before it is bound as "pExpireDate", so the stored value is
        /// the advanced one. The in-memory NextDeliveryDate and LastDeliveryDate change even if the
        /// command later fails.
        /// </summary>
        public void SetStatusSent(ConnTR ct)
        {
            using (var cmdDeliveryUpdateStatus = DataAccess.CmdSetStatusSent(ct))
            {
                cmdDeliveryUpdateStatus.SetParamValue("pDeliveryId", DeliveryId);
                cmdDeliveryUpdateStatus.SetParamValue("pServerId", StatusSent);
                CalculateNextDeliveryDate();
                cmdDeliveryUpdateStatus.SetParamValue("pExpireDate", NextDeliveryDate);
                // The same timestamp is kept on the object and stored as the status-change time,
                // so both agree.
                LastDeliveryDate = DateTime.Now;
                cmdDeliveryUpdateStatus.SetParamValue("pStatusChangedTime", LastDeliveryDate);

                var i = cmdDeliveryUpdateStatus.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores the error status and exception text but leaves NextDeliveryDate, LastDeliveryDate
        /// and Retries untouched in memory. A null ex throws NullReferenceException before anything
        /// runs.
        /// </summary>
        public void SetStatusError(ConnTR ct, Exception ex)
        {
            using (var cmdDeliveryUpdateStatus = DataAccess.CmdSetStatusError(ct))
            {
                cmdDeliveryUpdateStatus.SetParamValue("pDeliveryId", DeliveryId);
                cmdDeliveryUpdateStatus.SetParamValue("pServerId", StatusError);

                // Exception.ToString includes the stack trace and inner exceptions, so it is cut
                // to its first 500 characters.
                var s = ex.ToString();
                if (s.Length > 500)
                    s = s.Substring(0, 500);
                cmdDeliveryUpdateStatus.SetParamValue("pErrorLog", s);

                var i = cmdDeliveryUpdateStatus.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The intervalId argument is bound to the parameter named "pStatus"; the retry limit comes
        /// from configuration.
        /// </summary>
        public static List<Delivery> GetDeliveries(ConnTR ct, int intervalId)
        {
            using (var cmdDeliveries = DataAccess.CmdGetDeliveries(ct))
            {
                cmdDeliveries.SetParamValue("pStatus",  intervalId);
                cmdDeliveries.SetParamValue("pRetVal", NotificationConfigurationManager.Retries);

                return ReadDeliveries(cmdDeliveries);
            }
        }

        /// <summary>
        /// Runs the command and builds one Delivery per row, in the order the query returns them.
        /// The list is fully built before the reader closes, so callers can dispose the command and
        /// connection right after it returns.
        /// </summary>
        public static List<Delivery> ReadDeliveries(NorneniaDBCommand cmdDeliveries)
        {
            var ret = new List<Delivery>();
            var users = new List<User>();

            using (var dr = cmdDeliveries.ExecuteReader())
            {
                while (dr.Read())
                {
                    var delivery = new Delivery();
                    delivery.DeliveryId = dr.ConvertValue<long>("ID");
                    delivery.LastDeliveryDate = dr.ConvertValue<DateTime>("LAST_DELIVERY_DATE");
                    delivery.LastDeliveryStatus = dr.GetValue<string>("STATUS");
                    delivery.LastDeliveryStatusMessage = dr.GetValue<string>("STATUS_MESSAGE");
                    delivery.NextDeliveryDate = dr.ConvertValue<DateTime>("NEXT_DELIVERY_DATE");
                    delivery.Retries = dr.ConvertValue<int>("RETRIES");

                    var msg = new Message();
                    msg.Id = dr.ConvertValue<int>("ID_MESSAGE");
                    msg.Title = dr.GetValue<string>("TEXT_TITLE");
                    msg.Body = dr.GetValue<string>("TEXT_BODY");
                    msg.SenderAddress = dr.GetValue<string>("EMAIL_FROM");
                    msg.SenderName = dr.GetValue<string>("EMAIL_FROM_NAME");
                    msg.ExpirationDate = dr.ConvertValue<DateTime>("DATE_EXPIRATION");
                    msg.FirstDeliveryDate = dr.ConvertValue<DateTime>("DATE_FIRSTSEND");
                    msg.Format = (MessageFormat)dr.ConvertValue<int>("FORMAT");
                    // new Guid throws on a null or malformed GUID column, which stops the whole
                    // read and returns no list.
                    msg.Guid = new Guid(dr.GetValue<string>("GUID"));
                    msg.Priority = (Priority)dr.ConvertValue<int>("PRIORITY");
                    msg.Reoccurrence = (Reoccurrence)dr.ConvertValue<int>("REOCCURRENCE");
                    msg.HasAttachments = dr.ConvertValue<bool>("HAS_ATTACHMENTS", false);
                    var objectIds = dr.GetValue<string>("OBJECT_IDS");
                    // Null or empty text leaves ObjectIds unset. Otherwise the text is split on
                    // colon-plus-space, keeping empty pieces, so "a: b" gives ["a", "b"] and "a: "
                    // gives ["a", ""].
                    if(!string.IsNullOrEmpty(objectIds))
                        msg.ObjectIds = objectIds.Split(new[] { ": " }, StringSplitOptions.None);
                    var intId = dr.ConvertValue<int>("OBJECT_ID");
                    var intName = dr.GetValue<string>("INTERVAL_NAME");
                    var intAssembly = dr.GetValue<string>("INTERVAL_ASSEMBLY");
                    // Same PRIORITY column that fills msg.Priority.
                    var intPriority = dr.ConvertValue<int>("PRIORITY");
                    var source = new Source(intId, intName, intAssembly, intPriority);
                    var intervalId = dr.ConvertValue<int>("INTERVAL_ID");
                    var intervalName = dr.GetValue<string>("SOURCE_INTERVAL_NAME");
                    var intervalAssembly = dr.GetValue<string>("SOURCE_INTERVAL_ASSEMBLY");
                    var intCron = dr.GetValue<string>("CRON", "");
                    var intLastSend = dr.GetValue<string>("LAST_SEND", "");
                    var intervalDB = new IntervalDB(intervalId, intervalName, intervalAssembly, intCron, intLastSend);
                    source.Interval = intervalDB;
                    msg.Source = source;
                    delivery.Message = msg;

                    var userId = dr.ConvertValue<int>("ID_USER");
                    
                    // Looks through the users built so far by a linear search, so rows with the
                    // same ID_USER share one User object. Its counters and contact fields come
                    // from the first such row.
                    User user = users.FirstOrDefault(x => x.Id== userId);
                    if (user == null)
                    {
                        user = new User();
                        user.Id = userId;
                        user.DeliveredMessages = dr.ConvertValue<int>("MESSAGES_DELIVERED");
                        user.ErrorMessages = dr.ConvertValue<int>("MESSAGES_ERRONEOUS");
                        user.Name = dr.GetValue<string>("NAME");
                        user.TextId = dr.GetValue<string>("ID_TEXT");
                        user.Email = dr.GetValue<string>("EMAIL");
                        user.RecipientType = (RecipientType)dr.ConvertValue<int>("TYPE");
                        user.ExternalId = dr.ConvertValue<int>("ID_EXTERNAL");
                        users.Add(user);
                    }
                    
                    delivery.Recipient = user;

                    ret.Add(delivery);
                }
            }

            return ret;
        }

        /// <summary>
        /// Maps the text id to a stored user first; an unknown user gives an empty list without
        /// running the delivery query.
        /// </summary>
        public static IList<Delivery> GetByUserId(string userId)
        {
            using (var con = ConnTR.ConnTRWithNoTransaction())
            {
                var user = User.Get(con, new Recipient { Id = userId });
                if (user == null)
                    return new List<Delivery>();
                using (var cmdDeliveries = DataAccess.CmdGetDeliveriesByUser(con))
                {
                    // Binds the numeric user id returned by the lookup, not the caller's text id.
                    cmdDeliveries.SetParamValue("ID_USER", user.Id);
                    cmdDeliveries.SetParamValue("RETRIES", NotificationConfigurationManager.Retries);

                    return ReadDeliveries(cmdDeliveries);
                }
            }
        }

        /// <summary>
        /// Same lookup-then-query pattern as GetByUserId, using the recurring-deliveries command.
        /// </summary>
        public static IList<Delivery> GetReoccuring(string userId)
        {
            using (var con = ConnTR.ConnTRWithNoTransaction())
            {
                var user = User.Get(con, new Recipient { Id = userId });
                if (user == null)
                    return new List<Delivery>();
                using (var cmdDeliveries = DataAccess.CmdGetReoccuringDeliveries(con))
                {
                    cmdDeliveries.SetParamValue("ID_USER", user.Id);
                    cmdDeliveries.SetParamValue("RETRIES", NotificationConfigurationManager.Retries);

                    return ReadDeliveries(cmdDeliveries);
                }
            }
        }

        /// <summary>
        /// A zero or TimeSpan.MinValue span becomes seven days, so a zero span called now looks up
        /// to now plus seven days. A negative span is not replaced, and the cut-off then lies in
        /// the past.
        /// </summary>
        public static IList<Delivery> GetUpcoming(string userId, TimeSpan timespan)
        {
            if (timespan == TimeSpan.MinValue || timespan.Ticks == 0)
                timespan = new TimeSpan(7, 0, 0, 0);

            // DateTime.Add throws ArgumentOutOfRangeException if now plus the span goes past
            // DateTime.MaxValue.
            var dt = DateTime.Now.Add(timespan);

            using (var con = ConnTR.ConnTRWithNoTransaction())
            {
                var user = User.Get(con, new Recipient { Id = userId });
                if(user == null)
                    return new List<Delivery>();

                using (var cmdDeliveries = DataAccess.CmdGetUpcomingDeliveries(con))
                {
                    cmdDeliveries.SetParamValue("ID_USER", user.Id);
                    cmdDeliveries.SetParamValue("NEXT_DELIVERY_DATE", dt);
                    cmdDeliveries.SetParamValue("RETRIES", NotificationConfigurationManager.Retries);

                    return ReadDeliveries(cmdDeliveries);
                }
            }
        }

        /// <summary>
        /// No user filter here; only the configured retry limit is bound.
        /// </summary>
        public static IList<Delivery> GetUndeliverable()
        {
            using (var con = ConnTR.ConnTRWithNoTransaction())
            {
                using (var cmdUndeliverable = DataAccess.CmdGetUndeliverableDeliveries(con))
                {
                    cmdUndeliverable.SetParamValue("RETRIES", NotificationConfigurationManager.Retries );

                    return ReadDeliveries(cmdUndeliverable);
                }
            }
        }

        /// <summary>
        /// Runs the failed-deliveries command with no parameters bound.
        /// </summary>
        public static IList<Delivery> GetError()
        {
            using (var con = ConnTR.ConnTRWithNoTransaction())
            {
                using (var cmdUndeliverable = DataAccess.CmdGetFailedDeliveries(con))
                {
                    return ReadDeliveries(cmdUndeliverable);
                }
            }
        }

    }

}

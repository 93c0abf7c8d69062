using Nornenia.DB;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixvavik.Notification
{
    /// <summary>
    /// Delivery report
    /// </summary>
    [DataContract]
    public class Report
    {
        /// <summary>
        /// Generate report
        /// </summary>
        public Report()
        {
            UserReports = new List<UserReport>();
        }

        /// <summary>
        /// Delivery reports for users
        /// </summary>
        [DataMember]
        public List<UserReport> UserReports { get; set; }

        /// <summary>
        /// Evaluate the deliveries of a recipent and create a report
        /// </summary>
        public void Evaluate()
        {
            // Keyed by recipient text id, so deliveries for the same text id end up in one report
            // even when their recipient types differ.
            var userReports = new Dictionary<string, UserReport>();

            IList<Delivery> deliveries = null;
            //Read all the deliveries
            using (var ct = ConnTR.ConnTRWithNoTransaction())
            using (var cmd = DataAccess.CmdGetAllDeliveries(ct))
            {
                // The connection is disposed before the loop runs, so the deliveries must already
                // be fully read into the list.
                deliveries = Delivery.ReadDeliveries(cmd);
            }

            //Create another hash table by recipient to simplify calculations
            foreach (var d in deliveries)
            {
                UserReport userReport;
                if (!userReports.ContainsKey(d.Recipient.TextId))
                {
                    userReport = new UserReport(d.Recipient.TextId, d.Recipient.Name);
                    userReports.Add(d.Recipient.TextId, userReport);
                }
                else
                {
                    userReport = userReports[d.Recipient.TextId];
                }

                //Reoccurring messages
                if (d.Message != null && d.Message.Reoccurrence != Reoccurrence.Once)
                {
                    userReport.Reoccuring++;
                    continue;
                }

                //All deliveries that are done
                if (d.LastDeliveryStatus == Delivery.StatusSent)
                {
                    userReport.Delivered++;
                    continue;
                }
                //All deliveries that failed with total retries for that message
                if (d.Retries >= NotificationConfigurationManager.Retries)
                {
                    userReport.Undeliverable++;
                    continue;
                }
                // Anything that is not sent, not out of retries and not an error is counted as
                // undelivered, which covers pending deliveries.
                if (d.LastDeliveryStatus == Delivery.StatusError)
                    userReport.Error++;
                else
                    userReport.Undelivered++;
            }

            //Add all user report to the final list
            foreach (var ur in userReports)
            {
                // Dictionary enumeration order is not guaranteed, so callers should not rely on
                // the order of UserReports.
                UserReports.Add(ur.Value);
            }
        }
    }

    /// <summary>
    /// Associates delivered/error/undelivered statistics with a recipient
    /// </summary>
    [DataContract]
    public class UserReport
    {
        /// <summary>
        /// Empty
        /// </summary>
        public UserReport()
        {
        }

        /// <summary>
        /// Associate the stats to a recipient
        /// </summary>
        public UserReport(string userId, string userName)
        {
            // Holds the recipient text id, not the numeric database id.
            UserId = userId;
            UserName = userName;
        }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public int Delivered { get; set; }

        [DataMember]
        public int Error { get; set; }

        [DataMember]
        public int Undelivered { get; set; }

        [DataMember]
        public int Reoccuring { get; set; }

        [DataMember]
        public int Undeliverable { get; set; }
    }
}

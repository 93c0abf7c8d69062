/*
 * Tests notification users and Factory.Send against the PostgreSQL schema. The counter test works
 * inside one ConnTR transaction that is never committed, so its inserted user and counter changes
 * are discarded on Dispose. A random external id of at least 100000 keeps it away from rows of
 * other runs. The send test only checks argument validation, which fails before anything is
 * written.
 */
using System;
using Ixvavik.Notification;
using Nornenia.DB;
using wpcommon;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace Notification.Tests
{
    /// <summary>Jobs on the PostgreSQL database of schema/create-db.sh.</summary>
    public class DatabaseTests
    {
        private static object Scalar(ConnTR ct, string sql, int externalId)
        {
            using (NorneniaDBCommand cmd = ct.Conn.CreateCommand(ct.Transaction))
            {
                // The text returned by AddParameterIn is placed at {0}, so the SQL refers to the
                // bound Int32 parameter named ext instead of embedding the number as text.
                cmd.CommandText = string.Format(sql, cmd.AddParameterIn("ext", System.Data.DbType.Int32, externalId));
                return cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void DeliveredAndErrorCountersGrowPerExternalId()
        {
            int ext = new Random().Next(100000, int.MaxValue);
            using (ConnTR ct = ConnTR.StartDBTransaction())
            {
                Assert.False(Ixvavik.Notification.User.ExistsByExternalId(ct, ext));
                Scalar(ct, "insert into nornenia.notificationuser (usertextid, username, email, externalid) values ('t', 'T', 't@x', {0})", ext);
                Assert.True(Ixvavik.Notification.User.ExistsByExternalId(ct, ext));

                // Two calls with false and one with true: deliveredmessages ends at 2 and
                // errormessages at 1, so false counts a delivery and true counts an error.
                Ixvavik.Notification.User.UpdateDelivered(ct, ext, false);
                Ixvavik.Notification.User.UpdateDelivered(ct, ext, false);
                Ixvavik.Notification.User.UpdateDelivered(ct, ext, true);
                Assert.Equal(2, Convert.ToInt32(Scalar(ct, "select deliveredmessages from nornenia.notificationuser where externalid = {0}", ext)));
                Assert.Equal(1, Convert.ToInt32(Scalar(ct, "select errormessages from nornenia.notificationuser where externalid = {0}", ext)));
                // not committed: Dispose rolls back
            }
        }

        [Fact]
        public void SendChecksRecipientsBeforeWriting()
        {
            Recipient ok = new Recipient("u1", "Anna", "anna@x", AddressType.SMTP);
            // A null recipient array gives ArgumentNullException; an empty array, or one
            // containing a blank Recipient, gives ArgumentException.
            Assert.Throws<ArgumentNullException>(() => Factory.Send("S", "s@x", "SRC", null, null, "t", "b", MessageFormat.Text, Priority.Low, DateTime.MinValue, Reoccurrence.Once, DateTime.MinValue));
            Assert.Throws<ArgumentException>(() => Factory.Send("S", "s@x", "SRC", null, new Recipient[0], "t", "b", MessageFormat.Text, Priority.Low, DateTime.MinValue, Reoccurrence.Once, DateTime.MinValue));
            Assert.Throws<ArgumentException>(() => Factory.Send("S", "s@x", "SRC", null, new[] { ok, new Recipient() }, "t", "b", MessageFormat.Text, Priority.Low, DateTime.MinValue, Reoccurrence.Once, DateTime.MinValue));
        }
    }
}

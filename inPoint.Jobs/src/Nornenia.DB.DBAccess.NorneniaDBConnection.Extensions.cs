/*
 * Sets a command timeout on a connection and returns that same connection so calls can chain.
 */
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace inPoint.Jobs
{
    public static class NorneniaDBConnectionExtension
    {
        public static NorneniaDBConnection EnsureTimeout(this NorneniaDBConnection dbConn, int timeout)
        {
            dbConn.EnsureCommandTimeout(timeout);
            return dbConn;
        }
    }
}

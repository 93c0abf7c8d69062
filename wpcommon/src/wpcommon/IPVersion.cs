using System;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using wpcommon;

namespace wpcommon
{
    public partial class IPVersion
    {
        public enum VersionType
        {
            DB,
            PCO
        }

        /// <summary>
        /// Logs under the shared "NORNENIA" logger name rather than the class type.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("NORNENIA");

        /// <summary>
        /// Gets the compiled DB version (including REBOL and REVISION ) as number
        /// </summary>
        public static int DBVersionNumber
        {
            get
            {
                return CreateVersionNumber(DBVersion);
            }
        }

        /// <summary>
        /// Set only after a matching version. A failed check leaves it false, so the next call
        /// queries again.
        /// </summary>
        private static bool readsuccessfully = false;

        public static void VerifyDBVersion()
        {
            if (readsuccessfully)
                return;

            string databaseVersion = string.Empty;
            int dbversionnumber = 0;
            bool ok = CheckDBVersion(out databaseVersion, out dbversionnumber);

            // If reading failed, dbversionnumber is 0, so any nonzero expected version takes the
            // smaller-than branch and throws.
            int expecteddbversion = IPVersion.DBVersionNumber;
            if (expecteddbversion == dbversionnumber)
            {
                readsuccessfully = true;
                return;
            }

            string msg;
            if (expecteddbversion < dbversionnumber)
                msg = string.Format("The database version ({0}) is greater than the expected version ({1}).", databaseVersion, IPVersion.DBVersion);
            else
                msg = string.Format("The database version ({0}) is smaller than the expected version ({1}).", databaseVersion, IPVersion.DBVersion);
            logger.Error(msg);

            throw new DBVersionException(msg, databaseVersion, IPVersion.DBVersion);
        }


        public static int CreateVersionNumber(int major, int minor, int build, int revision)
        {
            return major * 1000000000 + minor * 1000000 + build * 1000 + revision;
        }
        public static int CreateVersionNumber(string versionText)
        {
            // Version.Parse sets missing parts to -1, so "1.2.3" packs as 1002002999. Malformed
            // text makes Parse throw.
            System.Version v = System.Version.Parse(versionText);
            return CreateVersionNumber(v.Major, v.Minor, v.Build, v.Revision);
        }



        /// <summary>
        /// Both shorter overloads discard the extra outputs and return only the match result.
        /// </summary>
        public static bool CheckDBVersion()
        {
            string dbversion = string.Empty;
            return CheckDBVersion(out dbversion);
        }

        public static bool CheckDBVersion(out string dbVersion)
        {
            int dbversionnumber = 0;
            return CheckDBVersion(out dbVersion, out dbversionnumber);
        }

        public static bool CheckDBVersion(out string dbVersion, out int dbVersionNumber)
        {
            System.Version expectedVersion = System.Version.Parse(IPVersion.DBVersion);

            int major = 0;
            int minor = 0;
            int build = 0;
            int revision = 0;

            // The using blocks dispose the connection and the command when the check ends.
            using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
            using (NorneniaDBCommand cmd = conn.CreateCommand())
            {
                try
                {
                    cmd.FormatCommandText("select major, minor, build, revision from {0}.version where versiontype={1} order by timestamp desc",
                        ConfigurationFileManager.NorneniaDbSchema, cmd.AddParameterIn("versiontype", System.Data.DbType.AnsiString, VersionType.DB.ToString()));
                    using (System.Data.IDataReader re = cmd.ExecuteReader())
                    {
                        // Only the first row, the newest by timestamp, is read. With no rows, all
                        // parts stay 0.
                        if (re.Read())
                        {
                            major = NorneniaDBConnection.ReadNumeric(re, 0);
                            minor = NorneniaDBConnection.ReadNumeric(re, 1);
                            build = NorneniaDBConnection.ReadNumeric(re, 2);
                            revision = NorneniaDBConnection.ReadNumeric(re, 3);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Error getting the version", ex);
                }

                dbVersion = major.ToString() + "." + minor.ToString() + "." + build.ToString() + "." + revision.ToString();
                dbVersionNumber = CreateVersionNumber(major, minor, build, revision);

                // Returns true only when all four parts equal those parsed from DBVersion.
                if (major != expectedVersion.Major || minor != expectedVersion.Minor || build != expectedVersion.Build || revision != expectedVersion.Revision)
                {
                    return false;
                }
                return true;
            }

        }

        /// <summary>
        /// Runs the same query for the PCO type, but without a catch, so database errors propagate
        /// to the caller. Returns true only if the newest PCO row equals pcoVersion.
        /// </summary>
        public static bool IsPCOExecuted(string pcoVersion)
        {
            System.Version expectedVersion = System.Version.Parse(pcoVersion);

            int major = 0;
            int minor = 0;
            int build = 0;
            int revision = 0;

            using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
            using (NorneniaDBCommand cmd = conn.CreateCommand())
            {
                cmd.FormatCommandText("select major, minor, build, revision from {0}.version where versiontype={1} order by timestamp desc",
                    ConfigurationFileManager.NorneniaDbSchema, cmd.AddParameterIn("versiontype", System.Data.DbType.AnsiString, VersionType.PCO.ToString()));
                using (System.Data.IDataReader re = cmd.ExecuteReader())
                {
                    if (re.Read())
                    {
                        major = NorneniaDBConnection.ReadNumeric(re, 0);
                        minor = NorneniaDBConnection.ReadNumeric(re, 1);
                        build = NorneniaDBConnection.ReadNumeric(re, 2);
                        revision = NorneniaDBConnection.ReadNumeric(re, 3);
                    }
                }

                if (major != expectedVersion.Major || minor != expectedVersion.Minor || build != expectedVersion.Build || revision != expectedVersion.Revision)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Stores the local time from DateTime.Now as the timestamp the reads sort on, and puts
        /// userName in versioncomment. versiontype is the enum name, "DB" or "PCO", matching the
        /// reads' filter.
        /// </summary>
        public static void WriteVersion(int major, int minor, int build, int revision, VersionType versionType, string userName)
        {
            using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
            {
                conn.ExecuteInsert(null, ConfigurationFileManager.NorneniaDbSchema, "version",
                        "major", major, "minor", minor, "build", build, "revision", revision,
                        "timestamp", DateTime.Now,
                        "versioncomment", userName,
                        "versiontype", versionType.ToString());
            }
        }

    }
}

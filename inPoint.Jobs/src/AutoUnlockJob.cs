using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using log4net;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Archive.Jobs;
using Nornenia.DB; using static Nornenia.DB.DBAccess;


namespace inPoint.Jobs
{
    /// <summary>
    /// Dataclass to read and persist archive unit time values.
    /// </summary>
    public class AutoUnlockJobSettings
    {
        /// <summary>
        /// One archive and unit.
        /// </summary>
        public class ArchiveUnit
        {
            #region constants

            /// <summary>Uses a day</summary>
            private const string RXP_DAY_H_MM_SS = @"d\.h\:mm\:ss";
            /// <summary>uses only hours</summary>
            private const string RXP_H_MM_SS = @"h\:mm\:ss";
            /// <summary>full timespan</summary>
            private const string RXP_FULLTS = @"d\.h\:mm\:ss";
            #endregion constants

            /// <summary>Id of the archive</summary>
            [XmlAttribute]
            public short ArchiveId;
            /// <summary>Id of the unit </summary>
            [XmlAttribute]
            public short UnitId;
            /// <summary>Timeout</summary>
            [XmlIgnore]
            public TimeSpan TimeOutTS;

            /// <summary>
            /// Constructor
            /// </summary>
            public ArchiveUnit()
            {
            }

            /// <summary>
            /// String based timeout value.<br></br>
            /// Supported formats:<br></br>
            /// - d.h:mm:ss<br></br>
            /// - d.h:mm<br></br>
            /// - d.h<br></br>
            /// - h:mm:ss<br></br>
            /// - h:mm
            /// </summary>
            [XmlAttribute]
            public string TimeOut
            {
                // The getter writes the time span with the first format the setter tries, so a
                // value read back from the XML can be parsed again.
                get
                {
                    return TimeOutTS.ToString(RXP_DAY_H_MM_SS);
                }
                set
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        // A missing or empty attribute gives a zero timeout, and ProcessUnit skips
                        // units whose timeout is under one second.
                        TimeOutTS = default(TimeSpan);
                        return;
                    }

                    // The formats are tried in this order and the first match wins. All parsing
                    // uses the invariant culture, so the separators do not depend on the server
                    // locale.
                    foreach (string s in new[] { RXP_DAY_H_MM_SS, @"d\.h\:mm", @"d\.h", RXP_H_MM_SS, @"h\:mm" })
                    {
                        if (TimeSpan.TryParseExact(value, s, System.Globalization.CultureInfo.InvariantCulture, out TimeOutTS))
                            return;
                    }

                    // Any other text stops deserialization of the whole settings document instead
                    // of silently using a zero timeout.
                    throw new ArgumentException("Unsupported time span format while deserializing 'AutoUnlockJob.ArchiveUnit', string = " + value + 
                        "\r\nSupported formats: h:mm:ss  h:mm  d.h:mm:ss  d.h:mm  d.h");
                }
            }

            /// <summary>
            /// Converts this config class to a readable string.
            /// </summary>
            public override string ToString()
            {
                string txt = "Archive {0}, Unit {1}, TimeOut {2}";

                // An id of zero or below prints as "All", matching the -1 wildcard used by
                // FindArchive. Duration() makes a negative timeout count as set rather than "N/A".
                return string.Format(txt, ArchiveId > 0 ? ArchiveId.ToString() : "All", UnitId > 0 ? UnitId.ToString() : "All",
                    TimeOutTS.Duration().TotalSeconds > 0 ? TimeOutTS.ToString(RXP_DAY_H_MM_SS) : "N/A");
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public AutoUnlockJobSettings()
        {
        }

        /// <summary>
        /// Creates default config class.<br></br>
        /// Archive, Unit = -1 (for all archives and units)<br></br>
        /// Timeout = 1 day
        /// </summary>
        public static AutoUnlockJobSettings CreateDefault()
        {
            // -1 for both ids matches every archive and unit in FindArchive and HasArchive. The
            // timeout is one day.
            ArchiveUnit au = new ArchiveUnit() { ArchiveId = -1, UnitId = -1, TimeOutTS = new TimeSpan(1, 0, 0, 0) };
            List<ArchiveUnit> l = new List<ArchiveUnit>();
            l.Add(au);

            return new AutoUnlockJobSettings() { ArchiveUnits = l };
        }
        /// <summary>
        /// Searches for the exact unit.<br></br>
        /// Or a settings for all units in this archive.<br></br>
        /// Or settings for all archives and all units.
        /// </summary>
        public ArchiveUnit FindArchive(short archive, short unit)
        {
            // A null list means no match at all, not the default settings.
            if (ArchiveUnits == null)
                return null;

            // Searched archive with searched unit
            ArchiveUnit res = ArchiveUnits.Find(c => (c.ArchiveId == archive && c.UnitId == unit));
            // Precedence is exact unit, then the archive with unit -1, then -1/-1. With entries
            // (3,5) and (3,-1), unit 5 of archive 3 gets the first entry, unit 7 gets the second,
            // and archive 4 gets null unless a -1/-1 entry exists.
            if (res != null)
                return res;

            // Searched archive with all units
            res = ArchiveUnits.Find(c => (c.ArchiveId == archive && c.UnitId == -1));
            if (res != null)
                return res;

            // All archives, all units
            res = ArchiveUnits.Find(c => (c.ArchiveId == -1 && c.UnitId == -1));

            // An entry with archive -1 but a specific unit is never returned here.
            return res;
        }
        /// <summary>
        /// Checks if the the archive is included in this config.
        /// </summary>
        public bool HasArchive(short archive)
        {
            // This is only a prefilter per archive: any negative ArchiveId matches every archive,
            // and FindArchive still decides per unit, so an archive can pass here and have no unit
            // processed.
            return ArchiveUnits.FindIndex(c => (c.ArchiveId == archive || c.ArchiveId < 0)) >= 0;
        }
        /// <summary>
        /// List of ArchiveUnit containing unit time values;
        /// </summary>
        public List<ArchiveUnit> ArchiveUnits
        {
            get { return archiveUnits; }
            set { archiveUnits = value; }
        }
        /// <summary>Backing field for ArchiveUnits</summary>
        private List<ArchiveUnit> archiveUnits = new List<ArchiveUnit>();
    }
}

namespace AutoUnlockJobHost
{
    using inPoint.Jobs;
    [JobInfo("inPoint AutoUnlock Job", documentationLink: "management-jobs.html#inpoint-autounlock-job")]
    class AutoUnlockJob : Job
    {
        #region constants

        /// <summary>Job Name</summary>
        private const string LOGGER_JOB_NAME = "inPoint.Jobs.AutoUnlockJob";

        #endregion constants
        #region fields

        /// <summary>JobManager of the server</summary>
        IJobManagerForJob mJobExec = null;
        /// <summary>Myself</summary>
        JobDescription mDesc = null;
        /// <summary>Continue in running?</summary>
        bool mbContinue = false;
        /// <summary>Just for info in while run (mDesc has the dbvalue)</summary>
        int mErrorCount;
        /// <summary>Just for info in while run (mDesc has the dbvalue)</summary>
        int mnProcessed;
        /// <summary>The exception logger</summary>
        ILog mLogger = LogManager.GetLogger(LOGGER_JOB_NAME);
        /// <summary>Performance Logger</summary>
        Nornenia.NorneniaStopWatch.SwLog mPerfLog = new Nornenia.NorneniaStopWatch.SwLog(LOGGER_JOB_NAME);
        /// <summary>Settings</summary>
        AutoUnlockJobSettings mSettings = new AutoUnlockJobSettings();

        #endregion fields
        #region properties

        /// <summary>
        /// Returns our Job description class
        /// </summary> 
        public JobDescription JobDesc
        {
            get { return mDesc;  }
            private set { mDesc = value; }
        }
        /// <summary>
        /// Gets/Sets whether this job should continue
        /// </summary>
        public bool CanContinue
        {
            get { return mbContinue;  }
            set { mbContinue = value; }
        }
        /// <summary>
        /// Gets/Sets the Error count - prepared for persistence
        /// </summary>
        public int ErrorCount
        {
            get { return mErrorCount;  }
            set { mErrorCount = value; }
        }
        /// <summary>
        /// Gets/Sets the processed documents count - prepared for persistence
        /// </summary>
        public int Processed
        {
            get { return mnProcessed;  }
            set { mnProcessed = value; }
        }
        #endregion properties 

        #region methods

        /// <summary>
        /// Init our job.
        /// </summary>
        /// <param name="desc">The big job description class</param>
        /// <param name="jobExecuter"></param>
        public void Init(JobDescription desc, IJobManagerForJob jobExecuter)
        {
            this.JobDesc = desc;
            this.mJobExec = jobExecuter;
            // The counters start from the values stored in the job description, so they keep
            // adding up across runs.
            this.ErrorCount = desc.CurErrors;
            Processed = desc.Processed;
            // The job name is appended to the logger names so log output can be configured per job
            // instance.
            mLogger = LogManager.GetLogger(LOGGER_JOB_NAME + "." + desc.JobName);
            mPerfLog = new Nornenia.NorneniaStopWatch.SwLog(LOGGER_JOB_NAME + "." + desc.JobName);
            // Without stored settings the job falls back to a one-day timeout for every archive
            // and unit.
            mSettings = desc.ReadSettingsXML<AutoUnlockJobSettings>(true);
            if (mSettings == null)
                mSettings = AutoUnlockJobSettings.CreateDefault();
        }
        /// <summary>
        /// Run the job.
        /// </summary>
        /// <returns>
        /// Returns false if it was unable to run, for example if the job is already in run mode
        /// </returns>
        public bool Run()
        {
            bool retVal = false;
            // Empty or missing settings are logged as an error and the job is marked finished, and
            // Run returns true.
            if (mSettings == null || mSettings.ArchiveUnits == null || mSettings.ArchiveUnits.Count == 0)
            {
                mJobExec.LogError(JobDesc.JobId, 1, 0, null, "Job Settings", "Missing Settings");
                mJobExec.SetToFinished(JobDesc.JobId);
                CanContinue = false;
                return true;
            }

            Nornenia.Archive.INorneniaArchive archive = wpcommon.NorneniaArchiveHelper.ConnectForServerAnonymous();
            // The query only matches documents whose UserId is this user's id. If the lookup gives
            // null, the user filter is left out.
            Nornenia.Archive.API.PAUser user = Nornenia.Archive.Common.NorneniaArchiveConnect.FindUserByName("System");

            foreach (ArchiveInfo ai in archive.ListArchives())
            {
                // CanContinue is checked between archives so a stop request ends the run before
                // the next archive.
                if (!CanContinue) break;

                if (mSettings.HasArchive(ai.Id))
                {
                    if (CheckInDocumentsInCheckOutState(archive, ai, user))
                        retVal = true;
                }
            }

            // True if at least one archive's unit processing returned more than zero.
            return retVal;
        }
        /// <summary>
        /// Performe check in job action.<br></br>
        /// </summary>
        /// <returns>
        /// True when the units returned a count greater than zero; false otherwise.
        /// </returns>
        bool CheckInDocumentsInCheckOutState( Nornenia.Archive.INorneniaArchive archive,
            Nornenia.Archive.ArchiveInfo ai, Nornenia.Archive.API.PAUser user = null)
        {
            int processed = 0;

            using (new Nornenia.NorneniaStopWatch(mPerfLog, "{0} archive", ai.Id))
            {
                try
                {
                    mLogger.InfoFormat("Job {0}, Archive {1} ({2})", JobDesc.JobName, ai.Name, ai.Id);
                    // One connection and one command serve all units of the archive. Only the
                    // parameter values change per unit in ProcessUnit.
                    using (NorneniaDBConnection conn = archive.GetDbConnection(ai.Id))
                    {
                        using (NorneniaDBCommand cmd = conn.CreateCommand())
                        {
                            // The scheme prefix is put into the SQL text, while status, date and
                            // user go in as parameters. The date set here is replaced for each
                            // unit.
                            string txt = string.Format("Select DocId From {0}DocMain" +
                                " Where Status = {1} And (CheckOutDate < {2} Or CheckOutDate Is Null)",
                                archive.GetDBSchemeForArchive(ai.Id), cmd.AddParameterIn("status", DbType.Int32, (int)LogicalDocMainStatus.CheckedOut),
                                cmd.AddParameterIn("enddate", DbType.DateTime, DateTime.Now));

                            // The user parameter is only added when there is a user, so the query
                            // text and its parameters stay consistent.
                            if (user != null)
                                txt += string.Format(" And UserId = {0}", cmd.AddParameterIn("userid", DbType.Int32, user.Id));
                            cmd.CommandText = txt;

                            foreach (ArchiveInfo.UnitInfo ui in ai.Units)
                            {
                                if (!CanContinue) break;
                                processed += ProcessUnit(archive, cmd, ai, ui);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception here stops the remaining units of this archive, but the other
                    // archives still run.
                    string s = string.Format("CheckIn Job {0}, Archive {1} ({2}), General Exception: {3}",
                        JobDesc.JobName, ai.Name, ai.Id, ex.Message);
                    mLogger.Error(s);
                    ErrorCount++;
                    this.mJobExec.LogError(JobDesc.JobId, ErrorCount, processed, null,
                        "Exception", ex.Message);
                }
            }

            // processed holds the sum of ProcessUnit's return values.
            return processed > 0;
        }
        /// <summary>
        /// Performe check in job action.<br></br>
        /// </summary>
        /// <returns>
        /// The number of documents checked in for this unit.
        /// </returns>
        int ProcessUnit(Nornenia.Archive.INorneniaArchive archive, NorneniaDBCommand cmd, ArchiveInfo ai, ArchiveInfo.UnitInfo ui)
        {
            int processed = 0;
            AutoUnlockJobSettings.ArchiveUnit aup = mSettings.FindArchive(ai.Id, ui.Id);
            // No matching entry, or a timeout under one second (including negative), leaves the
            // unit untouched.
            if (mSettings == null || aup == null || aup.TimeOutTS.TotalSeconds < 1)
                return processed;

            // Cutoff for checkout age. With now at 10:00 and a timeout of 1.2:00, documents
            // checked out before 08:00 the previous day qualify. Rows with no CheckOutDate always
            // qualify.
            DateTime tsilenced = DateTime.Now.Subtract(aup.TimeOutTS);

            using (new Nornenia.NorneniaStopWatch(mPerfLog, "{0}/{1} Unit", ai.Id, ui.Id, tsilenced))
            {
                mLogger.InfoFormat("Job {0}, Archive {1} ({2}), Unit {3} ({4}), doc older than {5}", JobDesc.JobName, ai.Name, ai.Id, ui.Name, ui.Id, tsilenced);
                cmd.SetParamValue("status", (int)LogicalDocMainStatus.CheckedOut);
                cmd.SetParamValue("enddate", tsilenced);
                using (IDataReader dr = cmd.ExecuteReaderIgnoreNoObject())
                {
                    // CanContinue is tested after each row is read, so a stop request ends the
                    // unit within one document.
                    while (dr.Read() && CanContinue)
                    {
                        Nornenia.Archive.EID eid = null;
                        try
                        {
                            // The first column is read as a string document id.
                            eid = new Nornenia.Archive.EID(archive.Location, ai.Id, ui.Id, dr.GetString(0));
                            archive.CheckIn(eid);
                            processed++;
                        }
                        catch (Exception ex)
                        {
                            string s = string.Format("CheckIn Job {0}, Document {1} " +
                                ", General Exception: {2}",
                                JobDesc.JobName, (eid == null ? "EID is null " : eid.ToString()), ex.Message);
                            mLogger.Error(s);
                            ErrorCount++;
                            this.mJobExec.LogError(JobDesc.JobId, ErrorCount, processed, null,
                                "Exception", ex.Message);
                        }
                    }
                }
            }

            return processed;
        }

        #endregion methods

    }
}

/*
 * Cleans up in four passes that Run starts in a fixed order, once Init has loaded the settings,
 * counters and job manager: purging expired recycle-bin entries in each archive database, removing
 * or resetting reminders past their expiry, unsharing link shares past their due date, and
 * deleting old finished scheduler jobs together with the job-table rows they reference. Each pass
 * is skipped by its own Skip flag or when CanContinue is false, and every read loop rechecks
 * CanContinue, so a caller can stop the job between rows. The passes share the Processed and
 * ErrorCount counters, time themselves, and each reports a summary through the job manager.
 * Recycle entries are purged through PurgeDocument or the recursive PurgeItem, which first verify
 * that the item really was deleted. Failures are written back to the recycle row with a retry
 * date, and that date decides when a later run picks the row up again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using HierarchyCommon;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Archive.Jobs;
using Nornenia.Unify.Common;
using inPoint.Utils;
using wpcommon;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using DBAccess = Nornenia.DB.DBAccess;
using NorneniaStopWatch = Nornenia.NorneniaStopWatch;
using SwLog = Nornenia.NorneniaStopWatch.SwLog;

namespace inPoint.Jobs
{
  [global::Nornenia.Archive.Jobs.JobInfoAttribute("inPoint CleanUp Job", "management-jobs.html#inpoint-cleanup-job", null)]
  public class CleanUpJob : global::Nornenia.Archive.Jobs.Job
  {
    /// <summary>
    /// Base logger name; Init appends "#" and the job name so each configured job logs under its
    /// own name.
    /// </summary>
    private const string LogSource = "inPoint.Jobs.CleanUpJob";
    /// <summary>
    /// Set only by Init; every pass reports its summary and errors through it, so Init must run
    /// before Run.
    /// </summary>
    private IJobManagerForJob jobManager = null;
    private JobDescription jobDesc = null;
    /// <summary>
    /// Starts false, and neither the constructor nor Init sets it, so Run does nothing until a
    /// caller sets CanContinue to true; clearing it stops the loops at their next check.
    /// </summary>
    private bool canContine = false;
    /// <summary>
    /// Seeded by Init from the job description, so the counts carry on from earlier runs; each pass
    /// reports its own share as the difference from the value it saw when it started.
    /// </summary>
    private int errors = 0;
    private int processed = 0;
    private ILog log = LogManager.GetLogger(LogSource);
    private SwLog swLog = new SwLog(LogSource);
    /// <summary>
    /// Defaults, so Run has values even when Init finds no settings XML.
    /// </summary>
    private CleanUpJobSettings cleanUpSettings = new CleanUpJobSettings();

    /// <summary>
    /// Precomputes one per-job-type rule, a cutoff date plus anchored include and exclude patterns;
    /// it is built once per sweep and then tested against each row's job type.
    /// </summary>
    public class InPointJobSettingsEx
    {
      public int DeleteAgeDays;

      public string Info { get; }
      public DateTime TargetDate { get; }
      public Regex IncludeRegEx { get; }
      public Regex ExcludeRegEx { get; }

      /// <summary>
      /// Wraps all patterns in one ^(...)$ alternation, so a pattern must match the whole job type,
      /// case-insensitively; null or an empty array yields null, which IsMatch reads as no filter.
      /// For example, Export.* and Import joined by Join with "|" give ^(Export.*|Import)$, which
      /// matches "import" but not "ImportAll".
      /// </summary>
      private static Regex GetRegExpr(string[] matchStrings)
      {
        if ((matchStrings == null) || (matchStrings.Length == 0))
        {
          return null;
        }

        return new Regex(@"^(" + matchStrings.Join("|") + @")$",
                              RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase);
      }

      /// <summary>
      /// A DeleteAgeDays of 0 or less gives DateTime.MinValue, and since no date is earlier, the
      /// TargetDate &gt; date test in the sweeps is then always false, so job types this rule
      /// matches are kept. With 30, TargetDate is now minus 30 days.
      /// </summary>
      public InPointJobSettingsEx(DateTime now, CleanupInPointJobSetting js)
      {
        TargetDate = (js.DeleteAgeDays <= 0) ? DateTime.MinValue
                                             : now.AddDays(-js.DeleteAgeDays);

        ExcludeRegEx = GetRegExpr(js.Exclude);
        IncludeRegEx = GetRegExpr(js.Include);
        // The text is built once here and returned by ToString for the per-row debug lines.
        Info = string.Format(
            "settings(DeleteAgeDays={0}, TargetDate={1}, IncludeRegEx={2}, ExcludeRegEx={3})",
            js.DeleteAgeDays, TargetDate, IncludeRegEx, ExcludeRegEx);
      }

      /// <summary>
      /// Exclude is tested first and wins over include; with no include list, every type not
      /// excluded matches. Example: with exclude Temp.* and no include, "TempA" gives false and
      /// "Export" gives true; adding include Export makes "Import" false.
      /// </summary>
      public bool IsMatch(string jobType)
      {
        if (ExcludeRegEx != null)
        {
          if (ExcludeRegEx.IsMatch(jobType))
          {
            return false;
          }
        }

        if (IncludeRegEx != null)
        {
          if (IncludeRegEx.IsMatch(jobType))
          {
            return true;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return true;
        }
      }

      public override string ToString() { return Info; }
    }

    public CleanUpJob()
    {
    }

    /// <summary>
    /// Shared by every instance and replaced for all of them through SetWorkplaceModules; the
    /// recycle, reminder and share passes call into it.
    /// </summary>
    private static WorkplaceModules wpExternalModules = new WorkplaceModules();

    public JobDescription JobDesc
    {
      get { return jobDesc; }
      private set { jobDesc = value; }
    }

    public bool CanContinue
    {
      get { return canContine; }
      set { canContine = value; }
    }

    public int ErrorCount
    {
      get { return errors; }
      set { errors = value; }
    }

    public int Processed
    {
      get { return processed; }
      set { processed = value; }
    }

    public static void SetWorkplaceModules(WorkplaceModules wpExternalModules)
    {
      CleanUpJob.wpExternalModules = wpExternalModules;
    }

    /// <summary>
    /// Must run before Run: it stores the description and job manager, seeds the counters from the
    /// description and reads the settings XML, falling back to defaults when none comes back.
    /// </summary>
    public void Init(JobDescription desc, IJobManagerForJob jobExecuter)
    {
      JobDesc = desc;
      jobManager = jobExecuter;

      ErrorCount = desc.CurErrors;
      Processed = desc.Processed;
      // Loggers are rebuilt with the job name appended, so several configured jobs keep separate
      // log streams.
      log = LogManager.GetLogger(LogSource + "#" + desc.JobName);
      swLog = new SwLog(LogSource + "#" + desc.JobName);

      cleanUpSettings = desc.ReadSettingsXML<CleanUpJobSettings>(true);

      if (cleanUpSettings == null)
      {
        cleanUpSettings = new CleanUpJobSettings();
      }
    }

    // Returns a string with been shortened to max characters.
    // If the string is shorter than max, the original string is returned. 
    private string GetStrMaxLength(string str, int max)
    {
      // A null message passes through unchanged; for example a 2500-character text with max 2000
      // keeps its first 2000 characters.
      if (str == null)
      {
        return null;
      }

      if (str.Length > max)
      {
        return str.Substring(0, max);
      }

      return str;
    }

    /// <summary>
    /// Each pass is guarded by its Skip flag and by CanContinue, and Run returns true when any pass
    /// reports work; because |= on bool doesn't short-circuit, later passes still run after an
    /// earlier one returns true.
    /// </summary>
    public bool Run()
    {
      bool anyDataProcessed = false;        

      // One clock reading feeds every cutoff, so all passes use the same moment; each cutoff is
      // now minus the configured days, e.g. DeleteAgeDays 30 gives now minus 30 days.
      var systemTime = DateTime.Now;
      var deleteTargetDate = systemTime.AddDays(-cleanUpSettings.DeleteAgeDays);
      // The purge cutoff is now itself, so recycle rows whose RETRY_DATE has already passed are
      // retried.
      var purgeTargetDate = systemTime;
      var reminderDate = systemTime.AddDays(-cleanUpSettings.DeleteAgeDaysReminder);
      var shareDate = systemTime.AddDays(-cleanUpSettings.DeleteAgeDaysShare);
      var jobRetDate = systemTime.AddDays(-cleanUpSettings.DeleteAgeDaysJobs);

      if (!cleanUpSettings.SkipRecycleBin)
      {
        if (CanContinue)
        {
          anyDataProcessed |= ProcessRecycleBin(deleteTargetDate, purgeTargetDate);
        }
      }

      if (!cleanUpSettings.SkipReminder)
      {
        if (CanContinue)
        {
          anyDataProcessed |= DeleteOldReminders(reminderDate);
        }
      }

      if (!cleanUpSettings.SkipShare)
      {
        if (CanContinue)
        {
          anyDataProcessed |= UnshareDueShares(shareDate);
        }
      }

      if (!cleanUpSettings.SkipJobs)
      {
        if (CanContinue)
        {
          // A job age of 0 or less turns the whole job pass off, and the per-type rules only act
          // when it is positive.
          if (cleanUpSettings.DeleteAgeDaysJobs > 0)
          {
            // The scheduler-job sweep runs first and removes referenced job-table rows along with
            // their scheduler jobs; the second sweep then ages job-table rows by their own status
            // and dates.
            anyDataProcessed |= DeleteInPointJobs(jobRetDate, systemTime, cleanUpSettings.inPointJobs);          
            anyDataProcessed |= DeleteInPointQueueJobs(jobRetDate, systemTime, cleanUpSettings.inPointJobs);
          }
        }
      }      


      return anyDataProcessed;
    }

    public static Nornenia.Archive.Jobs.IJobManager GetJobManager()
    {
      // The app setting takes priority. Only when it is empty is the URL taken from the Nornenia
      // config, or else from the archive config.
      string url = System.Configuration.ConfigurationManager.AppSettings["JobManagerUrl"];

      if (string.IsNullOrEmpty(url))
      {
        var norneniaConfig = new NorneniaConfigLoader().Load();
        if (norneniaConfig == null)
        {
          norneniaConfig = ConfigurationFileManager.NorneniaArchiveConfig;
        }

        if (norneniaConfig != null)
        {
          url = norneniaConfig.JobManagerUrl;
        }
      }

      // Whatever url was found, possibly still null or empty, is handed unchanged to the channel
      // factory.
      return Nornenia.Archive.Jobs.JobManager.CreateChannelFactory(url).CreateChannel();
    }

    /// <summary>
    /// Null or an empty list both yield null, so the callers' settings?.Find returns null and every
    /// row falls back to the global cutoff. Find returns the first setting whose IsMatch passes, so
    /// configuration order sets precedence when patterns overlap.
    /// </summary>
    private static List<InPointJobSettingsEx> GetSettingsList(DateTime now,
                              IEnumerable<CleanupInPointJobSetting> inPointJobs)
    {
      List<InPointJobSettingsEx> settings = null;

      if (inPointJobs != null)
      {
        settings = inPointJobs.Select(x => new InPointJobSettingsEx(now, x)).ToList();
        if (settings.Count == 0)
        {
          settings = null;
        }
      }

      return settings;
    }

    /// <summary>
    /// Walks finished scheduler jobs older than targetDate, reads the job-table id from each job's
    /// settings XML, and deletes the scheduler job and the referenced row when the matching rule's
    /// cutoff, or else targetDate, is later than that row's date. Jobs whose settings carry no id,
    /// or whose id points to a missing row, are stopped and deleted at once. Returns whether
    /// anything was deleted.
    /// </summary>
    private bool DeleteInPointJobs(DateTime targetDate, DateTime now,
                                  IEnumerable<CleanupInPointJobSetting> inPointJobs)
    {
      var settings = GetSettingsList(now, inPointJobs);
      // Lazy defers creating the job manager channel until the first job needs stopping or
      // deleting, and then reuses it.
      var lazyJobManager = new Lazy<Nornenia.Archive.Jobs.IJobManager>(GetJobManager);

      using (new NorneniaStopWatch(swLog, "DeleteInPointJobs", targetDate))
      {
        int deleted = 0;
        int prevProcessed = Processed;
        int prevErrors = ErrorCount;
        Stopwatch spTime = Stopwatch.StartNew();

        try
        {
          // The reader stays open on conn while finds and deletes run on conn2, so the two
          // statement streams don't share a connection.
          using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
          using (NorneniaDBCommand cmd = conn.CreateCommand(null))
            using (NorneniaDBConnection conn2 = ConfigurationFileManager.NorneniaDbConnection)
              using (var taskDAO = JobManager.CreateDeleteCommand(conn2))
                using (var inPointSysteDao = JobManager.CreateFindCommand(conn2))
                {
                  // AddParameterIn is called in the argument list only to register LIMIT_DATE on
                  // the command; the SQL names it directly as :LIMIT_DATE. Only rows with
                  // JOB_STATUS 3 that finished before the global cutoff come back, so the per-type
                  // rules decide only among these rows.
                  cmd.CommandText = string.Format("SELECT j.JOB_ID, j.JOB_NAME, j.SETTINGS FROM {0}DBO.JOB_QUEUE j WHERE (j.JOB_STATUS = 3) AND (j.FINISH_DATE<:LIMIT_DATE)", ConfigurationFileManager.NorneniaDbSchema, cmd.AddParameterIn("LIMIT_DATE", DbType.DateTime, targetDate));

                  using (IDataReader dr = cmd.ExecuteReader())
                  {
                    // CanContinue is checked before each row, so clearing it ends the sweep after
                    // the current job.
                    while (dr.Read() && CanContinue)
                    {
                      var p1 = new
                      {
                        JobId = DBAccess.ConvertValue<string>(dr, 0, ""),
                        JobName = DBAccess.ConvertValue<string>(dr, 1, ""),
                        Settings = DBAccess.ConvertValue<byte[]>(dr, 2, null),
                      };

                      try
                      {
                        JobDescription jd = new JobDescription { Settings = p1.Settings };
                        // A null settings object and a missing id both end as 0 through the ?. and
                        // ?? chain.
                        var inPointQueueId = jd.ReadSettingsXML<JobsQueueHandlerJobSettings>(true)?.JobsQueueId ?? 0;

                        if (inPointQueueId == 0)
                        {
                          log.WarnCmn(() => String.Format("The JobId='{0}' (Name='{1}') doesn't have any known inpoint-jobid-data in its Setting-property! Option: force read of job-status=RUNNING ....", p1.JobId, p1.JobName), "inPoint.Jobs.CleanUpJob");
                          // Such jobs are stopped and deleted without any age check and still
                          // count as deleted.
                          bool changed1 = lazyJobManager.Value.StopJob(p1.JobId);
                          bool deleted1 = lazyJobManager.Value.DeleteJob(p1.JobId);

                          deleted++;
                          continue;
                        }

                        var inPointQueueJob = inPointSysteDao.Find(inPointQueueId);

                        if (inPointQueueJob == null)
                        {
                          log.WarnCmn(() => String.Format("The JobId='{0}' (Name='{1}') has a reference to an inPoint-Job ({2}) but this job doesn't exist in the database! Option: force delete of job with status=RUNNING ....", p1.JobId, p1.JobName, inPointQueueId), "inPoint.Jobs.CleanUpJob");
                          bool changed1 = lazyJobManager.Value.StopJob(p1.JobId);
                          bool deleted1 = lazyJobManager.Value.DeleteJob(p1.JobId);

                          deleted++;
                          continue;
                        }

                        var jobType = inPointQueueJob.Jobtype;

                        // An unset (default) FinishDate falls back to CreateDate, so those rows
                        // are aged by when they were created.
                        var dateToCompare = (inPointQueueJob.FinishDate == default(DateTime) ? inPointQueueJob.CreateDate : inPointQueueJob.FinishDate);
                        var isMatchSetting = settings?.Find(x => x.IsMatch(jobType));

                        bool deleteJobAndInPointJob = false;

                        if (isMatchSetting != null)
                        {
                          // Example: with a 10-day rule and a row finished 12 days ago, TargetDate
                          // (now minus 10 days) is later, so the job is deleted; a row finished 5
                          // days ago is kept.
                          deleteJobAndInPointJob = isMatchSetting.TargetDate > dateToCompare;
                          log.DebugCmn(() => String.Format("{0}/{1}/{2}", isMatchSetting, p1.JobId, deleteJobAndInPointJob), "inPoint.Jobs.CleanUpJob");
                        }
                        else
                        {
                          deleteJobAndInPointJob = targetDate > dateToCompare;
                          log.DebugCmn(() => String.Format("{0}/{1}/{2}", targetDate, p1.JobId, deleteJobAndInPointJob), "inPoint.Jobs.CleanUpJob");
                        }

                        if (deleteJobAndInPointJob)
                        {
                          // The scheduler job is stopped and deleted through the job manager, then
                          // the referenced row is deleted on conn2 by its id.
                          bool changed = lazyJobManager.Value.StopJob(p1.JobId);
                          bool deleted1 = lazyJobManager.Value.DeleteJob(p1.JobId);

                          int assetsDeleted = taskDAO.Delete(inPointQueueId);

                          deleted++;
                        }
                      }
                      catch (Exception ex)
                      {
                        // A failure on one job is logged and the loop moves on to the next row;
                        // ErrorCount stays as it was for it.
                        log.Error(ex, "Failed to delete job " + p1.JobId + " (" + p1.JobName + "): " + ex.Message, LogSource);
                      }
                    }
                  }
                }
        }
        catch (Exception ex)
        {
          // Reached when the connection, the query or the reader fails; this counts as one error
          // and ends the sweep.
          string text = string.Format("Error when deleting {0}: {1}", JobDesc.JobName, ex.Message);
          log.Error(text);
          ErrorCount++;
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Error", ex.Message);
        }

        // Jobs deleted before a failure still count, because this runs after the catch.
        Processed += deleted;

        spTime.Stop();

        // Example: 135 seconds give 2 and 15, formatted with "0#" as "02" m "15" s.
        int runTime = (int)spTime.Elapsed.TotalSeconds;
        string logMessage = string.Format("Processing [{0}] records, [{1}] errors in [{2}] m [{3}] s",
          Processed - prevProcessed,
          ErrorCount - prevErrors,
          (runTime / 60).ToString("0#"),
          (runTime % 60).ToString("0#"));

        if (deleted == 0)
        {
          log.InfoFormat("No job to delete based on the Setting-properties for job with POISE_JOB_NAME={0} or without Setting at all ...", JobDesc.JobName);
          // The job manager gets the counts and the summary in every outcome, not only on errors.
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "No job to delete in inPoint Jobs...", logMessage);
        }
        else
        {
          log.InfoFormat("Deleted [{0}] inPoint Jobs in inPoint and the queue - based on the ams-job Settings", JobDesc.JobName);
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Deleted inPoint Jobs in inPoint", logMessage);
        }

        return deleted > 0;
      }
    }


    /// <summary>
    /// Sweeps the job table itself: rows with STATUS 2 created before the global cutoff are aged by
    /// finish date, or by creation date when that is unset, against the first matching rule or the
    /// global cutoff, and then deleted by id. There is no per-row catch, so one failing row ends
    /// the sweep through the outer catch.
    /// </summary>
    private bool DeleteInPointQueueJobs(DateTime targetDate, DateTime now,
                                IEnumerable<CleanupInPointJobSetting> inPointJobs)
    {
      var settings = GetSettingsList(now, inPointJobs);

      using (new NorneniaStopWatch(swLog, "DeleteInPointJobs", targetDate))
      {
        int deleted = 0;
        int prevProcessed = Processed;
        int prevErrors = ErrorCount;
        Stopwatch spTime = Stopwatch.StartNew();

        try
        {
          using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
          using (NorneniaDBCommand cmd = conn.CreateCommand(null))
          using (NorneniaDBConnection conn2 = ConfigurationFileManager.NorneniaDbConnection)
          using (var taskDAO = JobManager.CreateDeleteCommand(conn2))
          {
            // Only the registration of LIMIT_DATE matters among the extra format arguments; rows
            // are preselected by CREATE_DATE before the finish-date test below.
            cmd.CommandText = string.Format("select JOB_ID,CREATE_DATE,FINISH_DATE,JOB_TYPE from {0}DBO.poise_inpoint_jobs WHERE (STATUS = 2) AND (CREATE_DATE<:LIMIT_DATE)", ConfigurationFileManager.NorneniaDbSchema, -2, 0, cmd.AddParameterIn("LIMIT_DATE", DbType.DateTime, targetDate));
            using (var dr = cmd.ExecuteReader())
            {
              while (dr.Read() && CanContinue)
              {
                // A null CREATE_DATE would default to now, and no cutoff in the past exceeds that.
                var p3 = new
                {
                  inPointJob = DBAccess.ConvertValue<int>(dr, 0, 0),
                  createDate = DBAccess.ConvertValue<DateTime>(dr, 1, now),
                  finishDate = DBAccess.ConvertValue<DateTime?>(dr, 2, null),
                  jobType = DBAccess.GetValue<string>(dr, 3, ""), // Can contained null
                };

                // Example: a row created 40 days ago but finished 3 days ago is aged as 3 days
                // old, so a 30-day cutoff keeps it.
                var dateToCompare = p3.finishDate ?? p3.createDate;

                var isMatchSetting = settings?.Find(x => x.IsMatch(p3.jobType));
                bool deleteInPointJob = false;

                if (isMatchSetting != null)
                {
                  deleteInPointJob = isMatchSetting.TargetDate > dateToCompare;
                  log.DebugCmn(() => String.Format("{0}/{1}/{2}", isMatchSetting, p3.inPointJob, deleteInPointJob), LogSource);
                }
                else
                {
                  deleteInPointJob = targetDate > dateToCompare;
                  log.DebugCmn(() => String.Format("{0}/{1}/{2}", targetDate, p3.inPointJob, deleteInPointJob), LogSource);
                }

                if (deleteInPointJob)
                {                  
                  // Deletes only the job-table row by id; the scheduler isn't involved here.
                  taskDAO.Delete(p3.inPointJob); 

                  deleted++;
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          string text = string.Format("Error when deleting {0}: {1}", JobDesc.JobName, ex.Message);
          log.Error(text);
          ErrorCount++;
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Error", ex.Message);
        }

        Processed += deleted;

        spTime.Stop();
        int runTime = (int)spTime.Elapsed.TotalSeconds;
        string logMessage = string.Format("Processing [{0}] records, [{1}] errors in [{2}] m [{3}] s",
          Processed - prevProcessed,
          ErrorCount - prevErrors,
          (runTime / 60).ToString("0#"),
          (runTime % 60).ToString("0#"));

        if (deleted == 0)
        {
          log.InfoFormat("No job to delete in inPointQueue for the job with POISE_JOB_NAME={0}...", JobDesc.JobName);
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "No job to delete in inPoint QueueJobs...", logMessage);
        }
        else
        {
          log.InfoFormat("Deleted [{0}] jobs in inPointQueue !", JobDesc.JobName);
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Deleted inPoint Queue Jobs", logMessage);
        }

        return deleted > 0;
      }
    }

    /// <summary>
    /// For each share row with PUBLIC 0 and LINK 1 whose DUE date is before targetDate, deletes the
    /// share as root user and clears the item's ISDISTRIBUTE status once no link share is left on
    /// its URI. The result turns true as soon as one row is read, before that row's changes have
    /// run.
    /// </summary>
    private bool UnshareDueShares(DateTime targetDate)
    {
      using (new NorneniaStopWatch(swLog, "UnshareDueShares", targetDate))
      {
        bool anythingModified = false;
        int prevProcessed = Processed;
        int prevErrors = ErrorCount;
        Stopwatch spTime = Stopwatch.StartNew();

        try
        {
          using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
          using (NorneniaDBCommand cmd = conn.CreateCommand(null))
          using (NorneniaDBConnection conn2 = ConfigurationFileManager.NorneniaDbConnection)
          {
            // Schema, 0 and 1 fill the three placeholders; LIMIT_DATE is registered through the
            // extra argument and referenced as :LIMIT_DATE.
            cmd.CommandText = string.Format("SELECT ITEM_ID, ITEM_URI FROM {0}DBO.ITEM_SHARE WHERE (PUBLIC = {1}) AND (LINK = {2}) AND (DUE < :LIMIT_DATE)",
              ConfigurationFileManager.NorneniaDbSchema, 0, 1, 1, cmd.AddParameterIn("LIMIT_DATE", DbType.DateTime, targetDate));

            using (IDataReader dr = cmd.ExecuteReader())
            {
              while (dr.Read() && CanContinue)
              {
                anythingModified = true;

                int itemId = DBAccess.ConvertValue<int>(dr, 0); // not used     
                ItemURI itemUri = new ItemURI(DBAccess.GetValue<string>(dr, 1));

                // Share is deleted as a core object !!
                wpExternalModules.HierarchyMod.HierarchyShareDelete(itemUri, wpExternalModules.RootUser);

                // Removes a eid from the Uri, which is needed to check the shareTable ......
                itemUri.ConvertToShare();

                // If there are still link-shares on the uri - then don't deselected it - to avoid 
                // that the EDG-share will disappear - when outlook-shares is deleted .....
                int numLinkShareOnUri = wpExternalModules.HierarchyMod.GetShareLinkCount(conn2, null, itemUri);

                // While other link shares remain on the URI, the flag stays set.
                if (numLinkShareOnUri == 0)
                {
                  wpExternalModules.HierarchyMod.ItemStatus_Change(conn2, null, itemUri,
                                   ItemStatuses.ISDISTRIBUTE, false);
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          string text = string.Format("Error when deleting {0}: {1}", JobDesc.JobName, ex.Message);
          log.Error(text);
          ErrorCount++;
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Error", ex.Message);
        }

        spTime.Stop();
        int runTime = (int)spTime.Elapsed.TotalSeconds;
        string logMessage = string.Format("Processing [{0}] records, [{1}] errors in [{2}] m [{3}] s",
          Processed - prevProcessed,
          ErrorCount - prevErrors,
          (runTime / 60).ToString("0#"),
          (runTime % 60).ToString("0#"));

        if (!anythingModified)
        {
          log.InfoFormat("Nothing to unshare in {0}...", JobDesc.JobName);
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Nothing to unshare in inPoint CleanUp Job...", logMessage);
        }
        else
        {
          log.InfoFormat("Deleted [{0}] shares in inPoint.", JobDesc.JobName);
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Deleted outdated shares in inPoint.", logMessage);
        }

        return anythingModified;
      }
    }

    /// <summary>
    /// Runs a query, a delete, an update and the status changes in one transaction that is
    /// committed only at the end, so an exception at any step leaves Commit unreached. Only the
    /// UPDATE's row count decides the return value; rows removed by the DELETE don't count.
    /// </summary>
    private bool DeleteOldReminders(DateTime targetDate)
    {
      using (new NorneniaStopWatch(swLog, "DeleteOldReminders", targetDate))
      {
        bool anythingModified = false;
        int prevProcessed = Processed;
        int prevErrors = ErrorCount;
        Stopwatch spTime = Stopwatch.StartNew();

        try
        {
          using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
          using (var trans = conn.BeginTransaction())
          using (NorneniaDBCommand cmdd = conn.CreateCommand(trans))
          {
            // Here the value returned by AddParameterIn is placed into the SQL as {1}, so one
            // parameter serves all three statements on this command.
            var targetDateAsString = cmdd.AddParameterIn("TargetDate", DbType.DateTime, targetDate);

            // Find items where we have passed the <TargetDate> ----- and the "Expiry-mail" has been sent out -->
            // Delete the reminder row or reset the reminder like a recurrency-remainder
            cmdd.CommandText = String.Format(@"SELECT distinct r.ITEM_URI from {0}DBO.Reminders r WHERE r.EXPIRY_MAIL_TIME IS NOT NULL and r.EXPIRY_TARGET_TIME < {1} ", 
                                                 ConfigurationFileManager.NorneniaDbSchema, targetDateAsString);

              // URIs are collected before the DELETE, because afterwards the rows that identify
              // them are gone.
              List<string> itemUris = new List<string>();

              using (IDataReader drIsDeleted = cmdd.ExecuteReader())
              {
                while (drIsDeleted.Read())
                {
                  itemUris.Add(drIsDeleted.GetString(0));
                }
              }

              // Deletes every row of a found URI whose expiry mail was sent, even rows whose own
              // target time is still ahead: a URI with one mailed reminder past the cutoff and
              // another mailed one due later loses both.
              cmdd.CommandText = String.Format(@"DELETE FROM {0}DBO.Reminders WHERE reminders.ITEM_URI in (
                                                 (SELECT r.ITEM_URI from {0}DBO.Reminders r WHERE 
                                                 r.EXPIRY_MAIL_TIME IS NOT NULL and r.EXPIRY_TARGET_TIME < {1}) ) 
                                                 and EXPIRY_MAIL_TIME IS NOT NULL ", ConfigurationFileManager.NorneniaDbSchema, targetDateAsString);

              cmdd.ExecuteNonQuery();

            // Find items with sent-out reminders and where the <TargetDate> has passed -->
            // Reset the mail-time flags to reset the reminder - mail machinery
            cmdd.CommandText = string.Format("UPDATE {0}DBO.REMINDERS SET MAIL_TIME=NULL, EXPIRY_MAIL_TIME=NULL WHERE MAIL_TIME IS NOT NULL AND EXPIRY_TARGET_TIME<{1}",
                ConfigurationFileManager.NorneniaDbSchema, targetDateAsString);
            // Runs after the DELETE, so it only resets rows that survived it; a row with MAIL_TIME
            // set and EXPIRY_MAIL_TIME null is reset, not deleted.
            anythingModified = cmdd.ExecuteNonQuery() > 0;

              // ISREMINDER is cleared for every collected URI, whatever reminder rows remain for
              // it, inside the same transaction.
              foreach (var itemUri in itemUris)
              {
                wpExternalModules.HierarchyMod.ItemStatus_Change(conn, trans, new ItemURI(itemUri),
                         ItemStatuses.ISREMINDER, false);
              }           
            
              trans.Commit();

          }
        }
        catch (Exception ex)
        {
          string text = string.Format("Error when deleting {0}: {1}", JobDesc.JobName, ex.Message);
          log.Error(text);
          ErrorCount++;
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Error", ex.Message);
        }

        spTime.Stop();
        int runTime = (int)spTime.Elapsed.TotalSeconds;
        string logMessage = string.Format("Processing [{0}] records, [{1}] errors in [{2}] m [{3}] s",
          Processed - prevProcessed,
          ErrorCount - prevErrors,
          (runTime / 60).ToString("0#"),
          (runTime % 60).ToString("0#"));

        if (!anythingModified)
        {
          log.InfoFormat("Out-of-date reminders on inPoint documents - don't exist in {0}...", JobDesc.JobName);
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Nothing to delete in inPoint Cleanup Job...", logMessage);
        }
        else
        {
          log.InfoFormat("Deleted [{0}] inPoint reminders.", JobDesc.JobName);
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Deleted outdated reminders", logMessage);
        }

        return anythingModified;
      }
    }

    /// <summary>
    /// Visits every archive database that ListArchives(true) returns and purges each recycle row
    /// that is older than deleteTargetDate and has no retry date, or whose retry date is before
    /// purgeTargetDate. A row whose purge fails gets ERR, ERR_TEXT and a new RETRY_DATE written
    /// back. Exceptions from connecting, from the query or from writing the error row aren't caught
    /// here and leave Run.
    /// </summary>
    private bool ProcessRecycleBin(DateTime deleteTargetDate, DateTime purgeTargetDate)
    {
      using (new NorneniaStopWatch(swLog, "ProcessRecycleBin", deleteTargetDate))
      {
        bool anythingModified = false;
        int prevProcessed = Processed;
        int prevErrors = ErrorCount;
        Stopwatch spTime = Stopwatch.StartNew();

        foreach (ConfigurationFileManager.ArchiveDB norneniaDb in ConfigurationFileManager.ListArchives(true))
        {


          // The reader and the update builder use separate connections, so error rows can be
          // written while the reader is still open.
          using (NorneniaDBConnection dbUpdate = norneniaDb.Connect())
          using (NorneniaDBConnection dbRead = norneniaDb.Connect())
          using (NorneniaDBCommand cmdRead = dbUpdate.CreateCommand(null))
          using (NorneniaDBCommandBuilder.Update updateRow = dbRead.CreateUpdate(null, norneniaDb.DbScheme + ".recycle"))
          {
            // Oldest deletions come first, so a run stopped through CanContinue has handled the
            // oldest entries.
            cmdRead.FormatCommandText(@"select ID, USER_ID, USER_NAME, DELETION_DATE, NAME,BREADCRUMB, EID,ITEM_URI, ERR, ERR_TEXT, RETRY_DATE from {0}.recycle where ((RETRY_DATE is null and DELETION_DATE < {1}) or (RETRY_DATE < {2})) order by DELETION_DATE",
                                      norneniaDb.DbScheme,
                                      cmdRead.AddParameterIn("DEL_DATE", DbType.DateTime, deleteTargetDate),
                                      cmdRead.AddParameterIn("PURGE_DATE", DbType.DateTime, purgeTargetDate));

            using (IDataReader dr = cmdRead.ExecuteReader())
            {
              bool updatePrepared = false;

              while (dr.Read() && CanContinue)
              {
                // The update is set up only once a row exists, with placeholder values that
                // SetParamValue replaces before each Execute; modules and user are loaded only
                // when there is work.
                if (!updatePrepared)
                {
                  updateRow.AddConditionEqual("ID", DbType.Int32, 1);
                  updateRow.AddSet("ERR", DbType.Int32, (int)RecycleBinDeleteError.Ok);
                  updateRow.AddSet("ERR_TEXT", DbType.String, (string)null, 2000);
                  updateRow.AddSet("RETRY_DATE", DbType.DateTime, DateTime.Now);

                  wpExternalModules.EnsureModulesAndUser();
                }

                updatePrepared = true;
                anythingModified = true;

                var row = new NorneniaRecycleBinRow();
                Nornenia.API.ItemURI uri = null;

                try
                {
                  row.Read(dr);

                  if (string.IsNullOrEmpty(row.ItemUri))
                  {
                    // No URI, just an old-style EID - can happen after upgrade
                    PurgeDocument(new Nornenia.Archive.EID(row.Eid), true);
                  }
                  else
                  {
                    // Preferred - we can get URI in all cases where it can be used as
                    // argument to NORNENIA (after the the upgrade to 2018.0).
                    //
                    uri = new ItemURI(row.ItemUri);

                    if (uri.HasEid)
                    {
                      PurgeDocument(uri, true, norneniaDb);
                    }
                    else
                    {
                      // This happens when the item was never checked-in to NORNENIA, hence no EID yet;
                      // but the item still deleted from inPoint.
                      PurgeItem(norneniaDb, uri, true);
                    }
                  }
                }
                catch (DocumentIsProtectedException ex)
                {
                  string text = string.Format("Error when deleting {0}#{1}: {2}, {3}, Message='{4}'", 
                                              JobDesc.JobName, row.RecycleId, row.ItemUri, row.Name, ex.Message);
                  log.Error(text);
                  updateRow.SetParamValue("ID", row.RecycleId);
                  // Rows with no URI or with an EID get the purge-rejected code; URI rows without
                  // an EID get the delete-rejected code.
                  updateRow.SetParamValue("ERR", (int)(uri == null || uri.HasEid ?
                                              RecycleBinDeleteError.ErrorPurgeRejectedRetain :
                                              RecycleBinDeleteError.ErrorDeleteRejectedRetain));
                  // ERR_TEXT is cut to 2000 characters to match the parameter size set up above.
                  updateRow.SetParamValue("ERR_TEXT", GetStrMaxLength(ex.Message, 2000));
                  // The retention date keeps the row out of the query until that date passes,
                  // since a retried row needs a RETRY_DATE before now.
                  updateRow.SetParamValue("RETRY_DATE", ex.RetentionDate);
                                                      
                  updateRow.Execute();
                  
                  ErrorCount++;
                  jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Delete error", text);
                }
                catch (Exception ex)
                {
                  string text = string.Format("Error when deleting {0}#{1}: {2}, {3}, Message='{4}'", 
                                              JobDesc.JobName, row.RecycleId, row.ItemUri, row.Name, ex.Message);
                  log.Error(text);

                  object retryDate = null;

                  // DBNull makes the row eligible again by its deletion date alone, so a cancelled
                  // purge is tried again on the next run.
                  if (ex is OperationCanceledException)
                  {
                    retryDate = DBNull.Value;
                  }
                  else if (ex is ItemIsNotDeletedException)
                  {
                    // A far-future date parks items that the check found not deleted, so later
                    // runs pass over them.
                    retryDate = new DateTime(2200, 1, 1);
                  }
                  else
                  {
                    // Any other failure is retried a day later.
                    retryDate = DateTime.Now.AddDays(1);
                  }

                  updateRow.SetParamValue("ID", row.RecycleId);
                  updateRow.SetParamValue("ERR", RecycleBinDeleteError.Error);
                  updateRow.SetParamValue("ERR_TEXT", GetStrMaxLength(ex.Message, 2000));
                  updateRow.SetParamValue("RETRY_DATE", retryDate);

                  updateRow.Execute();

                  ErrorCount++;
                  jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Error", ex.Message);
                }
              }
            }
          }
        }

        spTime.Stop();
        int runTime = (int)spTime.Elapsed.TotalSeconds;
        string logMessage = string.Format("Processing [{0}] records, [{1}] errors in [{2}] m [{3}] s",
          Processed - prevProcessed,
          ErrorCount - prevErrors,
          (runTime / 60).ToString("0#"),
          (runTime % 60).ToString("0#"));

        if (!anythingModified)
        {
          log.InfoFormat("Nothing to delete in recycle bin of {0}...", JobDesc.JobName);
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Nothing to delete in inPoint Cleanup Job...", logMessage);
        }
        else
        {
          log.InfoFormat("Processed recycle bin of {0}.", JobDesc.JobName);
          jobManager.LogError(JobDesc.JobId, ErrorCount, Processed, null, "Processed recycle bin", logMessage);
        }

        return anythingModified;
      }
    }
    /// <summary>
    /// One recycle-bin row, in the column layout of the query in ProcessRecycleBin.
    /// </summary>
    public class NorneniaRecycleBinRow
    {
      public Int32 RecycleId { get; set; }
      public Int32 UserId { get; set; }
      public string UserName { get; set; }
      public DateTime DeletionDate { get; set; }
      public string Name { get; set; }
      public string Breadcrumb { get; set; }
      public string Eid { get; set; }
      public string ItemUri { get; set; }
      public Int32 ErrorCode { get; set; }
      public string ErrorText { get; set; }
      public DateTime NextRetry { get; set; }

      /// <summary>
      /// Reads eleven columns in the SELECT's order, starting after colPos; with the default -1 the
      /// first read uses column 0 and the return value is 10, the index of the last column read, so
      /// a caller can continue from there. Reordering the SELECT columns breaks this mapping.
      /// </summary>
      public Int32 Read(IDataReader reader, Int32 colPos = -1)
      {
        RecycleId = DBAccess.ConvertValue<Int32>(reader, ++colPos);
        UserId = DBAccess.ConvertValue<Int32>(reader, ++colPos);
        UserName = DBAccess.GetValue<string>(reader, ++colPos);
        DeletionDate = DBAccess.GetValue<DateTime>(reader, ++colPos);
        Name = DBAccess.GetValue<String>(reader, ++colPos);
        Breadcrumb = DBAccess.GetValue<String>(reader, ++colPos);
        Eid = DBAccess.GetValue<string>(reader, ++colPos);
        ItemUri = DBAccess.GetValue<string>(reader, ++colPos);
        ErrorCode = DBAccess.ConvertValue<Int32>(reader, ++colPos);
        ErrorText = DBAccess.GetValue<string>(reader, ++colPos);
        NextRetry = DBAccess.GetValue<DateTime>(reader, ++colPos);
        return colPos;
      }
    }

    #region NorneniaResultHelperFunctions
    /// <summary>
    /// Returns defaultValue only when the name is absent; a present value is converted with
    /// Convert.ChangeType, which throws when the value can't be converted to T.
    /// </summary>
    public static T GetValueDefault<T>(Dictionary<string, ColumnValue> nameValues, string name, T defaultValue)
    {
      ColumnValue d;
      if (nameValues.TryGetValue(name, out d))
      {
        return (T)Convert.ChangeType(d.Value, typeof(T));
      }
      return defaultValue;
    }
    #endregion






    #region purge and deletion
    /// <summary>
    /// Purges a hierarchy item bottom-up: child items first by recursion, then every document
    /// listed under it, then the master item itself, adding one to the processed count. Only the
    /// top call checks deletion, because children are called with checkIfDeleted false.
    /// Cancellation throws OperationCanceledException, and every exception is logged and rethrown
    /// so ProcessRecycleBin records it on the row.
    /// </summary>
    private void PurgeItem(ConfigurationFileManager.ArchiveDB archiveDb, ItemURI itemUri,
                           bool checkIfDeleted)
    {
      string fullWsUri = itemUri.ShortUrl;

      using (new NorneniaStopWatch(swLog, "PurgeItem", fullWsUri))
      {
        try
        {
          if (!CanContinue)
          {
            throw new OperationCanceledException("Cancelled");
          }

          if (checkIfDeleted)
          {
            VerifyIsItemDeleted(archiveDb, itemUri);
          }

          // Purge the sub items first
          foreach (var child in workplace.searchenginemodule.SearchEngineModule.GetServices().ListHierarchyItemsByUri(
                        wpExternalModules.RootUser, (string)itemUri))
          {
            PurgeItem(archiveDb, new ItemURI(child.Uri), false);
          }

          // Use search engine API to get assets since it knows which WS to use
          var nornenia = new Lazy<INorneniaArchive>(() => NorneniaArchiveConnect.GetNorneniaArchiveAnonymous());

          // Step 1, find assets
          SearchOptions so = new SearchOptions();
          so.PageSize = 1000;

          List<ItemURI> purgedAssets = null;
          // Tracks the EIDs already purged in this call, so a document that is listed again isn't
          // purged twice.
          HashSet<string> seenEids = new HashSet<string>();

          // Pages are requested until one comes back empty. Each document is purged while its page
          // is processed, so later documents move forward and the same page is read again; only a
          // page whose documents were all seen before (they stayed after their purge) moves on.
          for (int pageNumber = 1; ; )
          {
            so.Page = pageNumber;

            purgedAssets = new List<ItemURI>();

            DocumentResult docs = workplace.searchenginemodule.SearchEngineModule.GetServices().GetDocuments(
                          wpExternalModules.RootUser, fullWsUri, null, so, 0);

            foreach (DocumentRow row in docs.Documents)
            {
              if (!CanContinue)
              {
                throw new OperationCanceledException("Cancelled");
              }

              // Add returns false for an EID already seen; that skips the document and keeps it
              // out of purgedAssets, so a page holding only such documents advances the page
              // number.
              if (!seenEids.Add(row.Eid))
              {
                continue;
              }

              EID node = new EID(row.Eid);
              ItemURI docUri = new ItemURI(itemUri.ShortUrl, node);
              purgedAssets.Add(docUri);

              // Documents for which DocumentCantBeCheckedIn returns true are checked in before the
              // purge.
              if (DocumentCantBeCheckedIn(row))
              {
                nornenia.Value.CheckIn(node);
              }

              // Step 2, remove assets from DB
              HierarchyModule.HierarchyModule.Instance.PurgeDocument(wpExternalModules.RootUser, docUri, Environment.MachineName);
            }

            // An empty page ends the loop; the foreach above has nothing to do on such a page.
            if (docs.Documents.Count == 0)
            {
              break;
            }

            if (purgedAssets.Count == 0)
            {
              pageNumber++;
            }
          }

          // Step 3, remove assets from disk
          Repository repId = HierarchyModule.HierarchyModule.Instance.GetRepositoryForUri(itemUri);
          // The master item is deleted last, after its children and documents are gone.
          bool purged = HierarchyModule.HierarchyModule.Instance.DeleteMasterItem(wpExternalModules.RootUser, repId, itemUri, false);

          ++processed;
        }
        catch (Exception ex)
        {
          log.ErrorFormat("{0} rethrowing exception processing {1}: {2}",
                          JobDesc.JobName, itemUri, ex.Message);
          throw;
        }
      }
    }

    /// <summary>
    /// Throws ItemIsNotDeletedException, which ProcessRecycleBin turns into a far-future retry
    /// date. With an EID, it throws when no row in the document's repository table has the EID's
    /// document id as MASTER_ID; without one, it asks the search engine and throws only when a
    /// DELETED property is present with a value below 1. A null result, a null item or a missing
    /// property all pass.
    /// </summary>
    private static void VerifyIsItemDeleted(ConfigurationFileManager.ArchiveDB archiveDb, ItemURI itemUri)
    {
      if (itemUri.HasEid)
      {
        using (NorneniaDBConnection conn1 = archiveDb.Connect())
          using (NorneniaDBCommand cmd = conn1.CreateCommand(null))
        {
          Repository repId = HierarchyModule.HierarchyModule.GetServices().GetDocumentRepositoryCheckEid(itemUri, null);

          // The table name comes from the repository object, and only the id is bound as a
          // parameter.
          cmd.CommandText = "SELECT COUNT(*) FROM " + repId.fullTableName +
                            " WHERE MASTER_ID=" + cmd.AddParameterIn("MASTER_ID", DbType.AnsiString, itemUri.Eid.DocID);

          if (DBAccess.ConvertValue<int>(cmd.ExecuteScalar(), 0) < 1)
          {
            throw new ItemIsNotDeletedException(String.Format(
                "Expected item {0} in database to be deleted, and there exists no master id " +
                "corresponding to eid, hence not deleted", itemUri));
          }
        }
      }
      else
      {
        // The item in the recycle bin is just a folder; folders don't have eids (or master id); and can therefore
        // not collide with any otherwise checked in item; hence why folder has not been
        // checked in. Need to go by search engine to check if this folder was deleted.
        Nornenia.API.Result.ItemResult itemRows = workplace.searchenginemodule.SearchEngineModule.GetServices().GetItem(wpExternalModules.RootUser, (string)itemUri);

        if (itemRows != null)
        {
          if (itemRows.Item != null)
          {
            var itemDeleteValue = itemRows.Item.PropertiesList.FirstOrDefault(r => r.Name == "DELETED");

            if (itemDeleteValue != null)
            {
              if (DBAccess.ConvertValue<int>(itemDeleteValue.Value, 0) < 1)
              {
                throw new ItemIsNotDeletedException(String.Format(
                           "Expected folder {0} to be deleted, but still exist in search engine", itemUri));
              }
            }
          }
        }
      }
    }


    /// <summary>
    /// Throws ItemIsNotDeletedException when the archive description says the document isn't
    /// deleted.
    /// </summary>
    private static void VerifyIsItemDeleted(IDocumentDescription desc)
    {
      if (!desc.IsDeleted)
      {
        throw new ItemIsNotDeletedException(String.Format(
              "Expected document {0} in database to be deleted, but it says deleted=false", desc.Eid));
      }
    }

    /// <summary>
    /// Decides whether PurgeItem checks a document in before purging it: ForeignCheckedIn gives
    /// false, CheckedIn gives true only when an OriginalPath property is present and non-empty, and
    /// any other status gives true.
    /// </summary>
    private bool DocumentCantBeCheckedIn(DocumentRow row)
    {
      if (row.CheckOutStatus == CheckOutStatus.ForeignCheckedIn)
      {
        return false;
      }

      if (row.CheckOutStatus == CheckOutStatus.CheckedIn)
      {
        return !string.IsNullOrEmpty(GetValueDefault(row.Properties, "OriginalPath", null as string));
      }

      return true;
    }

    /// <summary>
    /// Purges a document known only by its EID through the archive API; ProcessRecycleBin uses it
    /// for rows without a URI. Check-ins go through an anonymous server connection, while the
    /// description read and the purge run as the root user. With checkIfDeleted the document must
    /// be marked deleted and is checked in only when its status is CheckedOutToMe; without it, the
    /// document is always checked in first.
    /// </summary>
    private void PurgeDocument(EID eid, bool checkIfDeleted)
    {
      using (new NorneniaStopWatch(swLog, "PurgeDocument", eid))
      {
        try
        {
          INorneniaArchive nornenia = NorneniaArchiveHelper.ConnectForServerAnonymous();
          INorneniaArchive superUser = NorneniaArchiveHelper.ConnectForUser(NorneniaUser.GetRootUser(), null);

          // first check the state of the item - don't want to pgurge it if we can
          // avoid it
          if (checkIfDeleted)
          {
            IDocumentDescription desc = superUser.RetrieveDesc(eid);
            VerifyIsItemDeleted(desc);

            // Also need to free asset to make it possible to purge it
            if (desc.CheckOutStatus == CheckOutStatus.CheckedOutToMe)
            {
              nornenia.CheckIn(eid);
            }
          }
          else
          {
            nornenia.CheckIn(eid);
          }

          superUser.Purge(eid);

          // Counts the purged document into Processed, so the recycle pass summary reflects it.
          ++processed;
        }
        catch (Exception ex)
        {
          log.ErrorFormat("{0} rethrowing exception processing {1}: {2}",
                          JobDesc.JobName, eid, ex.Message);
          throw;
        }
      }
    }

    /// <summary>
    /// Purges a document that has a URI with an EID through the hierarchy module as the root user,
    /// tagged with this machine's name, after checking in the archive database that it was deleted.
    /// Exceptions are logged and rethrown so the caller can write the error row.
    /// </summary>
    private void PurgeDocument(ItemURI itemUri, bool checkIfDeleted, ConfigurationFileManager.ArchiveDB archiveDb)
    {
      using (new NorneniaStopWatch(swLog, "PurgeDocument", itemUri.Eid))
      {
        try
        {
          // first check the state of the item - don't want to pgurge it if we can
          // avoid it
          if (checkIfDeleted)
          {
            VerifyIsItemDeleted(archiveDb, itemUri);
          }

          HierarchyModule.HierarchyModule.Instance.PurgeDocument(wpExternalModules.RootUser, itemUri, Environment.MachineName);

          ++processed;
        }
        catch (Exception ex)
        {
          log.ErrorFormat("{0} rethrowing exception processing {1}: {2}",
                          JobDesc.JobName, itemUri, ex.Message);
          throw;
        }
      }
    }
    #endregion


  }
}

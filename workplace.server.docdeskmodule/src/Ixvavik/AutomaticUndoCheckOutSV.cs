/*
 * Once a day, at a configured hour and minute, this deletes checkout rows from the tab_checkout
 * table in the configured schema whose object no longer has a row in the matching per-library
 * object table. Start reads the configuration, parses the trigger time and starts a worker thread
 * running RunScheduleLoop. That loop polls every two minutes and, inside the trigger window, calls
 * AutomaticUndoCheckOut. That method gathers records with FindCheckoutFilesInSys and deletes each
 * with l_DelCheckoutRecord. Stop ends the loop through mv_Stop and waitevent, which the worker
 * thread and the caller share.
 */
namespace Ixvavik
{
    using Nornenia.DB; using static Nornenia.DB.DBAccess;
    using System;
    using System.Collections;
    using System.Data;
    using System.Threading;
    using wpcommon;

    public class AutomaticUndoCheckOutSV
    {
        /// <summary>
        /// Despite its name this holds the minute of the trigger time (0 to 59); time_hour holds
        /// the hour (0 to 23).
        /// </summary>
        private int hour;
        internal Thread workerThread;
        private bool mv_Stop;
        private string NorneniaDbSchema;
        private string SharedCakvesPath;
        private string SystemArchive;
        private int time_hour = 1;
        /// <summary>
        /// Starts unsignalled, so the loop's wait times out normally; only Stop sets it.
        /// </summary>
        private AutoResetEvent waitevent = new AutoResetEvent(false);

        private NorneniaDBConnection ConnectDB()
        {
            // Each call opens a new connection, and every caller disposes it with using.
            return DBAccess.ConnectNorneniaDB(ConfigurationFileManager.NorneniaDbConnectionstring, ConfigurationFileManager.NorneniaDbType);
        }

        public void Start()
        {
            Logger.Log.Debug("清理锁检出文件版本服务启动...");
            this.mv_Stop = false;
            this.SystemArchive = ConfigurationFileManager.SystemArchive;
            this.NorneniaDbSchema = ConfigurationFileManager.NorneniaDbSchema;
            this.SharedCakvesPath = ConfigurationFileManager.GetSectionSetting(typeof(AutomaticUndoCheckOutSV).FullName, "SharedCakvesPath", null);
            string sectionSetting = ConfigurationFileManager.GetSectionSettingChecked(typeof(AutomaticUndoCheckOutSV).FullName, "TimingtoPerform");
            try
            {
                // With TimingtoPerform "02:30:00", time_hour becomes 2 and hour becomes 30;
                // seconds are ignored.
                this.time_hour = Convert.ToInt16(sectionSetting.Split(new char[] { ':' })[0]);
                if ((this.time_hour < 0) || (this.time_hour > 0x17))
                {
                    Logger.Log.Warn("执行定时任务设置有误，默认为01:00:00！");
                    this.time_hour = 1;
                    this.hour = 0;
                }
                else
                {
                    this.hour = Convert.ToInt16(sectionSetting.Split(new char[] { ':' })[1]);
                    if ((this.hour < 0) || (this.hour > 0x3b))
                    {
                        Logger.Log.Warn("执行定时任务设置有误，默认为01:00:00！");
                        this.time_hour = 1;
                        this.hour = 0;
                    }
                }
            }
            catch
            {
                // Reached for a missing ':' (index out of range), non-numeric text or a value too
                // large for Int16, so any bad setting falls back to 01:00.
                Logger.Log.Warn("执行定时任务设置有误，默认为01:00:00！");
                this.time_hour = 1;
                this.hour = 0;
            }
            Logger.Log.Debug("调度器Schema为" + this.NorneniaDbSchema);
            Logger.Log.Debug("系统档案为" + this.SystemArchive);
            Logger.Log.Debug("设置参与门户文件夹的双簧企业库为" + this.SharedCakvesPath);
            Logger.Log.Debug("定时任务执行时间为" + sectionSetting);
            Logger.Log.Debug(string.Concat(new object[] { "从XML文件读取定时任务:", this.time_hour, ':', this.hour }));
            Logger.Log.Debug("清理锁检出文件版本任务启动...");
            // The thread is created here, so Stop before Start only sets the flag and the event.
            this.workerThread = new Thread(new ThreadStart(this.RunScheduleLoop));
            this.workerThread.Start();
        }

        public void Stop()
        {
            // The flag is set first so a loop that wakes from the wait also exits through its
            // condition.
            this.mv_Stop = true;
            if (this.workerThread != null)
            {
                this.workerThread.Abort();
            }
            this.waitevent.Set();
        }

        internal void RunScheduleLoop()
        {
            while (!this.mv_Stop)
            {
                DateTime t = DateTime.Now;
                // The trigger is rebuilt from today's date on every pass, so it recurs daily.
                DateTime time2 = new DateTime(t.Year, t.Month, t.Day, this.time_hour, this.hour, 0);
                DateTime time3 = time2.AddMinutes(-1.0);
                DateTime time4 = time2.AddMinutes(1.0);
                Logger.Log.Debug("触发时间为" + time2.ToShortTimeString());
                Logger.Log.Debug("下限时间为" + time3.ToShortTimeString());
                Logger.Log.Debug("上限时间为" + time4.ToShortTimeString());
                // The window excludes both ends and is two minutes wide, the same as the wait
                // below. With a 01:00 trigger, a poll at 00:59:40 runs the cleanup, and the next
                // poll, at least two minutes later, falls outside.
                if ((time3 < t) && (t < time4))
                {
                    this.AutomaticUndoCheckOut();
                }
                // 0x1d4c0 is 120000 ms. A true result means Stop signalled the event, so the loop
                // exits immediately instead of after the timeout.
                if (this.waitevent.WaitOne(0x1d4c0, true))
                {
                    break;
                }
            }
        }

        private ArrayList FindCheckoutFilesInSys(string _SysArchiveCaption)
        {
            ArrayList list = new ArrayList();
            // A null argument passes this check, but Split then throws inside the try, so null
            // also yields an empty list.
            if (_SysArchiveCaption == "")
            {
                Logger.Log.Debug("请设置参与门户文件夹的双簧企业库!");
                return list;
            }
            try
            {
                // The setting is a semicolon-separated list of libraries; "A;B" queries
                // tab_object_9_A and then tab_object_9_B.
                string[] strArray = _SysArchiveCaption.Split(";".ToCharArray());
                using (NorneniaDBConnection connection = this.ConnectDB())
                {
                    foreach (string str in strArray)
                    {
                        // Selects checkouts with purpose 1 or 2, role FILE_OPERATION and non-null
                        // TYPEIFIER, OPERATORID and OWNERID, whose OBJECTID has no row in this
                        // library's object table.
                        string str2 = string.Concat(new object[] { "select id, objectid,'", str, "' SYSARCHIVECAPTION  from ", this.NorneniaDbSchema, ".tab_checkout t where (t.purpose = 1 or t.purpose = 2) and not exists (select id from ", this.NorneniaDbSchema, ".tab_object_9_", str, " where ID = t.OBJECTID) and ROLE = 'FILE_OPERATION' and TYPEIFIER is not null and t.OPERATORID is not null and t.OWNERID is not null" });
                        using (NorneniaDBCommand command = connection.CreateCommand(null, str2))
                        {
                            using (IDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    CheckOutRecord record = new CheckOutRecord();
                                    record.CheckedOutBy = reader["objectid"].ToString();
                                    record.DocumentId = str;
                                    // The checkout row's id is kept as Revision; it is the key
                                    // l_DelCheckoutRecord deletes by.
                                    record.Revision = Convert.ToInt32(reader["id"]);
                                    list.Add(record);
                                }
                            }
                        }
                    }
                }
                return list;
            }
            catch (Exception exception)
            {
                Logger.Log.Error("自动清理锁检出文件模块：" + exception.ToString());
                // Records read before the failure stay in the list and are still returned and
                // deleted.
                return list;
            }
        }

        private void l_DelCheckoutRecord(CheckOutRecord _record)
        {
            try
            {
                using (NorneniaDBConnection connection = this.ConnectDB())
                {
                    NorneniaDBCommand command = connection.CreateCommand(null);
                    try
                    {
                        // Deletes a single row by its id; each record gets its own connection.
                        command.CommandText = "delete from tab_checkout where id = " + _record.Revision + " ";
                        command.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (command != null)
                        {
                            command.Dispose();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, so one failed delete does not stop the
                // remaining records.
                Logger.Log.Error("自动清理锁检出文件模块：" + exception.ToString());
            }
        }

        private void AutomaticUndoCheckOut()
        {
            ArrayList list = this.FindCheckoutFilesInSys(this.SharedCakvesPath);
            Logger.Log.Debug("开始清理锁检出文件版本");
            IEnumerator enumerator = list.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    CheckOutRecord current = (CheckOutRecord) enumerator.Current;
                    Logger.Log.Debug("开始清理类型为" + current.DocumentId);
                    // Records are deleted one by one in the order the queries returned them.
                    this.l_DelCheckoutRecord(current);
                    Logger.Log.Debug("类型为" + current.DocumentId + "的锁检出文件清理完毕");
                }
            }
            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            Logger.Log.Debug("锁检出文件版本清理任务完成");
        }

        internal class CheckOutRecord
        {
            public int Revision;
            public string DocumentId;
            public string CheckedOutBy;

            public override string ToString()
            {
                // Gives the library name followed by the object id, for example "A at 123".
                return (this.DocumentId + " at " + this.CheckedOutBy);
            }
        }
    }
}

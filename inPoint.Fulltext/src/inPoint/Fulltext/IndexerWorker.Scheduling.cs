/*
 * Decides whether the indexer worker should run now or how long it should wait, using the active
 * scheduler from config. CheckTime clears DoWork and WaitTime, then sets both from the shared
 * didWork, lastWorkDone and config state of WaitHelper, and returns DoWork.
 */
using System;
using inPoint.Fulltext.Config;

namespace inPoint.Fulltext
{
    public partial class IndexerWorker
    {
        public enum UpdateHashTag
        {
            All = 0,
            UpdateExisting = 1,
            UpgradeHashtags = 2
        }

        #region Internal Classes

        internal partial class WaitHelper
        {
            private bool CheckTime()
            {
                // Reset first, so with no active scheduler the method returns false and WaitTime
                // stays zero.
                DoWork = false;
                WaitTime = TimeSpan.FromMinutes(0);
                // get next wakeup
                Scheduler cwh = config.GetActiveScheduler();
                if (cwh != null)
                {
                    // If the previous pass did work, run again at once without waiting for the
                    // interval.
                    if (didWork)
                    {
                        WaitTime = TimeSpan.Zero;
                        DoWork = true;
                    }
                    else
                    {
                        DateTime timeNow = DateTime.Now;
                        // For example, lastWorkDone 10:00 with a 30-minute RecurTimeSpan gives
                        // 10:30; at 10:12 WaitTime becomes 18 minutes.
                        DateTime timeNext = lastWorkDone.Add(cwh.RecurTimeSpan);
                        if (timeNext > timeNow)
                        {
                            Scheduler ccwh = config.GetNextScheduler(cwh);
                            // When the next scheduler is a different one, wait only one minute
                            // before checking again instead of the full remaining interval.
                            if (cwh == ccwh)
                            {
                                WaitTime = timeNext - timeNow;
                            }
                            else
                            {
                                WaitTime = TimeSpan.FromMinutes(1);
                            }
                        }
                        else
                        {
                            // work
                            DoWork = true;
                        }
                    }
                }

                return DoWork;
            }
        }

        #endregion
    }
}

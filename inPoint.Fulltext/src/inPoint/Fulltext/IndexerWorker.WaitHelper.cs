/*
 * Runs a unit of work when CheckTime allows it and records when it ran. Otherwise it calls the
 * optional wait callback, then blocks for WaitTime or until the token is cancelled. The return
 * value is the result of the most recent work call, so waiting calls repeat it.
 */
using inPoint.Fulltext.Config;
using System;
using System.Threading;

namespace inPoint.Fulltext
{
    public partial class IndexerWorker
    {
        internal partial class WaitHelper
        {
            Indexer config;

            DateTime lastWorkDone = DateTime.MinValue;
            bool didWork;
            public WaitHelper(Indexer config)
            {
                this.config = config;
            }
            public bool DoWork { get; private set; }
            public TimeSpan WaitTime { get; private set; }

            public bool WorkOrWait(CancellationToken token,Func<bool> work,Action wait=null)
            {
                if (CheckTime())
                {
                    didWork = work();
                    lastWorkDone = DateTime.Now;
                }
                else
                {
                    if (wait != null)
                        wait();
                    token.WaitHandle.WaitOne(WaitTime);
                }
                return didWork;
            }
        }
    }
}

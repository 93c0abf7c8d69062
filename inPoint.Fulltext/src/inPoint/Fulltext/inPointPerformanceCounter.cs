using System.Threading;

namespace inPoint.Fulltext
{
    /// <summary>
    /// Counts the indexer's work: running workers and indexed folders and documents (all and
    /// partly indexed). Windows performance counters are not installed here, so Init reports
    /// false and the counts are kept in the process only.
    /// </summary>
    public partial class inPointPerformanceCounter
    {
        private long workers;
        private long folders;
        private long documents;
        private long failed;

        public string Name { get; private set; }

        public long Workers { get { return Interlocked.Read(ref workers); } }
        public long Folders { get { return Interlocked.Read(ref folders); } }
        public long Documents { get { return Interlocked.Read(ref documents); } }
        public long Failed { get { return Interlocked.Read(ref failed); } }

        /// <summary>Returns whether the system counters of this name are installed (never, here).</summary>
        public bool Init(string name)
        {
            Name = name;
            return false;
        }

        public void ResetCounter()
        {
            Interlocked.Exchange(ref workers, 0);
            Interlocked.Exchange(ref folders, 0);
            Interlocked.Exchange(ref documents, 0);
            Interlocked.Exchange(ref failed, 0);
        }

        public void IncrementWorker() { Interlocked.Increment(ref workers); }
        public void DecrementWorker() { Interlocked.Decrement(ref workers); }

        public void IncFolder(IndexStatus status)
        {
            Interlocked.Increment(ref folders);
            if (status != IndexStatus.Full) Interlocked.Increment(ref failed);
        }

        public void IncDocument(IndexStatus status)
        {
            Interlocked.Increment(ref documents);
            if (status != IndexStatus.Full) Interlocked.Increment(ref failed);
        }
    }
}

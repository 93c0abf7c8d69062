/*
 * Signals the ASP.NET cache to drop dependent entries whenever an .xml file anywhere under a
 * watched directory is created, changed, deleted or renamed, and defines the serializable lock
 * records exchanged over WCF. The constructor wires every watcher event to the same call,
 * NotifyDependencyChanged, which marks the dependency as changed so the cache evicts the entries
 * bound to it. Watching starts as soon as the constructor finishes, and DependencyDispose stops
 * and releases the watcher before the base teardown runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Web.Caching;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf
    {
    }

    /// <summary>
    /// Changes in given directory will trigger cache dependency at asp.net level.
    /// </summary>
    public class FolderCacheDependency : CacheDependency
    {
        private FileSystemWatcher fsw;

        public FolderCacheDependency(string dirName)
        {
            // The watcher is held for the life of the dependency and disposed with it.
            fsw = new FileSystemWatcher(dirName, "*.xml")
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName |
                               NotifyFilters.DirectoryName |
                               NotifyFilters.Attributes |
                               NotifyFilters.Size |
                               NotifyFilters.LastWrite |
                               NotifyFilters.CreationTime,
            };

            // Created, changed and deleted files share one handler, because each only needs to
            // report that something under the folder moved.
            fsw.Changed += Fsw_TriggerHandler;
            fsw.Deleted += Fsw_TriggerHandler;
            fsw.Created += Fsw_TriggerHandler;
            // Renames raise their own event type, so a separate handler forwards the rename
            // arguments to the same notification.
            fsw.Renamed += Fsw_TriggerHandler1;

            // Raising is switched on only after all handlers are attached, so no early change is
            // raised with nothing listening.
            fsw.EnableRaisingEvents = true;
        }

        protected override void DependencyDispose()
        {
            if (fsw != null)
            {
                // Events are turned off before disposal so no notification fires while the watcher
                // is being torn down.
                fsw.EnableRaisingEvents = false;
                fsw.Dispose();
            }
            // The base teardown runs last, once the watcher no longer holds the directory.
            base.DependencyDispose();
        }

        private void Fsw_TriggerHandler1(object sender, RenamedEventArgs e)
        {
            NotifyDependencyChanged(this, e);
        }

        private void Fsw_TriggerHandler(object sender, FileSystemEventArgs e)
        {
            NotifyDependencyChanged(this, e);
        }
    }

    /// <summary>
    /// Result shape that pairs a lock array with a boolean flag, both exposed as data members so
    /// WCF serializes them.
    /// </summary>
    [DataContract]
    public class DocumentLockInfos
    {
        [DataMember]
        public bool ResultClipped
        {
            get => bResultClipped;
            set => bResultClipped = value;
        }

        private bool bResultClipped;

        [DataMember]
        public Lock[] Locks
        {
            get => refLocks;
            set => refLocks = value;
        }

        private Lock[] refLocks;

        /// <summary>
        /// The debugger view shows four of the six fields, leaving out the timestamp and the
        /// machine name.
        /// </summary>
        [DebuggerDisplay("WebDavName={WebDavName} LockUserId={LockUserId} ItemUri={ItemUri} Breadcrumb={Breadcrumb}")]
        [DataContract]
        public class Lock
        {
            [DataMember]
            public string WebDavName
            {
                get => strWebDavName;
                set => strWebDavName = value;
            }

            private string strWebDavName;

            [DataMember]
            public DateTime LockTimestamp
            {
                get => timLockTimestamp;
                set => timLockTimestamp = value;
            }

            private DateTime timLockTimestamp;

            [DataMember]
            public int LockUserId
            {
                get => iLockUserId;
                set => iLockUserId = value;
            }

            private int iLockUserId;

            [DataMember]
            public string LockMachine
            {
                get => strLockMachine;
                set => strLockMachine = value;
            }

            private string strLockMachine;

            [DataMember]
            public string ItemUri
            {
                get => strItemUri;
                set => strItemUri = value;
            }

            private string strItemUri;

            [DataMember]
            public string Breadcrumb
            {
                get => strBreadcrumb;
                set => strBreadcrumb = value;
            }

            private string strBreadcrumb;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Nest;
using Nornenia.Archive;
using Nornenia.Config;
using Nornenia.License;
using System.ComponentModel;

#pragma warning disable 1591

namespace inPoint.Fulltext
{
    /// <summary>
    /// Owns the list of started indexer workers. It also owns the caches built once from the
    /// default archive, which all workers share.
    /// </summary>
    public class WorkerManager : IDisposable
    {
        private bool disposedValue;
        private List<IndexerWorker> indexer = new List<IndexerWorker>();
        private ILog log = LogManager.GetLogger("cyroRel.Fulltext.WorkerManager");

        /// <summary>
        /// Create an new instance of the IndexerService-manager.
        /// </summary>
        /// <param name="name">What is the name of the service? This helps to separate log-files.</param>
        /// <param name="optionalFile">If you want to use a different configuration-file then the default.</param>
        /// 
        /// <example>
        /// WorkerManager ws = new WorkerManager("MyService");
        ///  
        /// 
        /// <code source="../tests/InternalDoc.cs" region="DocDoWorkSyncly" lang="cs" title="Sync call" />
        /// <code source="../tests/InternalDoc.cs" region="DocDoWorkAsyncly" lang="cs" title="Async call" />
        ///  
        /// Useful when coming from a asp.net context like `Page_Load` to run a single indexer-run.
        /// </example>
        /// <exception cref="ArgumentException">
        ///   If cannot find a configured indexer.
        /// </exception>
        public WorkerManager(string name, string optionalFile)
        {
            // A license is required before any configuration is read. It must exist, list the
            // "NORNENIA-STORAGE" module and be allowed, or a LicenseException is thrown.
            NorneniaLicense lic = (NorneniaLicense)new NorneniaLicenseProvider().GetLicense(null, typeof(WorkerManager), this, true);
            if (lic == null || lic.Modules == null || lic.Modules.ContainsKey("NORNENIA-STORAGE") == false || lic.IsAllowed == false)
            {
                throw new LicenseException(typeof(WorkerManager), this, "Invalid license!");
            }

            Name = name;
            log = LogManager.GetLogger(name);
            var loader = new NorneniaConfigLoader<Config.FulltextIndexer>();
            Config.FulltextIndexer config = loader.LoadAndWatch(optionalFile, true);

            if (config == null || config.Indexer == null || config.Indexer.Count == 0)
            {
                throw new ArgumentException("Nothing is configured for this service!");
            }

            var arcConfig = NorneniaConfigLoader<Nornenia.Archive.NorneniaConfigSection>.LoadFromFile(optionalFile);
            // If the configured default archive id is not found, the first archive is used. With
            // no archives at all, the check below throws.
            Nornenia.Archive.NorneniaConfigSection.Archive defaultArchive = arcConfig.archives.FindById((int)arcConfig.defaultArchive);
            if (defaultArchive == null)
            {
                defaultArchive = arcConfig.archives.Count > 0 ? arcConfig.archives[0] : null;
            }

            if (defaultArchive == null)
            {
                throw new ArgumentException("The config file '" + optionalFile + "' does not contain a section of 'NorneniaConfigSection' or it does not contain any archives.");
            }

            // All four caches read from the same archive database, schema and database type.
            string connStr = defaultArchive.MakeConnectionString();
            FormatCache = new FormatCache(connStr, defaultArchive.dbScheme, defaultArchive.dbType);
            AclCache = new AclCache(connStr, defaultArchive.dbScheme, defaultArchive.dbType);
            TableCache = new HierarchyTableCache(connStr, defaultArchive.dbScheme, defaultArchive.dbType, optionalFile);
            UserDisplayCache = new UserDisplayNameCache(connStr, defaultArchive.dbScheme, defaultArchive.dbType);

            // FileToText and ContentFilter must exist before the indexer loop, because each
            // source's converter and filter names are checked against them.
            FileToText = new FileToText.FileToTextManager(optionalFile, false);
            ContentFilter = Filtering.ContentFilterManager.CreateIfConfigured(config.ContentFilter);

            foreach (Config.Indexer idx in config.Indexer)
            {
                if (idx.Disable)
                {
                    log.Info("The indexer '" + idx.Name + "' is disabled and will not be started!");
                    continue;
                }
                
                // The skip flag is per indexer. Every source is checked, so each undefined
                // converter or content filter is logged before the indexer is left out.
                bool skip = false;
                if (idx.Source != null)
                {
                    foreach (Config.IndexSource src in idx.Source)
                    {
                        if (FileToText.ConverterNames.Contains(src.Converter) == false)
                        {
                            log.Error("The indexer '" + idx.Name + "' is using a converter '" + src.Converter + "' which is not defined! The indexer will not be started!");
                            skip = true;
                        }

                        if (ContentFilter.HasFilterOrDefault(src.ContentFilter) == false)
                        {
                            log.Error("The indexer '" + idx.Name + "' is using a content filter '" + src.ContentFilter + "' which is not defined! The indexer will not be started!");
                            skip = true;
                        }
                    }

                    if (skip)
                    {
                        continue;
                    }
                }

                // Workers receive this manager, so the caches and managers above must be assigned
                // first.
                IndexerWorker worker = new IndexerWorker(optionalFile, idx, this, false);
                indexer.Add(worker);

            }

            // Disabled or invalid indexers are only logged. Construction fails only when none of
            // them remains.
            if (indexer.Count == 0)
            {
                log.Error("There is no indexer defined, the service will stop!");
                throw new ArgumentException("There is no indexer defined, the service will stop!");
            }

            // The handler is attached only after every check has passed, so a failed construction
            // leaves no subscription behind.
            loader.ConfigChanged += Config_ConfigChanged;
        }

        /// <summary>Gets or sets the file to text.</summary>
        /// <value>The file to text.</value>
        public FileToText.FileToTextManager FileToText { get; internal set; }

        /// <summary>Gets or sets the cache fo folder security.</summary>
        /// <value>The acl cache.</value>
        public AclCache AclCache { get; internal set; }

        /// <summary>
        /// Gets or sets the archive format.
        /// </summary>
        /// <value>Format to archive table</value>
        public FormatCache FormatCache { get; internal set; }

        /// <summary>
        /// Gets or sets the table cache.
        /// </summary>
        /// <value>The table where all contianers are registdered.</value>
        public HierarchyTableCache TableCache { get; internal set; }

        /// <summary>
        /// Gets or sets the user display cache.
        /// </summary>
        /// <value>The username to displayname cache.</value>
        public UserDisplayNameCache UserDisplayCache { get; internal set; }

        /// <summary>
        /// The name of the service (log-file)
        /// </summary>
        public string Name { get; internal set; }


        /// <summary>Gets or sets the content filter.</summary>
        /// <value>The content filter.</value>
        public Filtering.IContentFilter ContentFilter { get; internal set; }

        private void Config_ConfigChanged()
        {
        }

        /// <summary>
        /// Start the indexer.
        /// </summary>
        /// <exception cref="Exception">A in-point-nornenia error.</exception>
        public void StartWorker()
        {
            // Locking the list keeps Dispose from clearing it while workers start.
            // Parallel.ForEach returns only after every StartWorker call has returned.
            lock (indexer)
            {
                Parallel.ForEach(indexer, (idx) =>
                {
                    idx.StartWorker();
                });
            }
        }

        /// <summary>
        /// Stop the indexer.
        /// </summary>
        public async Task StopWorker()
        {
            Task[] tasks;
            lock (indexer)
            {
                // The tasks are created under the lock and awaited outside it, since C# forbids
                // await inside a lock.
                tasks = indexer.Select(x => Task.Run(() => { x.StopWorker(); })).ToArray();
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Index single item.
        /// </summary>
        /// <param name="ids">One or more ids to index.</param>
        public void IndexSingle(params Int64[] ids)
        {
            // Single items are always handed to the first worker, whatever ids are passed.
            var worker = indexer.FirstOrDefault();
            if (worker == null)
            {
                throw new ArgumentNullException("There is no indexer defined!");
            }

            worker.DoWork(ids);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                lock (indexer)
                {
                    if (FileToText != null)
                    {
                        FileToText.Shutdown();
                    }

                    Parallel.ForEach(indexer, (idx) =>
                    {
                        idx.StopWorker();
                    });

                    // After clearing, StartWorker and StopWorker iterate an empty list. StopWorker
                    // then awaits an empty task array and completes at once.
                    indexer.Clear();
                }

                // The flag is set after cleanup, so later Dispose calls and the finalizer do
                // nothing.
                disposedValue = true;
            }
        }

        ~WorkerManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed so cleanup is not repeated after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
    }
}

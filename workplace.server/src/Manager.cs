/*
 * Boots and serves the workplace server through one shared Manager instance. InitializeServer runs
 * start-up one caller at a time and calls initialized(), which loads localizations and custom
 * groups, creates the group manager, loads the modules, chains the search box, search engine and
 * result box together, and registers interceptions read from configuration. Loaded modules are
 * indexed by id and by description leaf, and the lookup methods read those indexes. Per-user
 * queries build trees and tab flags from the group manager's module list, while shutdown and
 * logoff go to each loaded module in load order. The static ServerState and InitializationError
 * record how start-up ended, and EnsureInitState turns selected states into exceptions.
 */
using System;
using Nornenia;
using Nornenia.Common;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;	

using System.Configuration;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;
using System.Resources;
using System.Reflection;
using log4net;

using Ixvavik.Auditing;

using static Nornenia.NorneniaStopWatch;

using wpcommon.communication;
using wpcommon;
using workplace.groupmodule.server;
using System.Runtime.Remoting;
using System.Text;

namespace workplace.server
{
    public static class WorkplaceManagerExtension
    {
        /// <summary>
        /// Builds the connection from dbconnectionstring() and dbtype(), both of which are read
        /// from ConfigurationFileManager.
        /// </summary>
        private static NorneniaDBConnection OpenNorneniaDB(this Manager manager)
        {
            return DBAccess.ConnectNorneniaDB(manager.dbconnectionstring(), manager.dbtype());
        }
    }

	/// <summary>
	/// Summary description for Manager.
	/// </summary>
    public class Manager : System.MarshalByRefObject,
        IWorkplaceManager
	{
		private static ILog logger = LogManager.GetLogger(typeof(Manager));

        /// <summary>
        /// Shared by all callers rather than held per instance, and assigned only inside
        /// InitializeServer.
        /// </summary>
        public static ServerState ServerState
        {
            get
            {
                return _serverstate;
            }
        }

        /// <summary>
        /// Stays empty until an InitializeServer attempt fails; it then holds a fixed message
        /// followed by the exception's full text.
        /// </summary>
        public static string InitializationError
        {
            get
            {
                return _initializationerror;
            }
        }

        /// <summary>
        /// Throws only when the current state equals requiredState and that state is Initializing,
        /// with a localized message, or InitializedWithError, with the stored error text; otherwise
        /// it returns quietly. For example, EnsureInitState(ServerState.Initializing) throws while
        /// start-up runs and returns once the state has become Initialized.
        /// </summary>
        public static void EnsureInitState(ServerState requiredState)
        {
            if (requiredState == ServerState)
            {
                string exceptionmessage = string.Empty ;
                switch (requiredState)
                {
                    case ServerState.NotInitialized:
                        break;
                    case ServerState.Initializing:
                        exceptionmessage = SR.GetString(SR.TransferentServerIsInitializing);
                        throw new Exception(exceptionmessage);
                    case ServerState.Initialized:
                        break;
                    case ServerState.InitializedWithError:
                        throw new Exception(InitializationError);
                }
            }
        }

        /// <summary>
        /// Passed to the NorneniaStopWatch scopes that wrap the whole server start-up and each
        /// module's initialization.
        /// </summary>
        private static SwLog swTimingLog = new SwLog(typeof(Manager));

        /// <summary>
        /// Created in initialized() and null before that, so usertree, modules4user and tabs4user
        /// need initialized() to have run.
        /// </summary>
        private workplace.groupmodule.server.Manager groupmanager;
        /// <summary>
        /// Maps module id to module; loadModules fills it, and the typed getters and the
        /// interception wiring read from it.
        /// </summary>
        private Hashtable moduleids;
        /// <summary>
        /// Maps each description leaf that a module reports to that module; when two modules report
        /// the same leaf, the one loaded later wins.
        /// </summary>
        private Hashtable descids;
        /// <summary>
        /// The order of this list is the order in which shutdown and logoff visit the modules.
        /// </summary>
        private ModuleList _modules;
        private Settings.Manager settingsmanager;

        /// <summary>
        /// URL cached by PublishWfEngine; it stays null until the first publish succeeds and is
        /// read and written only under DBSync.
        /// </summary>
        static private String publishwfengine = null;
        static private object DBSync = new object();

        /// <summary>
        /// Prevents loadModules from loading twice; it is reset to false when loading fails, so a
        /// later call can retry.
        /// </summary>
        private bool moduleloaded;


        /// <summary>
        /// Private, so the only instance is the one InstanceHolder creates; the indexes stay empty
        /// until loadModules fills them.
        /// </summary>
        private Manager()
        {
            moduleids = new Hashtable();
            descids = new Hashtable();
            _modules = new ModuleList();
            settingsmanager = new Settings.Manager();
        }

        static public Manager instance()
        {
            return InstanceHolder.Shared;
        }

        public bool SBMode
        {
            get
            {
                return sbMode;
            }
            set
            {
                sbMode = value;
            }
        }

        private bool sbMode = false;


        /// <summary>
        /// Runs the start-up steps in a fixed order: localizations, then custom groups, then the
        /// group manager, then the modules. Only after these steps does the wiring and interception
        /// code below find the modules it looks up by id.
        /// </summary>
        public void initialized()
        {
            logger.Info(SR.GetString(SR.Startup));

            LocalizationUtilityDB.GetLocalizations();
           
            HierarchyModule.CustomGroup.LoadCustomGroups();

            DatabaseType dbtype = this.dbtype();

            // Constructed with this Manager; from here on groupmoduleserver() returns it.
            groupmanager = new workplace.groupmodule.server.Manager(this);

            groupmanager.initialized();
            logger.Info(SR.GetString(SR.Startup));

			// Must come before the wiring below, which looks modules up by id: the search box
			// feeds the engine downstream, the engine feeds the result box downstream, and the
			// result box sends upstream to the engine.
			loadModules();
			logger.Info(SR.GetString(SR.Startup));

			// einfaches konfigurieren der Module
            ((wpcommon.communication.IModuleProcessing)resultbox()).SetUpstreamOut((wpcommon.communication.IModuleProcessing)searchengine());
            ((wpcommon.communication.IModuleProcessing)searchbox()).SetDownstreamOut((wpcommon.communication.IModuleProcessing)searchengine());
			((wpcommon.communication.IModuleProcessing)searchengine()).SetDownstreamOut((wpcommon.communication.IModuleProcessing)resultbox());

			// modulabhängige Interceptions anmelden
			ArrayList interceptions = System.Configuration.ConfigurationManager.
				GetSection("interceptionget") as ArrayList;

			// If the section is missing or is not an ArrayList, the cast yields null and no
			// interceptions are registered.
			if (interceptions != null) 
			{
				foreach (Interception interception in interceptions) 
				{
					// Both ids in a configured interception must name modules that loadModules has
					// indexed.
					wpcommon.communication.IModuleProcessing interceptor = (wpcommon.communication.IModuleProcessing)moduleids[interception.interceptor];
					wpcommon.communication.IModuleProcessing interceptee = (wpcommon.communication.IModuleProcessing)moduleids[interception.interceptee];

					// The point is matched against the enum names as case-sensitive strings, so
					// only the exact texts Downstream and Upstream register anything; any other
					// value is logged and skipped.
					if (interception.point == wpcommon.communication.InterceptionPoint.Downstream.ToString()) 
					{
						interceptee.RegisterInterception(interceptor, InterceptionPoint.Downstream);
						logger.Debug("Interception angemeldet (IP_DOWNSTREAM): " + interception.ToString());
					} 
					else if (interception.point == wpcommon.communication.InterceptionPoint.Upstream.ToString()) 
					{
						interceptee.RegisterInterception(interceptor, InterceptionPoint.Upstream);
						logger.Debug("Interception angemeldet (IP_UPSTREAM): " + interception.ToString());
					} 
					else 
					{
						logger.Debug("Interception Point nicht gefunden: " + interception.point + " - ignoriert.");
					}
				}
			}
		}

        /// <summary>
        /// These three values come straight from ConfigurationFileManager, so they reflect
        /// configuration rather than any state of this instance.
        /// </summary>
        public string dbconnectionstring()
		{
            return wpcommon.ConfigurationFileManager.NorneniaDbConnectionstring;
		}


        public string dbschema()
        {
            return wpcommon.ConfigurationFileManager.NorneniaDbSchema;
        }


        public DatabaseType dbtype()
        {
            return wpcommon.ConfigurationFileManager.NorneniaDbType;
        }

        private static string _initializationerror = string.Empty;

        private static object _locker = new object ();
        private static ServerState _serverstate = ServerState.NotInitialized;

        /// <summary>
        /// Returns at once when the state is already Initialized; otherwise callers run start-up
        /// one after another under _locker. Success leaves Initialized. A DBVersionException leaves
        /// NotInitialized and is rethrown. Any other exception leaves InitializedWithError, is
        /// returned rather than thrown, and its text goes into InitializationError.
        /// </summary>
        static public ServerState InitializeServer(bool forceInit)
        {
            if (_serverstate == ServerState.Initialized)
                return _serverstate;

            lock (_locker)
            {
                try
                {
                    _serverstate = ServerState.Initializing;
                    // The database version check is skipped when no database type is configured.
                    if (ConfigurationFileManager.NorneniaDbType != DatabaseType.UNDEFINED)
                        IPVersion.VerifyDBVersion();

                    using (new NorneniaStopWatch(swTimingLog, SR.GetString(SR.ServerStartup)))
                    {
                        logger.Info(SR.GetString(SR.Startup));
                        Manager manager = Manager.instance();
                        // Any exception from module loading or wiring escapes to the outer catch
                        // blocks and decides the final state.
                        manager.initialized();

                        // Probes for the Treememberid column of doclist: because of where 1=0 no
                        // rows are touched, so the statement fails only if the table or column is
                        // missing. Such a failure is logged, and start-up still counts as
                        // Initialized.
                        try
                        {
                            using (NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
                            using (NorneniaDBCommand cmd = conn.CreateCommand(null))
                            {
                                cmd.CommandText = "Select Treememberid FROM " + ConfigurationFileManager.NorneniaDbSchemaDot + "doclist where 1=0";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch ( Exception ex )
                        {
                            logger.Error("Error at Treememberid.Checking.Exception", ex);
                        }

                        _serverstate = ServerState.Initialized;
                    }
                }
                catch (DBVersionException exception)
                {
                    _serverstate = ServerState.NotInitialized;
                    string strmessage = "Initialization of Workplace failed due to different db version";
                    _initializationerror = strmessage + exception.ToString();
                    logger.Error(strmessage, exception);
                    // Rethrown so the caller sees the version mismatch; other failures are only
                    // recorded and logged.
                    throw;
                }
                catch (Exception exception)
                {
                    _serverstate = ServerState.InitializedWithError;
                    string strmessage = "Initialization of Workplace failed due to unknown reason(check log)";
                    _initializationerror = strmessage + exception.ToString();
                    logger.Error(strmessage, exception);
                }
            }

            return _serverstate;
        }

        public void shutdown( string serviceType )
        {
            // A failing module shutdown is logged as a warning and does not stop the remaining
            // modules; remoting is shut down only after every module has been visited.
            foreach (IModuleModel module in _modules)
            {
                try
                {
                    module.shutdown();
                }
                catch (System.Exception ex)
                {
                    logger.Warn("shutdown von modul: " + module.id + " verursachte: " + ex.Message);
                }
            }

			RemotingManager.ShutDown();
        }


        /// <summary>
        /// Returns a usertree for the given user.
        /// </summary>
        public UserTreeNode usertree(Nornenia.API.NorneniaUser norneniaUser)
        {
            UserTreeNode rootnode = null;
            rootnode = new UserTreeNode(new UserNodeData(Region.URE_CASK, norneniaUser.Name, norneniaUser.Name));
            StringCollection useraccessleaves = groupmanager.modules4user(norneniaUser);
            // Child nodes follow the order of the user's module list, except that searchbox and
            // resultbox swap places when searchbox comes later. For example, [resultbox,
            // docdesktree, searchbox] becomes [searchbox, docdesktree, resultbox].
            int searchboxindex = useraccessleaves.IndexOf("searchbox");
            int resultboxindex = useraccessleaves.IndexOf("resultbox");
            if (resultboxindex > -1)
            {
                if (searchboxindex > -1)
                {
                    if (searchboxindex > resultboxindex)
                    {
                        useraccessleaves[searchboxindex] = "resultbox";
                        useraccessleaves[resultboxindex] = "searchbox";
                    }
                }
            }
            foreach (string accessleaf in useraccessleaves)
            {
                UserTreeNode moduletreenode = null;
                string cultureName = Thread.CurrentThread.CurrentCulture.Name;
                // Only these five leaves produce child nodes, and any other leaf is ignored.
                // docdesktree is looked up among the loaded modules and skipped when it is absent;
                // the others come from each module's static GetServices.
                switch (accessleaf)
                {
                    case "docdesktree":
                        IModuleModel i = module(accessleaf);
                        if (i == null)
                            continue;
                        moduletreenode = i.rootnode();
                        break;
                    case "searchbox":
                        workplace.searchboxmodule.Services searchboxmodule = null;
                        searchboxmodule = workplace.searchboxmodule.SearchBoxModule.GetServices();
                        moduletreenode = searchboxmodule.rootnode();
                        break;
                    case "resultbox":
                        workplace.resultbox.Services teststubresultbox = workplace.resultbox.ResultBoxModule.GetServices();
                        moduletreenode = teststubresultbox.rootnode();
                        break;
                    case "HierarchyTree":
                        HierarchyModule.Services hmm = HierarchyModule.HierarchyModule.GetServices();
                        moduletreenode = hmm.rootnode();
                        break;
                    case "repository":
                        server.repository.Services repository = server.repository.RepositoryModule.GetServices();
                        moduletreenode = repository.rootnode();
                        break;

                }
                // A module that returns no root node adds nothing to the tree.
                if (moduletreenode != null)
                    rootnode.add(moduletreenode);

            }

            return rootnode;
        }


        public StringCollection modules4user(Nornenia.API.NorneniaUser user)
        {
            return groupmanager.modules4user(user);
        }

        /// <summary>
        /// Root users get every tab. Other users get tabs by module ids in their list: repository
        /// turns on Admin and Import, wf_registration_status turns on Reports and WfStatistics,
        /// wf_registration turns on Tasks, HierarchyTree turns on Desk, searchbox turns on Search
        /// and resultbox turns on Result.
        /// </summary>
        public AvailableTabs tabs4user(Nornenia.API.NorneniaUser user)
        {
            AvailableTabs retval = new AvailableTabs();
            if (user.IsRootUser)
            {
                retval.WfStatistics = retval.Tasks = retval.Reports = retval.Admin = retval.Search = retval.Result = retval.Desk = retval.Import = true;
                return retval;
            }
            else
            {
                StringCollection c = modules4user(user);
                retval.Reports = c.Contains("wf_registration_status");
                retval.Admin = c.Contains("repository");
                retval.Search = c.Contains("searchbox");
                retval.Result = c.Contains("resultbox");
                retval.Tasks = c.Contains("wf_registration");
                retval.Desk = c.Contains("HierarchyTree");
                retval.Import = c.Contains("repository");
                retval.WfStatistics = c.Contains("wf_registration_status");
                return retval;
            }
        }

        /// <summary>
        /// An unknown id yields null, because Hashtable returns null for a missing key.
        /// </summary>
        public IModuleModel module(string moduleid)
        {
            return (IModuleModel)moduleids[moduleid];
        }

        /// <summary>
        /// Each typed getter returns null before loadModules has run, and otherwise casts the entry
        /// registered under its fixed id to the concrete module class.
        /// </summary>
        public resultbox.ResultBoxModule resultbox()
        {
            return (resultbox.ResultBoxModule)moduleids["resultbox"];
        }


        public searchboxmodule.SearchBoxModule searchbox()
        {
            return (searchboxmodule.SearchBoxModule)moduleids["searchbox"];
        }


        public searchenginemodule.SearchEngineModule searchengine()
        {
            return (searchenginemodule.SearchEngineModule)moduleids["searchengine"];
        }

        /// <summary>
        /// Resolves a description leaf to the module that reported it, and returns null for a leaf
        /// no module reported.
        /// </summary>
        public IModuleModel modulebydescid(string descid)
        {
            return (IModuleModel)descids[descid];
        }
        private bool GetTestMode()
        {
            ArrayList testmode = (ArrayList)System.Configuration.ConfigurationManager.GetSection("interceptionget");
            if (testmode != null)
            {
                foreach (Interception test in testmode)
                {
                    if (test.interceptor == "test")
                        return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Tries ports from initport up to maxport minus one in turn and returns the first port on
        /// which RemotingManager.Initialized succeeds. If none succeeds, it throws with the message
        /// of the first failure.
        /// </summary>
        private int findport(int initport, int maxport)
        {
            string errormsg = null;
            int retport;
            for (int port = initport; port < maxport; port++)
            {
                try
                {
                    logger.InfoFormat("Try intitialization with Port {0}", port);
                    RemotingManager.Initialized(port);
                    logger.InfoFormat("Initialization with Port {0} was successful", port);
                    retport = port;
                    return retport;
                }
                catch (System.Exception ex)
                {
                    if (errormsg == null)
                        errormsg = ex.Message;

                    logger.InfoFormat("Initialization with Port {0} was not successful because of: {1}", port, ex.Message);
                }
            }
            throw new Exception("We could not find a free port, everything was listened so long got: " + errormsg);
        }

        /// <summary>
        /// Publishes the HierarchyModule singleton over .NET Remoting once per process and caches
        /// the configured URL, so later calls return it without publishing again. If findport
        /// throws, nothing is cached and the next call tries again.
        /// </summary>
        public string PublishWfEngine()
        {
            lock (DBSync)
            {
                if (publishwfengine == null)
                {
                    HierarchyModule.HierarchyModule activitymanager = HierarchyModule.HierarchyModule.Instance;
                    // Searches 100 ports; for a configured Port of 8000, the ports tried are 8000
                    // to 8099.
                    int foundport = this.findport(wpcommon.RemotingConfigurationManager.Port, wpcommon.RemotingConfigurationManager.Port + 100);
                    // Registers the instance with its type's full name as the object URI.
                    RemotingServices.Marshal(activitymanager, typeof(HierarchyModule.HierarchyModule).FullName, activitymanager.GetType());
                    publishwfengine = RemotingManager.ConfiguredUrl;

                }
            }
            return publishwfengine;
        }

        /// <summary>
        /// Runs at most once under a lock on this instance: it creates the modules in a fixed
        /// order, initializes each one with this Manager, and then indexes it by id and by
        /// description leaf. If any step fails, all three collections are cleared and moduleloaded
        /// is reset before a wrapping exception is thrown, so a later call starts from scratch.
        /// </summary>
        public void loadModules()
        {
            lock (this)
            {
                if (moduleloaded == false)
                {
                    try
                    {
                        HierarchyModule.HierarchyModule hierarchyModule = new HierarchyModule.HierarchyModule();
                        _modules.Add(hierarchyModule);
                        _modules.Add(new workplace.AccessControlModule.AccessControlModule());
                        _modules.Add(new workplace.searchboxmodule.SearchBoxModule());

                        _modules.Add(new workplace.searchenginemodule.SearchEngineModule());
                        _modules.Add(new workplace.resultbox.ResultBoxModule());

                        _modules.Add(new workplace.server.usermodule.UserModule());

                        _modules.Add(new workplace.server.docdeskmodule.DocDeskModule());
						
						_modules.Add( new server.repository.RepositoryModule() ) ;

                        foreach (IModuleModel module in _modules)
                        {
                            using (new NorneniaStopWatch(swTimingLog, SR.GetString(SR.ModuleLoadingLogMessage) + module.ToString()))
                            {
                                // While a module initializes, only the modules before it in the
                                // list are already indexed by id and by description leaf.
                                module.initialized(this);
                            }
                            moduleids[module.id] = module;
                            StringCollection leaves = module.descriptions();
                            // A module that returns null descriptions contributes no leaves.
                            if (leaves != null)
                            {
                                foreach (string leaf in leaves)
                                    descids[leaf] = module;
                            }
                        }

                        moduleloaded = true;
                    }
                    catch (System.Exception ex)
                    {
                        wpcommon.Logger.Log.Error("", ex);
                        _modules.Clear();
                        moduleids.Clear();
                        descids.Clear();
                        moduleloaded = false;
                        throw new Exception(SR.GetString(SR.ExceptionLoadingModules), ex);
                    }
                }
            }
        }


        public void logoff(Nornenia.API.NorneniaUserId norneniaUserId, string sessionId)
        {
            // Shorthand that also writes the logout audit record.
            logoff(norneniaUserId, sessionId, true);
        }

        /// <summary>
        /// Notifies each loaded module in load order and then, when auditLogoff is true, writes a
        /// UserLogout audit record whose text is the logout string localized for the current UI
        /// culture.
        /// </summary>
        public void logoff(Nornenia.API.NorneniaUserId norneniaUserId, string sessionId, bool auditLogoff)
        {
			ResourceManager rm = new ResourceManager(this.GetType().Namespace + ".Server.ResultBox.minirm", Assembly.GetAssembly(this.GetType()));
            foreach (IModuleModel module in _modules)
            {
                module.logoff(norneniaUserId, sessionId);
            }
            if (auditLogoff == true)
            {
                string strLogout = rm.GetString("logout", Thread.CurrentThread.CurrentUICulture);
                Ixvavik.Auditing.DBAuditModule.Write(norneniaUserId.Value, AuditSource.Security, Ixvavik.Auditing.Action.UserLogout, "", strLogout);
            }
        }



        public ModuleList modules
        {
            get
            {
                return _modules;
            }
        }

        /// <summary>
        /// Null until initialized() has run.
        /// </summary>
        public workplace.groupmodule.server.Manager groupmoduleserver()
        {
            return groupmanager;
        }

        public string ping()
        {
            return "ping";
        }

        /// <summary>
        /// Class to create a thread-safe singleton. 
        /// </summary>
        private class InstanceHolder
        {
            /// <summary>
            /// Created once through the runtime's thread-safe type initialization, which makes this
            /// the single shared instance.
            /// </summary>
            static internal readonly Manager Shared = new Manager();
        }

        /// <summary>
        /// Property form of instance(); both return the same object.
        /// </summary>
        static public Manager Instance
        {
            get
            {
                return InstanceHolder.Shared;
            }
        }
    }

    /// <summary>
    /// Serializable so the flags can cross a remoting boundary as a value. Every flag is false
    /// until tabs4user sets it.
    /// </summary>
    [System.Serializable]
	public class AvailableTabs
	{
        public bool Import;
        public bool Tasks;
        public bool Desk;
        public bool Search;
        public bool Result;
        public bool Admin;
        public bool Reports;
        public bool WfStatistics;
	}
}

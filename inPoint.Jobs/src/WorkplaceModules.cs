/*
 * Lazily builds and initializes the hierarchy, access control, user and search engine modules,
 * passing itself as the workplace manager that supplies database settings. Initialization runs
 * once, on the first read of any module property, in a fixed order: hierarchy, access control,
 * user, then search engine. Later reads return the stored modules.
 */
using HierarchyModule;
using log4net;
using Nornenia.API;
using workplace;
using workplace.AccessControlModule;
using workplace.searchenginemodule;
using workplace.server.usermodule;

namespace inPoint.Jobs
{
    public class WorkplaceModules : SimpleWorkplaceManager
    {
        /// <summary>
        /// Fetched during construction, before any module is initialized.
        /// </summary>
        private readonly NorneniaUser rootUser = NorneniaUser.GetRootUser();
        private HierarchyModule.HierarchyModule hierarchyModule = null;
        private AccessControlModule accessControlModule = null;
        private UserModule userModule = null;
        private SearchEngineModule searchEngineModule = null;

        public WorkplaceModules()
        {
        }

        public void EnsureModulesAndUser()
        {
            // The user module is the last field assigned, so its null check shows whether all four
            // modules are ready.
            if (userModule == null)
            {
                var theLogger   = LogManager.GetLogger("inpJobSearchSync");
                var theHierMod  = new HierarchyModule.HierarchyModule();
                var theAccessMod = new AccessControlModule();
                var theUserMod  = new UserModule();
                var theSearchMod = new SearchEngineModule();

                theLogger.Debug("initialize HierarchyModule...");
                theHierMod.initialized(this, HierarchyModule.HierarchyModule.ModuleInitializedBy.inPointJobs, true);

                theLogger.Debug("initialize AccessControlModule...");
                theAccessMod.initialized(this, false);

                theLogger.Debug("initialize UserModule...");
                theUserMod.initialized(this, false);

                theLogger.Debug("initialize SearchEngineModule...");
                theSearchMod.initialized(this);

                // Fields are set only after every initialize call has returned, so an exception
                // above leaves them all null and the next property read retries.
                hierarchyModule = theHierMod;
                accessControlModule  = theAccessMod;
                searchEngineModule = theSearchMod;
                userModule  = theUserMod;
            }
        }

        /// <summary>
        /// Reading any one module property initializes all four modules on first access, not just
        /// the requested one.
        /// </summary>
        public HierarchyModule.HierarchyModule HierarchyMod
        {
            get
            {
                EnsureModulesAndUser();
                return hierarchyModule;
            }
        }
        public AccessControlModule AccessControlMod
        {
            get
            {
                EnsureModulesAndUser();
                return accessControlModule;
            }
        }
        public UserModule UserMod
        {
            get
            {
                EnsureModulesAndUser();
                return userModule;
            }
        }

        public SearchEngineModule SearchMod
        {
            get
            {
                EnsureModulesAndUser();
                return searchEngineModule;
            }
        }

        public NorneniaUser RootUser
        {
            get { return rootUser; }
        }
    }
}

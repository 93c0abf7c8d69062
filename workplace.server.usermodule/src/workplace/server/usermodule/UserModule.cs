using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Threading;
using inPoint.Common;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using workplace.plugin;
using log4net;
using MConst = workplace.server.usermodule.MyConst;
using Nornenia.Archive;
using System.Drawing.Imaging;
using System.Web;
using UriBuilder = System.UriBuilder;
using ArchiveAPI = Nornenia.Archive.API;
using Nornenia.DB;

namespace workplace.server.usermodule
{
  /// <summary>
  /// Class which holds the implementation for the core operations with users. DataAccess functionality is implemented in this class.
  /// </summary>
  [WorkplaceModelPlugin]
  public class UserModule : MarshalByRefObject, IModuleModel
  {
    public const int DefaultTenantId = 1;

    public const int RootGroupId = 1;

    private IWorkplaceManager m_wpmanager;
    private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(MyConst.UserModuleLogClasses);
    private Manager m_manager;
    private static UserModule uModule;

    /// <summary>
    /// Get the list of descriptions.
    /// </summary>
    /// <returns>List of descriptions as StringCollection.</returns>
    public StringCollection descriptions()
    {
      // The order here is the order callers receive: id, then show-myself, then can-view.
      var list = new StringCollection
          {
              MyConst.Tree_id
          };
      list.Add(MyConst.Tree_showMyself);
      list.Add(MyConst.Tree_canView);
      return list;
    }

    /// <summary>
    /// Function to create the root node.
    /// </summary>
    /// <returns>The root node.</returns>
    public UserTreeNode rootnode()
    {
      var res = new ResourceManager(MyConst.ResourceString,
          Assembly.GetAssembly(GetType()));
      var name = res.GetString(MyConst.UserModuleid_config_name_user_groups);
      var ltn = new UserTreeNode(new UserNodeData(MyConst.Tree_id, name, string.Empty));
      // The root is flagged as already fetched, so it is not expanded by a kids lookup; getkids
      // returns null in any case.
      ltn.data.fetched = true;
      return ltn;
    }

    /// <summary>
    /// Function to get all children of the given nodepath in the tree.
    /// </summary>
    /// <param name="norneniaUserId">Nornenia User id.</param>
    /// <param name="sessionId">The session id.</param>
    /// <param name="np">The path to the node in the tree for which the children should be identified.</param>
    /// <returns></returns>
    public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, NodePath np)
    {
      LOG.Debug(@"Usermodule Current culture: " + Thread.CurrentThread.CurrentCulture.Name);
      return null;
    }

    #region IModuleModuleMemebers

    /// <summary>
    /// Initialize the service method.
    /// </summary>
    /// <param name="wpmanager">Workplace Manager object to be assigned for the instance of the module.</param>
    public void initialized(IWorkplaceManager wpmanager)
    {
      m_wpmanager = wpmanager;
      // This overload has no lock and no manager-type check, so it always overwrites the shared
      // instance.
      uModule = this;
      m_manager = new Manager();
      m_manager.initialized(wpmanager);
    }

    /// <summary>
    /// Initialize the module method. Implements the IModuleModel interface.
    /// </summary>
    /// <param name="wpmanager">Workplace Manager object to be assigned for the instance of the module.</param>
    /// <param name="executedFromWeb">If the module is executed from the web then true, otherwise false.</param>
    public void initialized(IWorkplaceManager wpmanager, bool executedFromWeb)
    {
      // Serialises concurrent initialisation on this instance only; the static uModule is shared,
      // so two different instances can still race to replace it.
      lock (this)
      {
        // The first initialisation is always accepted whatever manager type calls it. Once a
        // module exists, only a manager whose runtime type name equals MyConst.Nornenia75Manager_M may
        // replace it; any other is logged and ignored, leaving the earlier manager in place.
        if (uModule != null)
        {
          if (wpmanager.GetType().ToString() != MyConst.Nornenia75Manager_M)
          {
            LOG.Warn(GetType().Name + MyConst.Module_trying_to_init_withmanager_other_then_nornenia75Manager);
            return;
          }
        }

        m_wpmanager = wpmanager;
        // Registers this object as the shared instance before the Manager is built, so instance()
        // returns it even while m_manager is still being initialised.
        uModule = this;
        m_manager = new Manager();
        m_manager.initialized(wpmanager, executedFromWeb);
      }
    }

    /// <summary>
    /// Shutdown the UserAndGroupModule.
    /// </summary>
    public void shutdown()
    {
      m_wpmanager = null;
      m_manager = null;
      // Clearing the static makes the next instance() call create a fresh, uninitialised module
      // whose manager() returns null.
      uModule = null;
    }
    #endregion

    /// <summary>
    /// Generate new Services object.
    /// </summary>
    /// <returns>New Services object.</returns>
    public static Services GetServices()
    {
      return new Services();
    }

    /// <summary>
    /// Get the type of the Services class.
    /// </summary>
    /// <returns>Type of the Services class.</returns>
    public Type services()
    {
      return typeof(Services);
    }

    /// <summary>
    /// Get the id of the UserModule.
    /// </summary>
    public string id
    {
      get { return MyConst.Tree_id; }
    }

    /// <summary>
    /// Extracts the user name and domain down from the given full name.
    /// </summary>
    /// <param name="userFullname">User Fullname to be handled, Domain is optional.</param>
    /// <param name="domain">Returns the Domain limited out of the given full name.</param>
    /// <param name="userName">Returns the User Name limited out of the given full name.</param>
    public static void GetUserNameWithoutDomain(string userFullname, out string domain, out string userName)
    {
      // Splits at the first backslash only, so "DOM\a\b" yields domain "DOM" and user "a\b". A
      // leading backslash gives an empty domain, and a null full name throws
      // NullReferenceException.
      var idx = userFullname.IndexOf('\\');
      if (idx != -1)
      {
        domain = userFullname.Substring(0, idx);
        userName = userFullname.Substring(idx + 1);
      }
      else
      {
        // Without a backslash the whole name is the user name and domain is empty, never null.
        domain = string.Empty;
        userName = userFullname;
      }
    }

    /// <summary>
    /// Get instance of the module. If not module is available, it will be instantiated.
    /// </summary>
    /// <returns>Module object, the UserModule object.</returns>
    public static UserModule instance()
    {
      if (uModule == null)
      {
        LOG.Debug(@"WorkplaceUserModule object is NULL !!");
        // A module created here has never had initialized called, so its manager() is null until a
        // workplace manager initialises it.
        uModule = new UserModule();
      }

      return uModule;
    }

    /// <summary>
    /// Get the instance of the manager.
    /// </summary>
    /// <returns>Manager object.</returns>
    public Manager manager()
    {
      return m_manager;
    }

    /// <summary>
    /// Variant of the getkids function.
    /// </summary>
    /// <param name="norneniaUserId"></param>
    /// <param name="sessionId"></param>
    /// <param name="descid"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, string descid, string key)
    {
      return null;
    }

    /// <summary>
    /// Get the list of dependent modules, currently not retrieved by UserModule.
    /// </summary>
    /// <returns>Null</returns>
    public StringCollection dependentmodules()
    {
      return null;
    }

    /// <summary>
    /// Calls the logoff of the module.
    /// </summary>
    /// <param name="norneniaUserId">Nornenia User id.</param>
    /// <param name="sessionId">The session id.</param>
    public void logoff(NorneniaUserId norneniaUserId, string sessionId)
    {
    }
  }
}

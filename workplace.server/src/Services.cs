using System;
using System.Diagnostics;
using log4net;

using Nornenia.API;
using Nornenia.Common;

/**
 * CoreServer implements all server functionality needed for a client to communicate with a server
 * and the registerd modules on the server.
*/
namespace workplace.server
{
	/**
	 * Exposes the registered modules with their functionality as remote services. Some functions are
	 * implemented in the core core server, some foreward the client's communication to the modules rather
	 * the server.
	 */
	public class Services : MarshalByRefObject
	{
        /// <summary>
        /// The logger name is fixed, so log4net configuration must target "CoreServer", not this
        /// class's type name.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("CoreServer");

        /**
         * returns a tree node of the users tree
         * @param pamuser authenticated user
         */
		public UserTreeNode usertree( NorneniaUser pamuser )
		{
			return manager().usertree( pamuser );
		}
		public AvailableTabs tabs4user( NorneniaUser pamuser )
		{
			return manager().tabs4user( pamuser );
		}

		/// <summary>
		/// returns the module holding the desired desc node
		/// </summary>
		/// <param name="descid">descid of the desired module</param>
		/// <returns>an interface to the found module</returns>
		public IModuleModel modulebydescid( string descid )
		{
            logger.Debug("Requesting module by desc " + descid + "...");
			return manager().modulebydescid( descid );
		}

        /// <summary>
        /// Picks the module by the last descid of the path. Never throws: returns null when no
        /// module matches, the module fails or anything else fails, including a null path, so
        /// callers cannot tell these cases apart.
        /// </summary>
        public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, NodePath nodepath)
        {
            try
            {
                logger.Debug("Requesting kids from this path:" + nodepath.lastdescid() + " ...");
                String lastdesc = nodepath.lastdescid();
                IModuleModel mod = manager().modulebydescid(lastdesc);
                if (mod != null)
                {
                    try
                    {
                        // Module failures are caught here so the warning can name the module's id.
                        TreeNode.TreeNodeCollection coll = mod.getkids(norneniaUserId, sessionId, nodepath);
                        if (coll != null)
                        {
                            logger.Debug("... the module provides " + coll.Count + " elements.");
                        }
                        else
                        {
                            logger.Debug("...module with NULL result.");
                        }
                        // May be null; returned just as the module gave it.
                        return coll;
                    }
                    catch (Exception ix)
                    {
                        logger.Warn("...module " + mod.id + " does not know:" + ix.Message);
                        return null;
                    }
                }
                else
                {
                    logger.Debug(lastdesc + " knows no module.");
                    return null;
                }
            }
            catch (Exception e)
            {
                logger.Warn("No kids recceived from " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Same contract as the path overload, but the module is chosen by descid directly and key
        /// is passed through unchanged.
        /// </summary>
        public TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId,
                string descid, string key)
        {
            try
            {
                logger.Debug("Requesting node by descid " + key + "...");
                IModuleModel mod = manager().modulebydescid(descid);
                if (mod != null)
                {
                    try
                    {
                        TreeNode.TreeNodeCollection coll = mod.getkids(norneniaUserId, sessionId, descid, key);
                        if (coll != null)
                        {
                            logger.Debug("... the module provides " + coll.Count +
                                     " elements.");
                        }
                        else
                        {
                            logger.Debug("...module with NULL result.");
                        }
                        return coll;
                    }
                    catch (Exception ix)
                    {
                        logger.Warn("...module " + mod.id + " does not know:" + ix.Message);
                        return null;
                    }
                }
                else
                {
                    logger.Debug(descid + " knows no module.");
                    return null;
                }
            }
            catch (Exception e)
            {
                logger.Warn("No kids recceived from " + e.Message);
                return null;
            }
        }

		///<summary> tell all modules to logoff a user from their own sessions </summary>
        ///<param name="norneniaUserId">the desired user</param>
		public void LogoffInModules( NorneniaUserId norneniaUserId, String sessionId )
		{
			manager().logoff( norneniaUserId, sessionId , true );
		}

        /// <summary>
        /// Only logs; a client learns liveness from the remote call returning without error.
        /// </summary>
        public void ping()
        {
            logger.Debug("............................ping!");
        }

		/// <summary>
		/// The singleton is fetched on each call, so Services holds no state of its own and any
		/// instance answers the same.
		/// </summary>
		private Manager manager()
		{
			return Manager.instance();
		}
	} // class Services
} // namespace workplace.server

/*
 * Contract a workplace module implements. It receives the workplace manager at initialization and
 * can be shut down. It serves a root node, child nodes per user and session by path or by
 * description and key, descriptions, dependent modules, and logoff. Also defines task states and a
 * task status callback.
 */
using System;
using System.Collections.Specialized;
using Nornenia.API;

namespace workplace
{
	public interface IModuleModel
	{
		string id { get; }
		Type services();
		void initialized(IWorkplaceManager wpmanager);
		void shutdown();
		UserTreeNode rootnode();
		TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, NodePath nodepath);
		TreeNode.TreeNodeCollection getkids(NorneniaUserId norneniaUserId, string sessionId, string descid, string key);
		StringCollection descriptions();
		StringCollection dependentmodules();
		void logoff(NorneniaUserId norneniaUserId, string sessionId);
	}

	public enum TaskStatus
	{
		Stopped = 0,
		Starting = 1,
		Running = 2,
		Stopping = 3,
		RequiresServiceStop = 4
	}

	public delegate void TaskStatusChange(INorneniaAsyncTask t);
}

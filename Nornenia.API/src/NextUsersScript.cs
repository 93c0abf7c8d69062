using System;
using System.Collections.Generic;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Unify.Common;

namespace Nornenia.API
{
	/// <summary>
	/// MarshalByRefObject lets the script run in another AppDomain and be called through a proxy.
	/// WorkItem is passed by ref, so the script may replace it.
	/// </summary>
	public abstract class NextUsersScript : MarshalByRefObject
	{
		public abstract NextUsersGroups GetNextUsers(object Sender,ref IWorkItem WorkItem,INornenia4User CurrentUser,System.Data.IDbConnection DBConn,System.Data.IDbTransaction DBTr,IPAM4Modules Modules, IDictionary<string, object> Params);
	}

	/// <summary>
	/// Список пользователей и групп
	/// </summary>
	[Serializable()]
	public class GroupMembers:IGroupMembers
	{
		private List<INornenia4User> _users = new List<INornenia4User>();
		/// <summary>
		/// Пользователи
		/// </summary>
		public List<INornenia4User> Users
		{
			get {return _users;}
		}		

		private List<INornenia4Group> _groups = new List<INornenia4Group>();
		/// <summary>
		/// Группы
		/// </summary>
		public List<INornenia4Group> Groups
		{
			get {return _groups;}
		}		
		
		/// <summary>
		/// Удаление пользователя из списка
		/// </summary>
		/// <param name="userID">Id пользователя</param>
		public void DeleteUser(int userID)
		{
			// Removes every user with this Id, not just the first. A user whose Id is null throws
			// when Id.Value is read.
			int ind=_users.RemoveAll(
				delegate(INornenia4User nornenia4user)
				{
					return nornenia4user.Id.Value == userID;
				});
		}

		/// <summary>
		/// Удаление группы из списка
		/// </summary>
		/// <param name="groupID">Id группы</param>
		public void DeleteGroup(int groupID)
		{
			// Removes every group with a matching GroupID; no match leaves the list unchanged.
			_groups.RemoveAll(
				delegate(INornenia4Group nornenia4group)
				{
					return nornenia4group.GroupID == groupID;
				});
		}

		/// <summary>
		/// Количество элментов в списке
		/// </summary>
		public int Count
		{
			// Users and groups are counted together, so a user listed twice counts twice.
			get {return _users.Count + _groups.Count;}
		}
	}

	/// <summary>
	/// Список пользователей и групп для возвращения после выполнения VBScript в workflow
	/// </summary>
	[Serializable()]
	public class NextUsersGroups:GroupMembers
	{
		private bool _createTaskForEachUser;

		/// <summary>
		/// Создавать отдельное задание для каждого пользователя или как для группы
		/// </summary>
		public bool CreateTaskForEachUser
		{
			get { return _createTaskForEachUser; }
			set { _createTaskForEachUser = value; }
		}
	}
}

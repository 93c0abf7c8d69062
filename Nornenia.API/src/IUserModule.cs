/*
 * Looks up users and groups by name or by id, lists a group's members and users, and creates
 * workflow groups and reads their members. Get and Find exist side by side for both users and
 * groups.
 */
using System.Collections.Generic;

namespace Nornenia.API
{
    public interface IUserModule
    {
        INornenia4User GetUser(string UserName);
        INornenia4User FindUser(string UserName);
        INornenia4User GetUser(int UserID);
        INornenia4User FindUser(int UserID);
        List<INornenia4User> FindUsers(string Name);        

        INornenia4Group GetGroup(string GroupName);
        INornenia4Group GetGroup(int GroupID);
        INornenia4Group FindGroup(string GroupName);
        INornenia4Group FindGroup(int GroupID);

        IGroupMembers GetGroupMembers(string GroupName);
        List<INornenia4User> GetGroupUsers(string GroupName);

        /// <summary>
        /// Takes the creator, a visibility flag and an IGroupMembers set that holds both users and
        /// groups.
        /// </summary>
        void CreateWfGroup(INornenia4User Creator, string GroupName, bool Visible, IGroupMembers Members);
        IGroupMembers GetWfGroupMembers(string WfGroupName);
        List<INornenia4User> GetWfGroupUsers(string GroupName);
    }
}

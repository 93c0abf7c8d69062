/*
 * The members of a group, split into user members and group members.
 */
using System.Collections.Generic;

namespace Nornenia.API
{
    public interface IGroupMembers
    {
        List<INornenia4User> Users { get; }
        List<INornenia4Group> Groups { get; }
    }
}

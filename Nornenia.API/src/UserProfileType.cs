/*
 * Kinds of stored user profile settings, numbered explicitly from 0 to 10; renumbering them would
 * change what stored numbers mean.
 */
using System;

namespace Nornenia.API
{
    [Serializable()]
    public enum UserProfileType
    {	Workflow=0,
        Office=1,
        Search=2,
        Language=3,
        Task=4,
        RecentlyChangedFolder=5,
        OpenDocument=6,
        DefaultFilter=7,
        InboxTaskGroup=8,
        Fulltext=9,
        UserListOrder=10
    };
}

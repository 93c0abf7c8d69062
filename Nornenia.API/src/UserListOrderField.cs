/*
 * Fields a user list can be sorted by, last name or first name, numbered from zero.
 */
using System;

namespace Nornenia.API
{
    [Serializable]
    public enum UserListOrderField
    {
        LAST_NAME,
        FIRST_NAME
    }
}

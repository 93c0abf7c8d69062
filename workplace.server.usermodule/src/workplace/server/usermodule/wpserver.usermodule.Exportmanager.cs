/*
 * Defines enums for export item kinds, export manager states and sync categories; only
 * SyncCategory is serializable, with fixed numeric values.
 */
namespace workplace.server.usermodule
{
    using System;
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;

    public enum ExpItemType
    {
        Mailbox,
        DistributionList
    }

    public enum ExpManagerStatus
    {
        DBError,
        Loading,
        OK,
        Undefined,
        Error
    }

    [Serializable]
    public enum SyncCategory
    {
        /// <summary>
        /// Explicit numbers stay fixed even if members are reordered.
        /// </summary>
        Initialization = 0,
        Mailboxes = 1,
        DistributionLists = 2,
        MailboxReferences = 3,
        DistributionListReferences = 4,
        Migration = 5
    } 
}

using System;

namespace Nornenia.Security
{
    /// <summary>
    /// Folder rights as bit flags (held by FolderItemRightList). The other names are aliases of
    /// the same right under an older name.
    /// </summary>
    [Flags]
    public enum FolderRights
    {
        None = 0,
        Read = 1,
        Create = 2,
        Modify = 4,
        Delete = 8,
        ChangePermission = 16,
        ChangePermissions = ChangePermission,
        Export = 32,
        ChangeFormat = 64,
        Reminder = 128,
        SetReminder = Reminder,
        Workflow = 256,
        StartWorkflow = Workflow,
        Share = 512,
        CreateExternalUser = 1024,
        // Appended for the callers in part 001 (AccessControlModule); the numbers are this project's own.
        CREATE = Create,
        Undefined = -1,
        AllRights = 2047,
        FullControl = AllRights,
        // Appended for the callers in part 008 (reminders): viewing a folder needs Read.
        View = Read,
        // Appended for the callers in part 022 (NorneniaWCF.14.cs): adding users and groups to a folder's security is changing its permissions.
        AddUserAndGroup = ChangePermission
    }
}

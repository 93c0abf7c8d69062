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
        // Used by the access control module; the numbers are this project's own.
        CREATE = Create,
        Undefined = -1,
        AllRights = 2047,
        FullControl = AllRights,
        // Reminders of the web API: viewing a folder needs Read.
        View = Read,
        // NorneniaWCF: adding users and groups to a folder's security is changing its permissions.
        AddUserAndGroup = ChangePermission,
        // UnifyWcf: the older folder-right names, each the right above that covers it.
        ViewItem = Read,
        READ_FOLDER = Read,
        ReadCheckOutInfo = Read,
        CreateFolders = Create,
        WriteDocument = Create,
        Update = Modify,
        ModifyProperty = Modify,
        ModifyChildProperty = Modify,
        ChangeFields = Modify,
        CheckInOut = Modify,
        Move = Modify,
        ManagePermissions = ChangePermission,
        // UnifyWcf: the workplace right names.
        // Those that SecurityGetRights tells apart in one switch get their own value; the rest name the right above that covers them.
        ReadFromDirectory = Read,
        CreateDirectory = Create,
        WriteToDirectory = Modify,
        DeleteDirectory = Delete,
        SetDirectoryRights = ChangePermission,
        ManageSettings = ChangeFormat,
        BrowseDirectory = 2048,
        ModifyDirectoryName = 4096,
        SetInsertDocumentRights = 8192,
        ChangeProperties = 16384,
        Root = 32768,
        Maximum = FullControl,
        ListFolder = Read,
        Search = Read,
        FR_READ = Read,
        // Extensions.CreateNorneniaRights, ReminderManager.
        AddSubfolder = Create,
        Write = Modify,
        CreateOwnReminders = Reminder,
        FR_WRITE = Modify
    }
}


namespace Ixvavik.Auditing
{
    /// <summary>
    /// Codes are explicit numbers and are likely stored in audit records, so existing values must
    /// not be renumbered.
    /// </summary>
    public enum Action
    {
        OK              = 0,
        Failed          = 1,
        Add             = 2,
        Delete          = 3,
        Read            = 4,
        Write           = 5,
        Checkin         = 6,
        Checkout        = 7,
        UndoCheckout    = 8,
        ACLChanged      = 9,
        MovePosition    = 10,
        Execute         = 11,
        Start           = 12,
        NewTask         = 13,
        FinishTask      = 14,
        ChangeOwner     = 15,
        Reply           = 16, 
        Forward         = 17, 
        Close           = 18,
        Change          = 19,
        Notification    = 20,
        SendByEmail     = 21,
        Print           = 22,
        SaveLocaly      = 23,
        LogicalDelete   = 24,
        LogicalRestore  = 25,
        // User and group administration; the numbers are this project's own.
        Deleted                 = 26,
        UnDeleted               = 27,
        ChangeProperties        = 28,
        AuditPropertiesChanged  = 29,
        UserCreate              = 30,
        UserModify              = 31,
        UserDelete              = 32,
        UserSetDeleted          = 33,
        UserWriteback           = 34,
        // Logoff audit of the workplace server.
        UserLogout              = 35,
        // Recycle bin moves and item changes of the hierarchy module.
        DELETED_RECYCLED        = 36,
        RECYCLED_RESTORE        = 37,
        Insert                  = 38,
        Update                  = 39,
        auac_Delete             = 40,
        auac_Modify             = 41,
        // The search engine; the numbers are this project's own.
        Run = 42,
        // The Unify reminders (ReminderManager); the number is this project's own.
        Create = 43
    }

    public enum AuditSource
    {
        Login           = 0,
        Logoff          = 1,
        ChangePassword  = 2,
        Content         = 3,
        Document        = 4,
        Item            = 5,
        Search          = 6,
        ACL             = 7,
        Workflow        = 8,
        AdHocWorkflow   = 9,
        User            = 10,
        Group           = 11,
        Synchronization = 12,
        /// <summary>
        /// Values are not contiguous: 50 and 100 lie outside the sequence, and Reminder was
        /// assigned 13.
        /// </summary>
        NorneniaNotes        = 50,
        ArchiveWeb      = 100,
        Reminder        = 13,
        // User and group administration; the numbers are this project's own.
        Admin            = 14,
        UserModule       = 15,
        UserSource       = 16,
        GroupManagment   = 17,
        AccessControlWeb = 18,
        NORNENIAServer   = 19,
        // Logoff audit of the workplace server.
        Security         = 20,
        // The hierarchy module.
        Archive              = 21,
        PAMDESKTOP           = 22,
        asrc_HierarchyModule = 23,
        // The search engine; the numbers are this project's own.
        SearchModule = 101,
        // The Unify reminders (ReminderManager); the number is this project's own.
        UnifyReminder = 24
    }
}

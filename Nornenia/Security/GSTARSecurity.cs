namespace Nornenia.Security
{
    /// <summary>
    /// Right synonyms of the folder rights beyond the common create/read/modify/delete, as stored
    /// in the EditableRights table (RightSynonym column; same spelling as the document rights).
    /// </summary>
    public static partial class GSTARSecurity
    {
        public const string changepermissionsright = "changePermissions";
        public const string exportright = "export";
        public const string changeformatright = "changeFormat";
        public const string shareright = "share";
        public const string startworkflowright = "startWorkflow";
        public const string CreateExternalUser = "createExternalUser";
        public const string setreminderright = "setReminder";
    }
}

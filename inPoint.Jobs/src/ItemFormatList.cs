namespace inPoint.Jobs
{
    /// <summary>
    /// Element formats that the system itself gives to items. VersionCleanUpJob leaves out the virtual documents
    /// that jobs create. Real formats have positive ids (database keys) and -2 is the mail format
    /// (Nornenia.Unify.Common.MailFieldViewSettings.MailFormatId); the number here is this project's own.
    /// </summary>
    internal enum ItemFormatList
    {
        JobVirtualDocument = -3,
    }
}

using System;

namespace Nornenia.Security
{
    /// <summary>
    /// Document rights as bit flags (held by DocumentRightList). The four "view" bits ViewContents
    /// (= View), ViewPdf, ViewTiff and Ocr are 64, 256, 512 and 1024: any of them makes a document
    /// visible. The other names are aliases of the same right under an older name.
    /// </summary>
    [Flags]
    public enum DocumentRights
    {
        None = 0,
        Create = 1,
        Read = 2,
        Modify = 4,
        Delete = 8,
        ChangePermission = 16,
        ChangePermissions = ChangePermission,
        Print = 32,
        ViewContents = 64,
        View = ViewContents,
        Edit = 128,
        Save = Edit,
        ViewPdf = 256,
        ViewPDF = ViewPdf,
        ViewTiff = 512,
        Ocr = 1024,
        ViewOCR = Ocr,
        SendByEmail = 2048,
        SendByMail = SendByEmail,
        Email = SendByEmail,
        Copy = 4096,
        Cut = 8192,
        Workflow = 16384,
        StartWorkflow = Workflow,
        ViewAnnotation = 32768,
        ModifyAnnotation = 65536,
        Reminder = 131072,
        SetReminder = Reminder,
        Share = 262144,
        DeleteContents = 524288,
        // Used by the access control module; the numbers are this project's own.
        VERSION_CONTROL = 1048576,
        Undefined = -1,
        AllRights = 2097151,
        FullControl = AllRights,
        // NorneniaWCF.IsDocumentOperationAllowed: operation names that are
        // checked as another right - Get as Read, RetSetDocument and RetentionSet as Modify - and operations of
        // their own (bits above AllRights) that the service maps to those before the check.
        Get = Read,
        RetSetDocument = Modify,
        RetentionSet = Modify,
        Undelete = 2097152,
        Changestatus = 4194304,
        Encrypt = 8388608,
        Decrypt = 16777216,
        RetGetDocument = 33554432,
        RetSetProperties = 67108864,
        RetentionExtend = 134217728,
        // UnifyWcf: the workplace right names.
        // Those that SecurityGetRights tells apart in one switch get their own value; the rest name the right above that covers them.
        WriteToDocument = Modify,
        ReadFromDocument = Read,
        DeleteDocumentPart = DeleteContents,
        SetDocumentRights = ChangePermission,
        BrowseDocument = ViewContents,
        CheckOut = Edit,
        CheckIn = 268435456,
        Lock = 536870912,
        Unlock = 1073741824,
        SetProperties = Modify,
        SetCheckIn = CheckIn,
        DeleteDocument = Delete,
        ManageComments = ModifyAnnotation,
        Maximum = FullControl,
        DELETE = Delete,
        CHANGE_IN = Create,
        DR_READ = Read,
        DR_WRITE = Modify,
        ListRecord = Read,
        // Extensions.CreateNorneniaRights, ReminderManager:
        // the client's action names, each naming the right that covers it.
        EnjoyIsAllowed = ViewContents,
        Preview = ViewContents,
        ExportIsAllowed = Copy,
        OpenWithApplicationIsAllowed = Read,
        ShowHistoryIsAllowed = VERSION_CONTROL,
        DownloadIsAllowed = Copy,
        MoveIsAllowed = Cut,
        Write = Modify,
        ModifyIsAllowed = Modify,
        SaveAndCloseIsAllowed = Edit,
        CreateOwnReminders = Reminder,
        // UnifyWcf: the older document-right
        // names, each naming the right that covers it.
        USE = Read,
        ReadMetaData = Read,
        ReadDocumentsInfo = Read,
        ReadVersion = VERSION_CONTROL,
        Review = ViewContents,
        Audit = ViewContents,
        Update = Modify,
        ChangeFields = Modify,
        ModifyDocumentsInfo = Modify,
        CreateNewMetaData = Modify,
        CreateNewVersion = Edit,
        WriteVersion = Edit,
        DeleteVersion = DeleteContents,
        Export = Copy,
        Move = Cut,
        ManagePermissions = ChangePermission
    }
}

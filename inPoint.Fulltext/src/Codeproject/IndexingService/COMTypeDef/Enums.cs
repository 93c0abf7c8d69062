/*
 * Numeric property identifiers for reading file properties through COM. STGPROP covers the storage
 * property set (directory, name, path, size, attributes and file times). SumInfoProperty covers
 * the document summary information set (title, author, counts and similar).
 */
namespace Codeproject.IndexingService.COMTypeDef
{
    /// <summary>
    /// Identifiers run from 2 through 22 with no gaps. They have to match the ids the COM property
    /// set uses, so members cannot be renumbered or reordered.
    /// </summary>
    internal enum STGPROP : uint
    {
        PID_STG_DIRECTORY = 2,
        PID_STG_CLASSID = 3,
        PID_STG_STORAGETYPE = 4,
        PID_STG_VOLUME_ID = 5,
        PID_STG_PARENT_WORKID = 6,
        PID_STG_SECONDARYSTORE = 7,
        PID_STG_FILEINDEX = 8,
        PID_STG_LASTCHANGEUSN = 9,
        PID_STG_NAME = 10,
        PID_STG_PATH = 11,
        PID_STG_SIZE = 12,
        PID_STG_ATTRIBUTES = 13,
        PID_STG_WRITETIME = 14,
        PID_STG_CREATETIME = 15,
        PID_STG_ACCESSTIME = 16,
        PID_STG_CHANGETIME = 17,
        PID_STG_ALLOCSIZE = 18,
        PID_STG_CONTENTS = 19,
        PID_STG_SHORTNAME = 20,
        PID_STG_FRN = 21,
        PID_STG_SCOPE = 22
    }


    /// <summary>
    /// Identifiers run from 2 through 0x13. Each trailing comment names the variant type that
    /// property's value comes back as, which decides how the value must be read.
    /// </summary>
    internal enum SumInfoProperty : uint
    {
        PIDSI_TITLE = 0x00000002,  // VT_LPSTR
        PIDSI_SUBJECT = 0x00000003,   // VT_LPSTR
        PIDSI_AUTHOR = 0x00000004,   // VT_LPSTR
        PIDSI_KEYWORDS = 0x00000005,   // VT_LPSTR
        PIDSI_COMMENTS = 0x00000006,   // VT_LPSTR
        PIDSI_TEMPLATE = 0x00000007,   // VT_LPSTR
        PIDSI_LASTAUTHOR = 0x00000008,   // VT_LPSTR
        PIDSI_REVNUMBER = 0x00000009,   // VT_LPSTR
        PIDSI_EDITTIME = 0x0000000a,   // VT_FILETIME (UTC)
        PIDSI_LASTPRINTED = 0x0000000b,   // VT_FILETIME (UTC)
        PIDSI_CREATE_DTM = 0x0000000c,   // VT_FILETIME (UTC)
        PIDSI_LASTSAVE_DTM = 0x0000000d,   // VT_FILETIME (UTC)
        PIDSI_PAGECOUNT = 0x0000000e,   // VT_I4
        PIDSI_WORDCOUNT = 0x0000000f,    // VT_I4
        PIDSI_CHARCOUNT = 0x00000010,    // VT_I4
        PIDSI_THUMBNAIL = 0x00000011,   // VT_CF
        PIDSI_APPNAME = 0x00000012,   // VT_LPSTR
        PIDSI_SECURITY = 0x00000013,    // VT_I4
    }
}

/*
 * Flags recording which parts of an item were indexed, plus separate error codes.
 */
using Nornenia;
using Nornenia.Archive;
using System;
using System.Security.AccessControl;
using System.Web;

namespace inPoint.Fulltext
{
    [Flags]
    public enum IndexStatus
    {
        NotSet = 0x0,
        Body = 0x1,
        Metadata = 0x2,
        Plugins = 0x4,
        /// <summary>
        /// Full equals Body | Metadata | Plugins (1 + 2 + 4).
        /// </summary>
        Full = 0x7,
        /// <summary>
        /// 0x64 contains the 0x4 bit, so a Plugins flag test also matches these three codes.
        /// </summary>
        KnownIgnoreErrors = 0x64,
        FolderNotFound = 0x65,
        ShareNotFound=0x66
    }
}

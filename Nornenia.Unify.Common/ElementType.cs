using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Kind of a hierarchy element, stored as an int in the element's Type column: the archive root
    /// (BaseKind), sites, areas, folders (folder is the same value as Folder), entries, documents and
    /// the special and mail folders. HierarchyElement.AllowedChildTypes tells which kinds may be
    /// created below which.
    /// </summary>
    [DataContract]
    public enum ElementType
    {
        [EnumMember] BaseKind = 0,
        [EnumMember] Site = 1,
        [EnumMember] Area = 2,
        [EnumMember] Folder = 3,
        folder = 3,
        [EnumMember] Entries = 4,
        [EnumMember] Document = 5,
        [EnumMember] Special = 6,
        [EnumMember] SPECIALFOLDER = 7,
        [EnumMember] MailFolder = 8,
        [EnumMember] ExchangeReportMail = 9,
    }
}

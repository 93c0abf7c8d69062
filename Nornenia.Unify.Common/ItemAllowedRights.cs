using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// The rights of one user or group on an item as the client sees them: one flag per right, folder and
    /// document rights in one value (UnifyWcf.SecurityGetRights/SecuritySetRights map them to and from
    /// Nornenia.Security.FolderRights and DocumentRights).
    /// </summary>
    [Flags]
    [DataContract]
    public enum ItemAllowedRights
    {
        [EnumMember] None = 0,
        // folder rights
        [EnumMember] Browse = 1,
        [EnumMember] Read = 2,
        [EnumMember] Update = 4,
        [EnumMember] CreateFolder = 8,
        [EnumMember] DeleteFolder = 16,
        [EnumMember] Rename = 32,
        [EnumMember] ModifyRights = 64,
        [EnumMember] SetInsertDocumentRights = 128,
        [EnumMember] UpdateDelete = 256,
        [EnumMember] FilingDocument = 512,
        // document rights
        [EnumMember] BrowseDocument = 1024,
        [EnumMember] ReadDocument = 2048,
        [EnumMember] UpdateDocument = 4096,
        [EnumMember] DeleteDocumentPart = 8192,
        [EnumMember] CheckIn = 16384,
        [EnumMember] CheckOut = 32768,
        [EnumMember] Lock = 65536,
        [EnumMember] Unlock = 131072,
        [EnumMember] ModifyDocumentRights = 262144
    }
}

/*
 * Status flags of a hierarchy item, held in a long so that one value can carry up to 64 bits. Each
 * named member after None is a distinct single bit, from bit 0 (Deleted) up to bit 59 (Pending),
 * and members combine with bitwise OR. ItemStatusesExtensions reads four of these bits with
 * HasFlag to fill the old HierarchyItemStatus set.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Status flags of a hierarchy item (element or document), stored as an int in the ItemStatus
    /// column. The flags that the code casts to int or stores in the database use the low 31 bits;
    /// the rest (bits 31 and up) only travel inside the server.
    /// </summary>
    [DataContract]
    [Flags]
    public enum ItemStatuses : long
    {
        /// <summary>
        /// Zero has no bit, so HasFlag(None) is true for every value; test for no status with ==
        /// None.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Deleted = 0x1L,
        [EnumMember] Inactive = 0x2L,
        [EnumMember] CheckedOut = 0x4L,
        [EnumMember] CheckedOutByMe = 0x8L,
        [EnumMember] DeletePending = 0x10L,
        [EnumMember] ShareDeletePending = 0x20L,
        /// <summary>
        /// This is a different bit from ReadOnly (0x40000000000000); only this one yields the old
        /// ReadOnly status.
        /// </summary>
        [EnumMember] IsReadOnly = 0x40L,
        [EnumMember] Shared = 0x80L,
        [EnumMember] ShareReadonly = 0x100L,
        [EnumMember] ShareReadwrite = 0x200L,
        [EnumMember] HasLinks = 0x400L,
        [EnumMember] HasAliases = 0x800L,
        [EnumMember] Commented = 0x1000L,
        [EnumMember] ReminderExist = 0x2000L,
        [EnumMember] Subscribed = 0x4000L,
        [EnumMember] HasMetadata = 0x8000L,
        [EnumMember] IsPublished = 0x10000L,
        /// <summary>
        /// Example: IsApproved | IsPublished is 0x30000, and the old status set built from it holds
        /// both Approved and Publish.
        /// </summary>
        [EnumMember] IsApproved = 0x20000L,
        [EnumMember] IsOffline = 0x40000L,
        [EnumMember] InCloudSync = 0x80000L,
        [EnumMember] Virtual = 0x100000L,
        [EnumMember] NoAccess = 0x200000L,
        [EnumMember] ItemStatusSystemStatusPending = 0x400000L,
        [EnumMember] ItemStatusSystemStatusEditOnlineO14 = 0x800000L,
        [EnumMember] ItemStatusSystemStatusEditOnlineO15 = 0x1000000L,
        [EnumMember] ItemStatusSuspended = 0x2000000L,
        [EnumMember] IsDiscarded = 0x4000000L,
        [EnumMember] IsCheckedIn = 0x8000000L,
        [EnumMember] Modified = 0x10000000L,
        [EnumMember] Exists = 0x20000000L,
        /// <summary>
        /// Bit 30 is the highest flag that still fits a positive int.
        /// </summary>
        [EnumMember] CheckedOutBy = 0x40000000L,
        /// <summary>
        /// Bit 31: an unchecked cast to int turns 0x80000000 into -2147483648, and a checked cast
        /// throws OverflowException.
        /// </summary>
        [EnumMember] CheckedOutOther = 0x80000000L,
        /// <summary>
        /// From here on the bits lie at 32 and above, and an int cast drops them: (int)(Checkout |
        /// CheckedOut) is 4, which is plain CheckedOut.
        /// </summary>
        [EnumMember] Checkout = 0x100000000L,
        [EnumMember] DaChiaSe = 0x200000000L,
        [EnumMember] DangTao = 0x400000000L,
        [EnumMember] DangTheoDoi = 0x800000000L,
        [EnumMember] DaThamGia = 0x1000000000L,
        [EnumMember] DIUnify = 0x2000000000L,
        [EnumMember] HolderOpen = 0x4000000000L,
        [EnumMember] IPAccess = 0x8000000000L,
        [EnumMember] IsDeleted = 0x10000000000L,
        [EnumMember] ISDISTRIBUTE = 0x20000000000L,
        [EnumMember] ISREMINDER = 0x40000000000L,
        [EnumMember] IsSubscibed = 0x80000000000L,
        [EnumMember] IsSubscribed = 0x100000000000L,
        [EnumMember] Link = 0x200000000000L,
        [EnumMember] Linked = 0x400000000000L,
        [EnumMember] Locked = 0x800000000000L,
        [EnumMember] NoRights = 0x1000000000000L,
        [EnumMember] Note = 0x2000000000000L,
        [EnumMember] Notes = 0x4000000000000L,
        [EnumMember] OpenForEditing = 0x8000000000000L,
        [EnumMember] OutOfOffice = 0x10000000000000L,
        [EnumMember] PageOpen = 0x20000000000000L,
        [EnumMember] ReadOnly = 0x40000000000000L,
        [EnumMember] RecordLock = 0x80000000000000L,
        [EnumMember] ReferenceType = 0x100000000000000L,
        [EnumMember] Reminders = 0x200000000000000L,
        [EnumMember] SharedOpen = 0x400000000000000L,
        [EnumMember] Pending = 0x800000000000000L,
    }
}

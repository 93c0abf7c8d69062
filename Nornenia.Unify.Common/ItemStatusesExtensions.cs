using System.Collections.Generic;

namespace Nornenia.Unify.Common
{
    public static partial class ItemStatusesExtensions
    {
        /// <summary>
        /// The old single statuses of an item status: IsApproved gives Approved, IsPublished Publish,
        /// IsDiscarded Discard, IsReadOnly ReadOnly.
        /// </summary>
        public static HashSet<HierarchyItemStatus> GetOldStatusFormNewStatus(this ItemStatuses newStatus)
        {
            var oldStatus = new HashSet<HierarchyItemStatus>();
            if (newStatus.HasFlag(ItemStatuses.IsApproved))
                oldStatus.Add(HierarchyItemStatus.Approved);
            if (newStatus.HasFlag(ItemStatuses.IsPublished))
                oldStatus.Add(HierarchyItemStatus.Publish);
            if (newStatus.HasFlag(ItemStatuses.IsDiscarded))
                oldStatus.Add(HierarchyItemStatus.Discard);
            if (newStatus.HasFlag(ItemStatuses.IsReadOnly))
                oldStatus.Add(HierarchyItemStatus.ReadOnly);
            return oldStatus;
        }
    }
}

using workplace.server.docdeskmodule;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf
    {
        // The delegates that SetServerSettings, GetServerSettings and the share-link look-ups take from the shared DelegateCache instance.
        private sealed partial class DelegateCache
        {
            /// <summary>Log line at the end of SetServerSettings.</summary>
            internal string BuildReminderHeading()
            {
                return "SetServerSettings: settings stored";
            }

            /// <summary>Log line at the start of GetServerSettings.</summary>
            internal string BuildReminderSummary()
            {
                return "GetServerSettings: reading the public server settings";
            }

            /// <summary>The id of a share link.</summary>
            internal int GetLinkId(ElementLink link)
            {
                return link.ID;
            }

            /// <summary>The link id a share-link permission row belongs to.</summary>
            internal int GetPermissionLinkId(ShareLinkPermissionDataRow row)
            {
                return row.LinkId;
            }

            /// <summary>True for a link put on one user's desk (a desk entry, not a share).</summary>
            internal bool HasDeskUser(ElementLink link)
            {
                return link.DeskUserID > 0;
            }

            /// <summary>True for a link assigned to a user's or a group's desk (not a share).</summary>
            internal bool HasDeskUserAssigned(ElementLink link)
            {
                return link.DeskUserID > 0 || link.DeskGroupID > 0;
            }

            /// <summary>True for a link without a url: it cannot be shown.</summary>
            internal bool LinkUrlLacksMarker(ElementLink link)
            {
                return string.IsNullOrEmpty(link.Url);
            }
        }
    }
}

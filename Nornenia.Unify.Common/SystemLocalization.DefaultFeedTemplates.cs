/*
 * Numbers the texts of the activity feed and of its reminder and share notifications. Every member
 * has an explicit value from 1 to 28 with no gap, so a member's number does not depend on where it
 * stands in the list.
 */
namespace Nornenia.Unify.Common
{
    public static partial class SystemLocalization
    {
        /// <summary>
        /// Texts of the area "feedtemplates": the user's activity feed (UnifyWcf feed, reminder and
        /// share notifications). Members ending in _FEED are wrapped as HTML documents by the feed.
        /// </summary>
        public enum DefaultFeedTemplates
        {
            FEED_TITLE = 1,
            FEED_DESCRIPTION = 2,
            DocumentIsCreatedTextTitle = 3,
            DocumentIsCreatedTextBody = 4,
            DocumentIsModifiedTextTitle = 5,
            DocumentIsModifiedTextBody = 6,
            FolderIsCreatedTextTitle = 7,
            FolderIsCreatedTextBody = 8,
            FolderIsModifiedTextTitle = 9,
            FolderIsModifiedTextBody = 10,
            /// <summary>
            /// Reminder and share texts come in title/content pairs, with document before folder
            /// and active before expired.
            /// </summary>
            ACTIVE_REMINDER_DOCUMENT_TITLE = 11,
            ACTIVE_REMINDER_DOCUMENT_CONTENT = 12,
            ACTIVE_REMINDER_FOLDER_TITLE = 13,
            ACTIVE_REMINDER_FOLDER_CONTENT = 14,
            EXPIRED_REMINDER_DOCUMENT_TITLE = 15,
            EXPIRED_REMINDER_DOCUMENT_CONTENT = 16,
            EXPIRED_REMINDER_FOLDER_TITLE = 17,
            EXPIRED_REMINDER_FOLDER_CONTENT = 18,
            ACTIVE_SHARE_DOCUMENT_TITLE = 19,
            ACTIVE_SHARE_DOCUMENT_CONTENT = 20,
            /// <summary>
            /// Only active shares have an UNLIMITED_CONTENT variant beside the plain content;
            /// expired shares have one content text each.
            /// </summary>
            ACTIVE_SHARE_DOCUMENT_UNLIMITED_CONTENT = 21,
            ACTIVE_SHARE_FOLDER_TITLE = 22,
            ACTIVE_SHARE_FOLDER_CONTENT = 23,
            ACTIVE_SHARE_FOLDER_UNLIMITED_CONTENT = 24,
            EXPIRED_SHARE_DOCUMENT_TITLE = 25,
            EXPIRED_SHARE_DOCUMENT_CONTENT = 26,
            EXPIRED_SHARE_FOLDER_TITLE = 27,
            EXPIRED_SHARE_FOLDER_CONTENT = 28,
        }
    }
}

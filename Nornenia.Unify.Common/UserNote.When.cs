using System;

namespace Nornenia.Unify.Common
{
    // UnifyWcf.ItemNotes_Read orders notes and replies by it.
    public partial class UserNote
    {
        /// <summary>When the note was last touched: its modification time, or its posting time if that is later.</summary>
        public DateTime when
        {
            get { return modified_date > posted_date ? modified_date : posted_date; }
        }
    }
}

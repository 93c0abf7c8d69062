using System;

namespace Nornenia.Unify.Common
{
    // Added for the callers in part 014 (UnifyWcf.27.cs ItemNotes_Read orders notes and replies by it; helper unify4).
    public partial class UserNote
    {
        /// <summary>When the note was last touched: its modification time, or its posting time if that is later.</summary>
        public DateTime when
        {
            get { return modified_date > posted_date ? modified_date : posted_date; }
        }
    }
}

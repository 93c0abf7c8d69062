namespace Nornenia.Unify.Common
{
    // Added for part 014 (UnifyWcf.3.cs feed item id).
    public partial class Reminder
    {
        /// <summary>Same as <see cref="ReminderID"/>.</summary>
        public int? Id
        {
            get { return ReminderID; }
            set { ReminderID = value; }
        }

    }
}

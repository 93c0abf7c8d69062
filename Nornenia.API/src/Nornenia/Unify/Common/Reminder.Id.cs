namespace Nornenia.Unify.Common
{
    // The feed item id UnifyWcf reads.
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

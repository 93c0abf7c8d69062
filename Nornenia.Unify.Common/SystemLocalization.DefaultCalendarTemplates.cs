namespace Nornenia.Unify.Common
{
    public static partial class SystemLocalization
    {
        /// <summary>
        /// Texts of the calendar feed (the web API's reminders and hierarchy calendar events, area "WPUnify").
        /// </summary>
        public enum DefaultCalendarTemplates
        {
            ReminderSummary = 101,
            ReminderDescription = 102,
            ReminderLocation = 103,
            CalendarEvent = 104,
            CalendarLocation = 105,
            CalendarDescription = 106,
        }
    }
}

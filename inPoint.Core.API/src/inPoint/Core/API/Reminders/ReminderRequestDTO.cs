// ReSharper disable once CheckNamespace
namespace inPoint.Core.API.Reminders
{
    using System.Diagnostics;

    [DebuggerDisplay(@"ReminderDate: {ReminderDate}, ItemUri: {ItemUri}, RecipientUserId: {RecipientUserId}, RecipientGroupId: {RecipientGroupId}")]
    public class ReminderRequestDTO : ReminderDTO
    {
        public override string ToString()
        {
            // Wraps the base text in the runtime type name and braces, so the result reads like
            // ReminderRequestDTO{...}.
            return GetType().Name + @"{" + base.ToString() + @"}";
        }
    }
}

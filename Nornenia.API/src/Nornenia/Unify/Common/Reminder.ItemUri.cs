using System.Runtime.Serialization;
using Nornenia.API;

namespace Nornenia.Unify.Common
{
    // Reminder (namespace Nornenia.Unify.Common) lives in this assembly, not in Nornenia.Unify.Common's:
    // its ItemURI is a Nornenia.API.ItemURI (014 ReminderManager checks rights on it, 008's
    // RemindersController reads ShortUrl/ShortItemUrl), and Nornenia.API is above Nornenia.Unify.Common.
    // Only 008, 014 and this part use Reminder. Add members in a partial file in THIS folder.
    public partial class Reminder
    {
        /// <summary>The stored <see cref="ItemUri"/> parsed; null when the reminder has none.</summary>
        [IgnoreDataMember]
        public ItemURI ItemURI
        {
            get { return string.IsNullOrEmpty(ItemUri) ? null : new ItemURI(ItemUri); }
        }
    }
}

using System.Runtime.Serialization;
using Nornenia.API;

namespace Nornenia.Unify.Common
{
    // Reminder (namespace Nornenia.Unify.Common) lives in this assembly, not in Nornenia.Unify.Common's:
    // its ItemURI is a Nornenia.API.ItemURI (ReminderManager checks rights on it,
    // RemindersController reads ShortUrl/ShortItemUrl), and Nornenia.API is above Nornenia.Unify.Common.
    // Only inPoint.Core.API, Nornenia.Unify.WCF and Nornenia.API use Reminder. Add members in a partial file here.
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

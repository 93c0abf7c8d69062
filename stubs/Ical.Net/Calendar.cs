// Stand-in for Ical.Net (package not to be had for net48 here): a calendar with its events.
using System.Collections.Generic;
using Ical.Net.CalendarComponents;

namespace Ical.Net
{
    public class Calendar
    {
        public string ProductId { get; set; }
        public string Version { get; set; }
        public List<CalendarEvent> Events { get; } = new List<CalendarEvent>();
    }
}

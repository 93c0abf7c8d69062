// Stand-in for Ical.Net (package not to be had for net48 here): the event (VEVENT) properties the API sets.
using System;
using Ical.Net.DataTypes;

namespace Ical.Net.CalendarComponents
{
    public class CalendarEvent
    {
        public string Uid { get; set; }
        public Uri Url { get; set; }
        public Organizer Organizer { get; set; }
        public int Priority { get; set; }
        public string Transparency { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public CalDateTime DtStamp { get; set; }
        public CalDateTime Start { get; set; }
        public CalDateTime End { get; set; }
    }
}

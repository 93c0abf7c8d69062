// Stand-in for Ical.Net (package not to be had for net48 here): date-time and organizer values.
using System;

namespace Ical.Net.DataTypes
{
    public class CalDateTime
    {
        public CalDateTime(DateTime value)
        {
            Value = value;
        }

        public DateTime Value { get; }
    }

    public class Organizer
    {
        public string CommonName { get; set; }
        public Uri Value { get; set; }
    }
}

// Stand-in for Ical.Net (package not to be had for net48 here): writes a calendar as iCalendar text (RFC 5545).
using System;
using System.Globalization;
using System.Text;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace Ical.Net.Serialization
{
    public class CalendarSerializer
    {
        public string SerializeToString(Calendar calendar)
        {
            var sb = new StringBuilder();
            Line(sb, "BEGIN:VCALENDAR");
            Line(sb, "PRODID:" + Escape(calendar.ProductId));
            Line(sb, "VERSION:" + calendar.Version);
            foreach (CalendarEvent ev in calendar.Events)
            {
                Line(sb, "BEGIN:VEVENT");
                Property(sb, "UID", Escape(ev.Uid));
                Property(sb, "URL", ev.Url?.ToString());
                if (ev.Organizer != null)
                    Property(sb, "ORGANIZER" + (ev.Organizer.CommonName == null ? "" : ";CN=\"" + ev.Organizer.CommonName.Replace("\"", "'") + "\""),
                        ev.Organizer.Value?.ToString() ?? "");
                if (ev.Priority != 0)
                    Property(sb, "PRIORITY", ev.Priority.ToString(CultureInfo.InvariantCulture));
                Property(sb, "TRANSP", ev.Transparency);
                Property(sb, "DTSTAMP", Format(ev.DtStamp));
                Property(sb, "DTSTART", Format(ev.Start));
                Property(sb, "DTEND", Format(ev.End));
                Property(sb, "SUMMARY", Escape(ev.Summary));
                Property(sb, "LOCATION", Escape(ev.Location));
                Property(sb, "DESCRIPTION", Escape(ev.Description));
                Line(sb, "END:VEVENT");
            }
            Line(sb, "END:VCALENDAR");
            return sb.ToString();
        }

        private static string Format(CalDateTime value)
        {
            // This stub writes every time in the same floating form, without a trailing Z or a
            // TZID, whatever the DateTime kind. Ical.Net instead marks a UTC CalDateTime with a Z
            // suffix.
            return value?.Value.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
        }

        private static string Escape(string text)
        {
            return text?.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        private static void Property(StringBuilder sb, string name, string value)
        {
            if (value != null)
                Line(sb, name + ":" + value);
        }

        /// <summary>Content lines end with CRLF and are folded after 75 octets.</summary>
        private static void Line(StringBuilder sb, string line)
        {
            while (Encoding.UTF8.GetByteCount(line) > 75)
            {
                int cut = 75;
                while (Encoding.UTF8.GetByteCount(line.Substring(0, cut)) > 75)
                    cut--;
                sb.Append(line, 0, cut).Append("\r\n ");
                line = line.Substring(cut);
            }
            sb.Append(line).Append("\r\n");
        }
    }
}

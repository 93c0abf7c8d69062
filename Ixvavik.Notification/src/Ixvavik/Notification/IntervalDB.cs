/*
 * Holds a delivery schedule made of weekdays and times of day. Both are entered as text and parsed
 * into lists as soon as the text properties are set. From these lists it computes the next
 * delivery moment after the current local time. An Id of -1 skips parsing and scheduling. As a
 * data contract, it serializes the raw strings, the parsed lists and the computed moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ixvavik.Notification
{
    [DataContract]
    public class IntervalDB
    {
        public IntervalDB()
        {

        }

        /// <summary>
        /// Id and Name are assigned before the hour and day strings because both setters read Id to
        /// decide whether to parse, and they use Name in their error messages. An Id of -1 leaves
        /// Days, Hours and NextDelivery unset.
        /// </summary>
        public IntervalDB(int id, string name, string description, string days, string hours)
        {
            Id = id;
            Name = name;
            Description = description;
            SHours = hours;
            SDays = days;

            if (Id != -1)
                CalculateNextDelivery();
        }

        #region Props

        [DataMember]
        public Int32 Id { get; set; }
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String Description { get; set; }

        private String _SDays;
        [DataMember]
        public String SDays
        {
            get
            {
                return _SDays;
            }
            // Every assignment reparses the text and replaces Days, so the list follows the latest
            // string. An empty or malformed value throws ApplicationException unless Id is -1.
            set
            {
                _SDays = value;
                getDays(_SDays);
            }
        }
        [DataMember]
        public List<DayOfWeek> Days { get; set; }

        private String _SHours;
        [DataMember]
        public String SHours
        {
            get
            {
                return _SHours;
            }
            set
            {
                _SHours = value;
                GetHours(_SHours);
            }
        }
        [DataMember]
        public List<TimeSpan> Hours { get; set; }

        [DataMember]
        public DateTime NextDelivery { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Walks the listed days in ascending order from today to Saturday, and for each day the
        /// times in ascending order, keeping the first moment not already past. Because both lists
        /// are sorted, that first match is the earliest. Example: on Tuesday at 15:00 with Days
        /// {2,4} and Hours {09:00,14:00}, both Tuesday times are past, so the result is Thursday
        /// 09:00, two days ahead. Weekdays before today are reached only through the fallback
        /// below.
        /// </summary>
        public void CalculateNextDelivery()
        {
            NextDelivery = DateTime.MinValue;
            DateTime now = DateTime.Now;
            foreach (DayOfWeek d in Days.OrderBy(x => x))
            {
                if (d >= now.DayOfWeek)
                {
                    int days = d - now.DayOfWeek;
                    foreach (TimeSpan t in Hours.OrderBy(x => x))
                    {
                        DateTime next = new DateTime(now.Year, now.Month, now.Day,
                            t.Hours, t.Minutes, t.Seconds).AddDays(days);
                        if (next < now)
                            continue;
                        NextDelivery = next;
                        break;
                    }
                    if (NextDelivery != DateTime.MinValue)
                        break;
                }
            }
            // Nothing left this week: use the earliest listed day and hour in the following week.
            // Days and Hours must be non-empty here.
            if (NextDelivery == DateTime.MinValue)
            {
                DayOfWeek day = Days.Min();
                TimeSpan time = Hours.Min();

                System.DayOfWeek START_OF_WEEK = System.DayOfWeek.Sunday;
                // offset counts the days to the coming Sunday, and adding the weekday number moves
                // on to that day. Example: on Wednesday (3) with earliest day Monday (1), offset
                // is 4 and days is 5, which lands on next Monday; on Tuesday with only Tuesday
                // listed, 5 + 2 gives 7, one week ahead.
                int offset = ((int)START_OF_WEEK) + (7 - (int)now.DayOfWeek);
                int days = offset + (int)day;

                NextDelivery = new DateTime(now.Year, now.Month, now.Day, time.Hours, time.Minutes, time.Seconds).AddDays(days);
            }
            Factory.log.DebugFormat("Calculated next delivery for interval {0} : {1}", Name, NextDelivery.ToString());
        }
        /// <summary>
        /// Set Days
        /// </summary>
        /// <param name="sDays">(0,1,2,3) or "1-3"</param>
        private void getDays(String sDays)
        {
            // Accepts single weekday digits and inclusive ranges. They are split on semicolons
            // when any semicolon is present and on commas otherwise, so mixing both separators
            // leaves a token that fails the digit check and throws. Example: "1-3;5" yields
            // Monday, Tuesday, Wednesday and Friday. Duplicates are kept.
            if (Id == -1)
                return;
            if (string.IsNullOrEmpty(sDays))
                throw new ApplicationException(String.Format("Error in interval {0} : Dates can not be empty", Name));
            Days = new List<DayOfWeek>();
            Char sep = ',';
            if (sDays.Contains(';'))
                sep = ';';
            foreach (String d in sDays.Split(sep).ToList())
            {
                String day = d.Trim();
                if (day.Contains('-'))
                {
                    String[] days = day.Split('-');
                    String d1 = days[0].Trim();
                    String d2 = days[1].Trim();

                    if (!isDigit(d1) || !isDigit(d2))
                        throw new ApplicationException(String.Format("Error in interval {0} : The format of the dates must be 'n - n'", Name, day));
                    int dd1 = Convert.ToInt32(d1);
                    int dd2 = Convert.ToInt32(d2);
                    // A reversed range such as "5-2" throws instead of wrapping past Saturday,
                    // while "3-3" gives just Wednesday.
                    if (dd1 > dd2)
                        throw new ApplicationException(String.Format("Error in interval {2} : Initial date : {0} shod be less that end date: {1}", dd1, dd2, Name));
                    for (int i = dd1; i <= dd2; i++)
                        Days.Add((DayOfWeek)Convert.ToInt32(i));

                }
                else
                {
                    if (!isDigit(day))
                        throw new ApplicationException(String.Format("Error in interval {0} : The format of the dates must be 'n - n'", Name, day));
                    Days.Add((DayOfWeek)Convert.ToInt32(day));
                }
            }
        }
        /// <summary>
        /// Set Hours
        /// </summary>
        /// <param name="sHours">HH:mm,HH:mm or HH:mm - HH:mm</param>
        private void GetHours(String sHours)
        {
            if (Id == -1)
                return;
            if (string.IsNullOrEmpty(sHours))
                throw new ApplicationException(String.Format("Error in interval {0} : Hours can not be empty", Name));
            Hours = new List<TimeSpan>();

            Char sep = ',';
            if (sHours.Contains(';'))
                sep = ';';
            foreach (String d in sHours.Split(sep).ToList())
            {
                String hour = d.Trim();
                // A range steps one hour at a time from the start hour to the end hour inclusive,
                // reusing the start minutes and ignoring the end minutes. Example: "08:30 - 11:00"
                // yields 08:30, 09:30, 10:30 and 11:30. The start hour must be strictly below the
                // end hour, so "09:00-09:45" throws.
                if (hour.Contains('-'))
                {
                    String[] hours = hour.Split('-');
                    String h1 = hours[0].Trim();
                    String h2 = hours[1].Trim();

                    if (!isTime(h1) || !isTime(h2))
                        throw new ApplicationException(String.Format("Error in interval {0} : The time format in '{1}' is wrong. Time format must be HH:mm", Name, hour));
                    int hh1 = Convert.ToInt32(h1.Split(':')[0]);
                    int hh2 = Convert.ToInt32(h2.Split(':')[0]);
                    int mm = Convert.ToInt32(h1.Split(':')[1]);

                    if (hh1 >= hh2)
                        throw new ApplicationException(String.Format("Error in interval {2} : Initial time : {0} shod be less that end time: {1}", hh1, hh2, Name));

                    for (int i = hh1; i <= hh2; i++)
                        Hours.Add(new TimeSpan(i, mm, 0));
                }
                else
                {
                    if (!isTime(hour))
                        throw new ApplicationException(String.Format("Error in interval {0} : The time format in '{1}' is wrong. Time format must be HH:mm", Name, hour));

                    String[] hours = hour.Split(':');
                    Hours.Add(new TimeSpan(Convert.ToInt32(hours[0]), Convert.ToInt32(hours[1]), 0));
                }
            }
        }
        private bool isDigit(String day)
        {
            // Only one character from 0 to 6 passes, matching DayOfWeek Sunday to Saturday; "7" or
            // "01" fail.
            Regex reg = new Regex(@"^[0-6]$");
            return reg.IsMatch(day);
        }
        private bool isTime(String day)
        {
            // Requires two hour digits from 00 to 23 and two minute digits, so "8:30" and "24:00"
            // are rejected.
            Regex reg = new Regex(@"^([0-1][0-9]|[2][0-3]):([0-5][0-9])$");
            return reg.IsMatch(day);
        }

        #endregion
    }
}

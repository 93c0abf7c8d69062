using System;

namespace inPoint.Core.API.Calendar
{
    /// <summary>
    /// Calendar dates are compared as tokens store them (UTC, whole seconds; see
    /// workplace.server.Controllers.Workplace.DateTimeHelper).
    /// </summary>
    public static partial class CalendarDateHelper
    {
        public static DateTime Normalize(DateTime value) => workplace.server.Controllers.Workplace.DateTimeHelper.Normalize(value);

        public static DateTime? Normalize(DateTime? value) => workplace.server.Controllers.Workplace.DateTimeHelper.Normalize(value);
    }
}

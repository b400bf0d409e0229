using System;

namespace TraceApp.Business.Common.Shared
{
    public static class DateHelper
    {
        /// <summary>
        /// Marks a date read back from SQLite (stored as ticks, Kind lost) as UTC, which is how it
        /// was written; the ticks are left as they are.
        /// </summary>
        public static DateTime SpecifyUTC(DateTime date)
        {
            return DateTime.SpecifyKind(date, DateTimeKind.Utc);
        }
    }
}

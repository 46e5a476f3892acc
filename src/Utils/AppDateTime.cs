/*
 * Static helpers that format date-time strings, parse them back, and measure spans against
 * DateTime.Now in local time. No format provider is passed, so parsing and formatting follow the
 * current culture. The span helpers catch FormatException and return a neutral value (0 or
 * "00:00:00"). The other parse helpers let parse errors reach the caller.
 */
using System;

namespace Syrovex.Utils
{
    public static class AppDateTime
    {

        public static string GetCurrentDateTimeString(string format)
        {
            string dateTimeString = DateTime.Now.ToString(format);
            return dateTimeString;
        }

        public static string GetCurrentDateTimeString(DateTime dateTime, string formate)
        {
            string dateTimeString = dateTime.ToString(formate);
            return dateTimeString;
        }

        /// <summary>
        /// Null or empty input gives the literal "nil" instead of throwing; any other text is
        /// parsed and re-formatted, so an unparsable string throws FormatException.
        /// </summary>
        public static string GetFormatedDateTimeString(string dateTimeString, string formate)
        {
            if (string.IsNullOrEmpty(dateTimeString))
                return "nil";
            else
            {
                DateTime dateTime = DateTime.Parse(dateTimeString);
                string toReturnString = dateTime.ToString(formate);
                return toReturnString;
            }
        }

        /// <summary>
        /// Null or empty input falls back to the current local time; other text must be accepted by
        /// DateTime.Parse or it throws.
        /// </summary>
        public static DateTime GetFormatedDateTime(string dateTimeString, string formate)
        {
            if (string.IsNullOrEmpty(dateTimeString))
                return DateTime.Now;
            else
            {
                DateTime dateTime = DateTime.Parse(dateTimeString);
                return dateTime;
            }
        }

        /// <summary>
        /// The count is negated before AddHours, so 3 at 10:00:00 gives 07:00:00 on the same day.
        /// </summary>
        public static string GetLessDateTimeFromCurrent(int hours)
        {
            DateTime currentTime = DateTime.Now;
            DateTime lessDateTime = currentTime.AddHours(-hours);
            String formattedDate = GetCurrentDateTimeString(lessDateTime, "yyyy-MM-dd HH:mm:ss");
            return formattedDate;
        }

        /// <summary>
        /// AddDays receives the count unchanged, so -2 gives the date two days before today and 2
        /// gives two days ahead.
        /// </summary>
        public static string GetLessDayDateTimeFromCurrent(int days)
        {
            DateTime currentTime = DateTime.Now;
            DateTime lessDateTime = currentTime.AddDays(days);
            String formattedDate = GetCurrentDateTimeString(lessDateTime, "yyyy-MM-dd");
            return formattedDate;
        }

        /// <summary>
        /// Both bounds are inclusive, and a bound given as a bare date means midnight, so such a
        /// "to" value ends the range at the start of that day.
        /// </summary>
        public static bool IsCurrentDateInRange(string from, string to)
        {
            bool isInRange = false;
            DateTime validFrom = DateTime.Parse(from);
            DateTime validTo = DateTime.Parse(to);
            DateTime currentDate = DateTime.Now;
            if (currentDate.CompareTo(validFrom) >= 0 && currentDate.CompareTo(validTo) <= 0)
                isInRange = true;
            return isInRange;
        }

        /// <summary>
        /// The cast truncates toward zero, so 90.9 minutes returns 90 and a future time gives a
        /// negative count; null, empty or mismatched text returns 0.
        /// </summary>
        public static int GetDateTimeMinutesDifferenceFromCurrent(String old)
        {
            try
            {
                if (!string.IsNullOrEmpty(old))
                {
                    DateTime currentDate = DateTime.Now;
                    DateTime previousDate = DateTime.ParseExact(old, "dd/MM/yy @ HH:mm:ss", null);

                    var diff = (currentDate - previousDate).TotalMinutes;
                    return (int)diff;
                }
            }
            catch (FormatException)
            {
            }
            return 0;
        }

        /// <summary>
        /// Only the Hours, Minutes and Seconds components are formatted, so whole days are dropped:
        /// a 26-hour gap renders as 02:00:00.
        /// </summary>
        public static string GetDateTimeDifference(string startTime, string endTime)
        {
            string timeDifferenceInString = "00:00:00";
            try
            {
                if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
                {
                    DateTime fromDate = DateTime.ParseExact(startTime, "yyyy-MM-dd HH:mm:ss", null);
                    DateTime toDate = DateTime.ParseExact(endTime, "yyyy-MM-dd HH:mm:ss", null);
                    var tStartTime = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, fromDate.Hour, fromDate.Minute, fromDate.Second);

                    var tEndDate = new DateTime(toDate.Year, toDate.Month, toDate.Day, toDate.Hour, toDate.Minute, toDate.Second);

                    var differenceInTime = tEndDate - tStartTime;
                    var hours = differenceInTime.Hours;
                    var minutes = differenceInTime.Minutes;
                    var seconds = differenceInTime.Seconds;
                    timeDifferenceInString = String.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
                    return timeDifferenceInString;
                }
            }
            catch (FormatException)
            {
            }
            return timeDifferenceInString;
        }

        /// <summary>
        /// TimeSpan.Days counts whole days only, so a start 1 day 23 hours back returns 1, and
        /// empty or unparsable input returns 0.
        /// </summary>
        public static int GetDateTimeDifferenceInDaysFromCurrent(String startTime, string formate)
        {
            int days = 0;
            try
            {
                if (!string.IsNullOrEmpty(startTime))
                {
                    DateTime fromDate = DateTime.ParseExact(startTime, formate, null);
                    var currentDate = DateTime.Now;

                    days = (currentDate - fromDate).Days;
                }
            }
            catch (FormatException)
            {
            }
            return days;
        }
    }


}

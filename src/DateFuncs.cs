/*
 * Adds an interval written as a count followed by one unit letter, such as "3m" or "10d", to a
 * date without business-day adjustment.
 */
using QLNet;
using System;

namespace RenroBex
{
    public class DateFuncs
    {
        public static DateTime AddIntervalToDate(DateTime d, string interval)
        {
            Date inputDate = new Date(d);

            int intervalNumber = Convert.ToInt32(interval.Substring(0, interval.Length - 1));
            // Letters are case-sensitive, and anything other than d, w or y means months, so "2Y"
            // adds two months; a non-numeric count makes Convert.ToInt32 throw.
            TimeUnit timeUnits = TimeUnit.Months;
            if (interval.Substring(interval.Length - 1) == "d") timeUnits = TimeUnit.Days;
            if (interval.Substring(interval.Length - 1) == "w") timeUnits = TimeUnit.Weeks;
            if (interval.Substring(interval.Length - 1) == "m") timeUnits = TimeUnit.Months;
            if (interval.Substring(interval.Length - 1) == "y") timeUnits = TimeUnit.Years;

            Date outputDate = Date.advance(d, intervalNumber, timeUnits);
            return outputDate;
        }

    }
}

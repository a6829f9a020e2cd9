/*
 * Turns short text codes into QLNet market conventions: tenors such as "3M" become a Period, and
 * names or abbreviations become a holiday calendar, day counter, business-day convention or coupon
 * frequency. Each parser lower-cases its input before matching, so matching ignores case. Any
 * unknown code raises a plain System.Exception rather than returning a default. The methods share
 * no state and can be called in any order.
 */
using QLNet;
using System;

namespace RenroBex
{
    public static class BasicDateTimeWrappers
    {
        /// <summary>
        /// Treats the last character as the unit and everything before it as the count, which is
        /// also returned through num. For "18M", num is 18 and the result is 18 months.
        /// Convert.ToInt32 throws when the prefix is not an integer, and an empty string makes
        /// Substring fail.
        /// </summary>
        public static  Period PeriodFromInterval(string interval, out int num)
        {

            //split the period between unit and number of units
            int len = interval.Length;
            
            num = Convert.ToInt32(interval.Substring(0, len - 1));
            string unit = interval.Substring(len - 1);
            string unitlow = unit.ToLower();

            if (unitlow == "m" || unitlow == "M")
                return new Period(num, TimeUnit.Months);
            else if (unitlow == "w" || unitlow == "W")
                return new Period(num, TimeUnit.Weeks);
            else if (unitlow == "y" || unitlow == "Y")
                return new Period(num, TimeUnit.Years);
            else if (unitlow == "d" || unitlow == "D")
                return new Period(num, TimeUnit.Days);
            else
            {
                throw new System.Exception("Invalid interval passed");
            }
        }

        public static Calendar ParseCalendarFronString(string holidayCalendar)
        {

            string calendarLow = holidayCalendar.ToLower();
     
            // Full names must be written without spaces, e.g. "hongkong"; "hong kong" falls
            // through to the exception.
            if (calendarLow == "hk" || calendarLow == "hongkong")
                return new HongKong();
            else if (calendarLow == "sa" || calendarLow == "saudiarabia")
                return new SaudiArabia();
            else if (calendarLow == "us" || calendarLow == "unitedstates")
                return new UnitedStates();
            else
            {
                throw new System.Exception("Invalid Code for Calendar initialization");
            }
        }
        public static DayCounter ParseDayCountFronString(string daycountconv)
        {
            string daycountconvLow = daycountconv.ToLower();

            if (daycountconvLow == "act360" || daycountconvLow == "actual360")
                return new Actual360();
            else if (daycountconvLow == "act365" || daycountconvLow == "actual365")
                return new Actual365Fixed();
            else if (daycountconvLow == "thirty/360" || daycountconvLow == "30/360" ||
                daycountconvLow == "30e/360")
                return new Thirty360(Thirty360.Thirty360Convention.BondBasis);
            else if (daycountconvLow == "act/act")
                return new ActualActual();
            else
            {
                throw new System.Exception("Invalid Code for DayCount initialization");
            }
        }

        public static BusinessDayConvention BusinessDayConv(string bdconv)
        {

            string bdconvLow = bdconv.ToLower();
            // Only these three conventions are recognised; any other code, such as unadjusted,
            // reaches the exception.
            if (bdconvLow == "modfol" || bdconvLow == "modifiedfollowing")
                return BusinessDayConvention.ModifiedFollowing;
            else if (bdconvLow == "foll" || bdconvLow == "following")
                return BusinessDayConvention.Following;
            else if (bdconvLow == "prec" || bdconvLow == "preceding")
                return BusinessDayConvention.Preceding;
            else
            {
                throw new System.Exception("Invalid Code for BusinessDay Convention initialization");
            }
        }

        public static Frequency ParseFrequency(string freq)
        {
            string freqLow = freq.ToLower();
            if (freqLow == "annual" || freqLow == "annually")
                return Frequency.Annual;
            else if (freqLow == "semi" || freqLow == "semiannually" || freqLow == "semiannual") 
                return Frequency.Semiannual;
            else if (freqLow == "quarterly" || freqLow == "quarter")
                return Frequency.Quarterly;
            else if (freqLow == "daily")
                return Frequency.Daily;
            else
            {
                throw new System.Exception("Invalid Code for Frequencyinitialization");
            }
        }
    }
}

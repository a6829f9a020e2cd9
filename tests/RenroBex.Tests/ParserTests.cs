/*
 * Checks the text parsers that turn interval, calendar, day-count, business-day-convention and
 * frequency strings into QLNet values. Each test feeds several spellings, mixing case, short forms
 * and full words, then one string the parser must reject by throwing.
 */
using System;
using QLNet;
using Xunit;

namespace RenroBex.Tests
{
    /// <summary>The text parsers that the curve, swap and bond jobs rest on, each with a value it rejects.</summary>
    public class ParserTests
    {
        [Fact]
        public void Interval()
        {
            // The out value holds the count read from the interval text, so "3M" gives 3 beside
            // the three-month Period; only that first call's count is checked.
            int n;
            Assert.Equal(new Period(3, TimeUnit.Months), BasicDateTimeWrappers.PeriodFromInterval("3M", out n));
            Assert.Equal(3, n);
            Assert.Equal(new Period(2, TimeUnit.Weeks), BasicDateTimeWrappers.PeriodFromInterval("2w", out n));
            Assert.Equal(new Period(10, TimeUnit.Years), BasicDateTimeWrappers.PeriodFromInterval("10Y", out n));
            Assert.Equal(new Period(5, TimeUnit.Days), BasicDateTimeWrappers.PeriodFromInterval("5d", out n));
            // xUnit's Assert.Throws<Exception> passes only when the thrown type is exactly
            // Exception, not a subclass, so every rejection case here pins the parser to throwing
            // that plain type.
            Assert.Throws<Exception>(() => BasicDateTimeWrappers.PeriodFromInterval("3q", out n));
        }

        [Fact]
        public void Calendar()
        {
            // Short codes and full names both parse and case does not matter, as "us" shows.
            Assert.IsType<HongKong>(BasicDateTimeWrappers.ParseCalendarFronString("HK"));
            Assert.IsType<SaudiArabia>(BasicDateTimeWrappers.ParseCalendarFronString("SaudiArabia"));
            Assert.IsType<UnitedStates>(BasicDateTimeWrappers.ParseCalendarFronString("us"));
            Assert.Throws<Exception>(() => BasicDateTimeWrappers.ParseCalendarFronString("uk"));
        }

        [Fact]
        public void Day_count()
        {
            // Under 30/360 this span is 2 months of 30 days plus 31 − 15 = 16 days, giving the 76
            // asserted below.
            Date start = new Date(15, Month.January, 2020), end = new Date(31, Month.March, 2020);
            Assert.IsType<Actual360>(BasicDateTimeWrappers.ParseDayCountFronString("Act360"));
            Assert.IsType<Actual365Fixed>(BasicDateTimeWrappers.ParseDayCountFronString("actual365"));
            Assert.IsType<ActualActual>(BasicDateTimeWrappers.ParseDayCountFronString("act/act"));
            // 30/360 Bond Basis keeps the 31st of the end month when the start is before the 30th.
            Assert.Equal(76, BasicDateTimeWrappers.ParseDayCountFronString("30/360").dayCount(start, end));
            Assert.Throws<Exception>(() => BasicDateTimeWrappers.ParseDayCountFronString("act/364"));
        }

        [Fact]
        public void Business_day_convention()
        {
            // Short forms such as ModFol and PREC map as well as whole lowercase words, while
            // "unadjusted" must throw.
            Assert.Equal(BusinessDayConvention.ModifiedFollowing, BasicDateTimeWrappers.BusinessDayConv("ModFol"));
            Assert.Equal(BusinessDayConvention.Following, BasicDateTimeWrappers.BusinessDayConv("following"));
            Assert.Equal(BusinessDayConvention.Preceding, BasicDateTimeWrappers.BusinessDayConv("PREC"));
            Assert.Throws<Exception>(() => BasicDateTimeWrappers.BusinessDayConv("unadjusted"));
        }

        [Fact]
        public void Frequency_text()
        {
            // Adverb forms and stems both map, as "Annually" and "semi" show, while "monthly" must
            // throw.
            Assert.Equal(Frequency.Annual, BasicDateTimeWrappers.ParseFrequency("Annually"));
            Assert.Equal(Frequency.Semiannual, BasicDateTimeWrappers.ParseFrequency("semi"));
            Assert.Equal(Frequency.Quarterly, BasicDateTimeWrappers.ParseFrequency("Quarter"));
            Assert.Equal(Frequency.Daily, BasicDateTimeWrappers.ParseFrequency("daily"));
            Assert.Throws<Exception>(() => BasicDateTimeWrappers.ParseFrequency("monthly"));
        }
    }
}

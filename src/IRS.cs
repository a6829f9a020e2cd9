/*
 * Holds two parallel sets of notional, start, roll and end dates, multiplier, spread, business-day
 * convention and frequency, suffixed 1 and 2. Every member is a public auto-property with no
 * methods or checks, so each one keeps its type's default until it is set.
 */
using System;
using QLNet;

namespace RenroBex
{
    public class IRS
    {

        public double notional1 { set; get; }
        public double notional2 { set; get; }
        public DateTime startDate1 { set; get; }
        public DateTime startDate2 { set; get; }
        public DateTime rollDate1 { set; get; }
        public DateTime rolltDate2 { set; get; }
        public DateTime endDate1 { set; get; }
        public DateTime endDate2 { set; get; }
        public double mutiplier1 { set; get; }
        public double multiplier2 { set; get; }
        public double spread1 { set; get; }
        public double spread2 { set; get; }
        public BusinessDayConvention bdconv1 { set; get; }
        public BusinessDayConvention bdconv2 { set; get; }
        public Frequency freq1 { set; get; }
        public Frequency freq2 { set; get; }
    }
}

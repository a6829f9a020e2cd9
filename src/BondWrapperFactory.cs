/*
 * Exposes bond analytics as ExcelDna worksheet functions built on QLNet. Most functions follow one
 * path: read the static terms for an ISIN from a tab-separated file and the day's price from a
 * dated price file, set QLNet's global evaluation date, load an OIS discount curve for the bond's
 * currency, and build a fixed-rate bond on a NullCalendar schedule. From that bond they derive a
 * z-spread, a duration or convexity at a solved yield, or a price change under a shifted curve or
 * spread. The evaluation date lives in QLNet's shared Settings, so each function that builds a
 * FixedRateBond sets it before doing so. Integer dates are serial day numbers, the same numbers
 * DateTime.ToOADate produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QLNet;
using ExcelDna.Integration;
using System.IO;

namespace RenroBex
{
    /// <summary>
    /// Holds only static members and no fields; the state its methods share is QLNet's global
    /// evaluation date and the files they read.
    /// </summary>
    public class BondWrapperFactory
    {
        #region Bond test wrappers

        /// <summary>
        /// Bootstraps a discount curve anchored at settleDate from parallel arrays of dates and
        /// quotes, interpolating discount factors with a cubic. The loop runs over the length of
        /// discountfactors, so dates must be at least as long. With dates {settleDate, settleDate +
        /// 365} and factors {1.0, 0.97}, only the second pair becomes a helper.
        /// </summary>
        public static Handle<YieldTermStructure> CreateZcTermstructure(int settleDate, double[] dates, double[] discountfactors)
        {
            Date todaysDate = new Date(settleDate);
            List<RateHelper> instruments = new List<RateHelper>();

            for (int i = 0; i < discountfactors.GetLength(0); i++)
            {
                // Only points maturing after the curve's reference date become instruments;
                // earlier or equal dates are skipped.
                if (dates[i] <= settleDate)
                    continue;

                Handle<Quote> r = new Handle<Quote>(new SimpleQuote(discountfactors[i]));
                Date matDate = new Date((int)dates[i]);

                // Frequency.Once with a fixed end date gives a single period from settleDate to
                // the maturity, so each helper is one zero-coupon payment; NullCalendar and
                // Unadjusted leave both dates unmoved.
                Schedule sch = new Schedule(todaysDate, matDate, new Period(Frequency.Once), new NullCalendar(), BusinessDayConvention.Unadjusted, BusinessDayConvention.Unadjusted, DateGeneration.Rule.Backward, true, null, null);
                List<double> coupons = new List<double> { 0.0 };
                // Zero settlement days and settleDate as issue date tie each helper to the curve's
                // reference date; face and redemption are both 1.0, and the quote taken from
                // discountfactors serves as the helper's price.
                FixedRateBondHelper dfhelper = new FixedRateBondHelper(r, 0, 1.0, sch, coupons, new ActualActual(), BusinessDayConvention.Unadjusted, 1.0, todaysDate);

                instruments.Add(dfhelper);
            }
            // The curve uses the same ActualActual day count as the helpers, so time fractions
            // match between instruments and curve.
            YieldTermStructure zcstructure = new PiecewiseYieldCurve<Discount, Cubic>(todaysDate, instruments, new ActualActual());

            return new Handle<YieldTermStructure>(zcstructure);
        }

        /// <summary>
        /// Scans the price file for the given date and returns the second tab-separated field of
        /// the first row whose first field equals isin. The ddMMMyyyy format makes the month part
        /// an abbreviated month name from the current culture. A missing file makes the
        /// StreamReader constructor throw; no matching row ends in ArgumentException.
        /// </summary>
        [ExcelFunction(Description = "reads bond prices for specific date from pricing library")]
        public static double LoadBondPrice(string isin, Date date)
        {
            string folder = @"c:\temp\PricingData\Rates\";
            string name = "BondPrices_" + date.ToString("ddMMMyyyy") + ".txt";
            string path = folder + name;

            using (StreamReader reader = new StreamReader(path))
            {
                while(!reader.EndOfStream)
                { 
                    string line = reader.ReadLine();
                    var item = line.Split('\t');
                    if (item[0] == isin)
                        return Convert.ToDouble(item[1]);
                }
            }
            throw new System.ArgumentException("Bond Price with Isin not found" + isin);
        }

        /// <summary>
        /// Reads the static terms for isin from BondStaticData.txt, whose tab-separated columns are
        /// ISIN, issue date, maturity, frequency, coupon, business-day convention and currency, in
        /// that order. Only the first matching row is used; if none matches, ArgumentException is
        /// thrown before any out parameter is assigned.
        /// </summary>
        [ExcelFunction(Description = "reads bond coupon, ccy, maturity, frequency, bdc for specific isin from pricing library")]
        public static void LoadBondPricingDetails(string isin, out int maturity, out double coupon, out Frequency frequency, out string businessdayconvention, out int issuedate, out string ccy)
        {
            string folder = @"c:\temp\PricingData\Rates\";
            string name = "BondStaticData.txt";
            string path = folder + name;

            using (StreamReader reader = new StreamReader(path))
            {
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    var item = line.Split('\t');
                    if (item[0] == isin)
                    {
                        // Dates are parsed with Convert.ToDateTime and truncated to whole serial
                        // days, dropping any time of day; these integers later feed QLNet's Date
                        // constructor.
                        issuedate = (int)Convert.ToDateTime(item[1]).ToOADate();
                        maturity = (int)Convert.ToDateTime(item[2]).ToOADate();
                        frequency = BasicDateTimeWrappers.ParseFrequency(Convert.ToString(item[3]));
                        // The coupon is later passed as the single fixed rate for every period, so
                        // it must be a decimal rate such as 0.025, not 2.5.
                        coupon = Convert.ToDouble(item[4]);
                        // The convention stays a string here; callers turn it into
                        // BusinessDayConvention by enum name.
                        businessdayconvention = Convert.ToString(item[5]);
                        ccy = Convert.ToString(item[6]);
                        return;
                    }
                }
                throw new System.ArgumentException("Bond Static data with Isin not found" + isin);
            }
        }


        /// <summary>
        /// Solves the continuously compounded z-spread over the OIS curve that reprices the bond to
        /// the file price, or, when dumpinternalcashflows is true, returns a table of coupon
        /// periods instead. The file price is treated as dirty: accrued at settlement is subtracted
        /// first, so 101.25 with 0.75 accrued gives a clean price of 100.50.
        /// </summary>
        [ExcelFunction(Description = "calculates Bond ZSpread for read-in Bond static and marketdata given valuationDate")]
        public static object GetBondSpreadFromMktdata(int valuationDate, double notional, string isin, bool dumpinternalcashflows = false)
        {
            Date evaluationDate = new Date(valuationDate);

            int maturity;
            double coupon;
            Frequency frequency;
            string businessdayconvention;
            int issuedate;
            string ccy;
            LoadBondPricingDetails(isin, out maturity, out coupon, out frequency, out businessdayconvention, out issuedate, out ccy);

            double price = LoadBondPrice(isin, DateTime.FromOADate(valuationDate));

            Date issueDate = new Date(issuedate);
            // Must happen before the bond is built and priced: QLNet's global evaluation date
            // decides which cashflows already lie in the past.
            Settings.setEvaluationDate(new Date(valuationDate));


            Frequency freq = frequency;

            BusinessDayConvention bdc;
            // The parse result is ignored, so an unrecognised name leaves bdc at the enum's zero
            // value instead of raising an error.
            Enum.TryParse(businessdayconvention, out bdc);
            var curve = MultiCurveBootstrapper.LoadCurve("OIS", ccy, DateTime.FromOADate(valuationDate), "Base");

            Handle<YieldTermStructure> discountingTermStructure = curve;

            IPricingEngine engine = new DiscountingBondEngine(discountingTermStructure);


            // Dates are generated backward from maturity, so any short stub falls at the start
            // next to the issue date; with NullCalendar every day is a business day, so bdc leaves
            // every date where it is.
            Schedule schedule = new Schedule(issueDate, new Date(maturity), new Period(freq), new NullCalendar(), bdc, bdc,
                       DateGeneration.Rule.Backward, false, null, null);

            // Two settlement days, face 1.0 and redemption 100 make QLNet report prices and
            // accrued amounts per 100 of face, the same scale as the file price.
            FixedRateBond fixedRateBond = new FixedRateBond(2, 1.0, schedule, new List<double> { coupon },
                new ActualActual(), bdc, 100.0, issueDate);

            // The DateTime converts implicitly to a QLNet Date; settlement is the valuation date
            // moved forward by the bond's two settlement days.
            Date settlement = fixedRateBond.settlementDate(DateTime.FromOADate(valuationDate));
            double accrued = fixedRateBond.accruedAmount(settlement);

            double cleanPrice = price - accrued;

            fixedRateBond.setPricingEngine(engine);
            double cp = fixedRateBond.cleanPrice();
            double dp = fixedRateBond.dirtyPrice();
            var cashflows = fixedRateBond.cashflows();

            // Solved against the same curve the engine discounts with; the null settlement
            // argument lets the settlement date follow from the evaluation date.
            double zSpread = BondFunctions.zSpread(fixedRateBond, cleanPrice, curve, new ActualActual(), Compounding.Continuous,
                freq, null);


            if (dumpinternalcashflows)
            {
                //result array for dummy bond that represents the past coupon payments needed for the bondspread calculation
                object[,] result = new object[cashflows.Count() + 1, 5];

                result[0, 0] = "CouponStartDate";
                result[0, 1] = "CouponEndDate";
                result[0, 2] = "Coupon";
                result[0, 3] = "Discfact";

                // Cashflows hold one coupon per schedule period plus the redemption, so Count() -
                // 1 equals the number of periods and schedule[i + 1] stays in range; four periods
                // mean five schedule dates, a six-row array and rows 1 to 4 filled.
                for (int i = 0; i < cashflows.Count() - 1; i++)
                {
                    result[i + 1, 0] = ((DateTime)schedule[i]).ToOADate();
                    result[i + 1, 1] = ((DateTime)schedule[i + 1]).ToOADate();
                    result[i + 1, 2] = coupon;

                    // Periods ending on or before the evaluation date are already paid, so they
                    // get 0 instead of a discount factor from the curve.
                    if (schedule[i + 1] > evaluationDate)
                        result[i + 1, 3] = (((YieldTermStructure)discountingTermStructure)).discount(schedule[i + 1]);
                    else
                        result[i + 1, 3] = 0;
                }
                return result;
            }
            else
            {
                // The spread is a continuously compounded rate: 0.0125 means 125 basis points over
                // the curve.
                return zSpread;
            }
        }

        /// <summary>
        /// Backs a continuously compounded yield out of the market clean price and returns
        /// BondFunctions.duration at that yield, under the same day count, compounding and
        /// frequency, so the duration follows that yield convention.
        /// </summary>
        [ExcelFunction(Description = "calculates Bond Duration from read-in Bond data into Pricing Library")]
        public static object GetBondDurationFromMktDataInternal(int valuationDate, string isin)
        {
            Date evaluationDate = new Date(valuationDate);

            int maturity;
            double coupon;
            Frequency frequency;
            string businessdayconvention;
            int issuedate;
            string ccy;
            LoadBondPricingDetails(isin, out maturity, out coupon, out frequency, out businessdayconvention, out issuedate, out ccy);
            double price = LoadBondPrice(isin, DateTime.FromOADate(valuationDate));

            Date issueDate = new Date(issuedate);
            Settings.setEvaluationDate(evaluationDate);

            Frequency freq = frequency;
            BusinessDayConvention bdc;
            Enum.TryParse(businessdayconvention, out bdc);

            var curve = MultiCurveBootstrapper.LoadCurve("OIS", ccy, DateTime.FromOADate(valuationDate), "Base");

            Handle<YieldTermStructure> discountingTermStructure = curve;

            IPricingEngine engine = new DiscountingBondEngine(discountingTermStructure);

            Schedule schedule = new Schedule(issueDate, new Date(maturity), new Period(freq), new NullCalendar(), bdc, bdc,
                       DateGeneration.Rule.Backward, false, null, null);

            FixedRateBond fixedRateBond = new FixedRateBond(2, 1.0, schedule, new List<double> { coupon },
                new ActualActual(), bdc, 100.0, issueDate);

            Date settlement = fixedRateBond.settlementDate(DateTime.FromOADate(valuationDate));
            double accrued = fixedRateBond.accruedAmount(settlement);
            double cleanPrice = price - accrued;

            fixedRateBond.setPricingEngine(engine);
            double cp = fixedRateBond.cleanPrice();
            double dp = fixedRateBond.dirtyPrice();
            // The yield solve uses only the bond's cashflows and cleanPrice; the OIS curve does
            // not enter it.
            var ytm = BondFunctions.yield(fixedRateBond, cleanPrice, new ActualActual(), Compounding.Continuous,
                freq);

            double duration = BondFunctions.duration(fixedRateBond, ytm, new ActualActual(), Compounding.Continuous, freq);

            return duration;
        }

        /// <summary>
        /// Follows the duration steps to get the yield from the market clean price, then returns
        /// BondFunctions.convexity at that yield under the same conventions.
        /// </summary>
        [ExcelFunction(Description = "calculates Bond Convexity from read-in Bond data into Pricing Library")]
        public static object GetBondConvexityFromMktDataInternal(int valuationDate, string isin)
        {
            Date evaluationDate = new Date(valuationDate);

            int maturity;
            double coupon;
            Frequency frequency;
            string businessdayconvention;
            int issuedate;
            string ccy;
            LoadBondPricingDetails(isin, out maturity, out coupon, out frequency, out businessdayconvention, out issuedate, out ccy);
            double price = LoadBondPrice(isin, DateTime.FromOADate(valuationDate));

            Date issueDate = new Date(issuedate);
            Settings.setEvaluationDate(evaluationDate);

            Frequency freq = frequency;
            BusinessDayConvention bdc;
            Enum.TryParse(businessdayconvention, out bdc);

            var curve = MultiCurveBootstrapper.LoadCurve("OIS", ccy, DateTime.FromOADate(valuationDate), "Base");

            Handle<YieldTermStructure> discountingTermStructure = curve;

            IPricingEngine engine = new DiscountingBondEngine(discountingTermStructure);

            Schedule schedule = new Schedule(issueDate, new Date(maturity), new Period(freq), new NullCalendar(), bdc, bdc,
                       DateGeneration.Rule.Backward, false, null, null);

            FixedRateBond fixedRateBond = new FixedRateBond(2, 1.0, schedule, new List<double> { coupon },
                new ActualActual(), bdc, 100.0, issueDate);

            Date settlement = fixedRateBond.settlementDate(DateTime.FromOADate(valuationDate));
            double accrued = fixedRateBond.accruedAmount(settlement);
            double cleanPrice = price - accrued;

            fixedRateBond.setPricingEngine(engine);
            double cp = fixedRateBond.cleanPrice();
            double dp = fixedRateBond.dirtyPrice();
            var ytm = BondFunctions.yield(fixedRateBond, cleanPrice, new ActualActual(), Compounding.Continuous,
                freq);

            double convexity = BondFunctions.convexity(fixedRateBond, ytm, new ActualActual(), Compounding.Continuous, freq);

            return convexity;
        }



        /// <summary>
        /// Measures the clean-price change when the bond is revalued on a shifted OIS curve instead
        /// of the base curve, scaled by notional. Here the schedule starts at the valuation date,
        /// so no coupon period lies before it. A base of 100.00, a shifted price of 99.95 and a
        /// notional of 1,000,000 give -50,000.
        /// </summary>
        [ExcelFunction(Description = "calculates Bond Delta from read-in Bond data into Pricing Library")]
        public static double GetBondirdeltaFromMktdata(int valuationDate, double notional, string isin, double curveShift = 0.0)
        {
            Date evaluationDate = new Date(valuationDate);

            int maturity;
            double coupon;
            Frequency frequency;
            string businessdayconvention;
            int issuedate;
            string ccy;
            LoadBondPricingDetails(isin, out maturity, out coupon, out frequency, out businessdayconvention, out issuedate, out ccy);
            double price = LoadBondPrice(isin, DateTime.FromOADate(valuationDate));

            Date issueDate = new Date(issuedate);
            Settings.setEvaluationDate(new Date(valuationDate));


            Frequency freq = frequency;

            BusinessDayConvention bdc;
            Enum.TryParse(businessdayconvention, out bdc);

            var curve = MultiCurveBootstrapper.LoadCurve("OIS", ccy, DateTime.FromOADate(valuationDate), "Base");

            string curveType = 0.0001 >= curveShift ? "Bump1bp" : "Base";
            double shockSize = curveShift;

            // curveShift is handed to the loader unchanged as the shock applied to the Base
            // scenario.
            var curveShifted = MultiCurveBootstrapper.LoadCurve("OIS", ccy, DateTime.FromOADate(valuationDate), "Base", shockSize);

            Handle<YieldTermStructure> discountingTermStructure = curve;
            Handle<YieldTermStructure> discountingTermStructureShifted = curveShifted;

            IPricingEngine engine = new DiscountingBondEngine(discountingTermStructure);
            IPricingEngine engineShifted = new DiscountingBondEngine(discountingTermStructureShifted);

            Schedule schedule = new Schedule(evaluationDate, new Date(maturity), new Period(freq), new NullCalendar(), bdc, bdc,
                       DateGeneration.Rule.Backward, false, null, null);
            FixedRateBond fixedRateBond = new FixedRateBond(2, 1.0, schedule, new List<double> { coupon }, new ActualActual(), bdc, 100.0, issueDate);

            // The same bond is priced twice by swapping its engine, so the two clean prices differ
            // only in the curve.
            fixedRateBond.setPricingEngine(engine);
            double cpBase = fixedRateBond.cleanPrice();
            fixedRateBond.setPricingEngine(engineShifted);
            double cpShifted = fixedRateBond.cleanPrice();



            return notional * (cpShifted - cpBase);
        }

        /// <summary>
        /// Values the position straight from the file price, without building a bond or setting the
        /// evaluation date; notional 2 and price 101.5 give 203.0.
        /// </summary>
        [ExcelFunction(Description = "calculates Bond Export Net Present Value for given Export Trade Data")]
        public static double GetBondpvFromMktdata(int valuationDate, double notional, string isin)
        {
            double price = LoadBondPrice(isin, DateTime.FromOADate(valuationDate));


            return notional * price;
        }

        /// <summary>
        /// Solves the bond's z-spread over the OIS curve from the market price, then prices the
        /// bond at that spread and at the spread plus shockSize and returns notional times the
        /// change in clean price. With a spread of 0.0120 and shockSize 0.0001, the second price
        /// uses 0.0121.
        /// </summary>
        [ExcelFunction(Description = "calculates Bond Spread Risk given Market Data using Liquidity Adjusted Cashflow Spread Method ")]
        public static double GetBondSpreadRiskFromMktdata(int valuationDate, double notional, string isin, double shockSize)
        {
            Date evaluationDate = new Date(valuationDate);

            int maturity;
            double coupon;
            Frequency frequency;
            string businessdayconvention;
            int issuedate;
            string ccy;
            LoadBondPricingDetails(isin, out maturity, out coupon, out frequency, out businessdayconvention, out issuedate, out ccy);
            double price = LoadBondPrice(isin, DateTime.FromOADate(valuationDate));

            Date issueDate = new Date(issuedate);

            Settings.setEvaluationDate(new Date(valuationDate));


            Frequency freq = frequency;

            BusinessDayConvention bdc;
            Enum.TryParse(businessdayconvention, out bdc);

            var curve = MultiCurveBootstrapper.LoadCurve("OIS", ccy, DateTime.FromOADate(valuationDate), "Base");

            Handle<YieldTermStructure> discountingTermStructure = curve;

            IPricingEngine engine = new DiscountingBondEngine(discountingTermStructure);


            // The schedule starts at the valuation date, so accrual and cashflows run only from
            // that date onward.
            Schedule schedule = new Schedule(evaluationDate, new Date(maturity), new Period(freq), new NullCalendar(), bdc, bdc,
                                   DateGeneration.Rule.Backward, false, null, null);

            FixedRateBond fixedRateBond = new FixedRateBond(2, 1.0, schedule, new List<double> { coupon },
                new ActualActual(), bdc, 100.0, issueDate);

            fixedRateBond.setPricingEngine(engine);
            double cp = fixedRateBond.cleanPrice();
            double dp = fixedRateBond.dirtyPrice();
            var cashflows = fixedRateBond.cashflows();

            // Settlement comes from the QLNet Date and, under NullCalendar, lands two calendar
            // days after the evaluation date.
            var settlement = fixedRateBond.settlementDate(evaluationDate);
            var accrued = fixedRateBond.accruedAmount(settlement);
            var cleanPrice = price - accrued;


            var zSpread = BondFunctions.zSpread(fixedRateBond, cleanPrice, curve, new ActualActual(), Compounding.Continuous,
                freq, null);

            // Pricing at the solved spread gives back the market clean price up to solver
            // accuracy, so the bumped price differs from it only by the shock.
            var cleanPriceBase = BondFunctions.cleanPrice(fixedRateBond, curve, zSpread, new ActualActual(), Compounding.Continuous,
                freq, null);
            var cleanPriceBump1bp = BondFunctions.cleanPrice(fixedRateBond, curve, zSpread + shockSize, new ActualActual(), Compounding.Continuous,
                freq, null);



            double floatRisk = notional * (cleanPriceBump1bp - cleanPriceBase);
            return floatRisk;
        }
        #endregion


        /// <summary>
        /// Nothing is read from disk: curve, terms and price all come from the arguments, and the
        /// schedule starts at tradedate rather than the issue date.
        /// </summary>
        [ExcelFunction(Description = "calculates Bond ZSpread from static data supplied")]
        public static double GetBondSpread(int tradedate, int maturity, double coupon, int frequency, string businessdayconvention, double[] zcdates, double[] discountfactors,
            int issuedate, double faceamt, double cleanPrice)
        {
            Date todaysDate = new Date(tradedate);
            Date issueDate = new Date(issuedate);

            Settings.setEvaluationDate(new Date(tradedate));

            // The integer is cast straight to QLNet's Frequency enum, whose values count periods
            // per year, so 2 gives Semiannual and 4 gives Quarterly.
            Frequency freq = (Frequency)frequency;
            // Enum.Parse throws ArgumentException when the convention name is not an enum member.
            BusinessDayConvention bdc = Enum.Parse<BusinessDayConvention>(businessdayconvention);


            // The curve is anchored at tradedate, the same day as the evaluation date, so curve
            // and bond share one pricing date.
            Handle<YieldTermStructure> discountingTermStructure = CreateZcTermstructure(tradedate, zcdates, discountfactors);

            IPricingEngine engine = new DiscountingBondEngine(discountingTermStructure);
            Schedule schedule = new Schedule(todaysDate, new Date(maturity), new Period(freq), new NullCalendar(), bdc, bdc, DateGeneration.Rule.Backward, 
                false, null, null);
            

            // faceamt sets the notional, but prices stay per 100 of face because the redemption is
            // 100.
            FixedRateBond fixedRateBond = new FixedRateBond(2, faceamt, schedule, new List<double> { coupon }, new ActualActual(), 
                bdc, 100.0, issueDate);

            fixedRateBond.setPricingEngine(engine);

            double cp = fixedRateBond.cleanPrice();
            double dp = fixedRateBond.dirtyPrice();
            var cashflows = fixedRateBond.cashflows();

            // The spread is solved against the curve built from the inputs; cleanPrice is quoted
            // per 100 of face.
            double r = QLNet.BondFunctions.zSpread(fixedRateBond, cleanPrice, discountingTermStructure, new ActualActual(), Compounding.Continuous,
                freq, null);

            double r0 = 0.0070090869030041926;
            double r1 = 0.0070;
            double r2 = 0.0071;
            double cp0 = QLNet.BondFunctions.cleanPrice(fixedRateBond, discountingTermStructure, r0, new ActualActual(), Compounding.Continuous,
                freq, null);
            double cp1 = QLNet.BondFunctions.cleanPrice(fixedRateBond, discountingTermStructure, r1, new ActualActual(), Compounding.Continuous,
                freq, null);
            double cp2 = QLNet.BondFunctions.cleanPrice(fixedRateBond, discountingTermStructure, r2, new ActualActual(), Compounding.Continuous,
                freq, null);

            // The result is continuously compounded: 0.0125 means 125 basis points over the
            // supplied curve.
            return r;
        }
    }
}

/*
 * Builds QLNet yield curves and prices plain interest-rate swaps on them in three separate ways.
 * LoadCurve reads dated discount factors from a tab-separated text file and passes them to
 * CreateZcTermstructure, which turns each future point into a zero-coupon bond helper and
 * bootstraps a curve that is linear in discount factors; PriceIRSwapFromMktData loads three such
 * curves and values a swap described by a cell grid. BuildCurve instead bootstraps forecast and
 * discount curves from swap and OIS quote grids, and returns either swap metrics or a table of
 * zero rates. BootstrapAndPrice runs a self-contained example on hard-coded quotes and prints a
 * small result table. Every path sets QLNet's evaluation date through Settings before building
 * curves, and curves and swaps are valued against whatever date was set last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QLNet;

namespace RenroBex
{
    /// <summary>
    /// Has no fields of its own. The only state that one call leaves behind for the next is QLNet's
    /// Settings evaluation date.
    /// </summary>
    public static class MultiCurveBootstrapper
    {

        /// <summary>
        /// Builds the file name from its arguments, reads one date and one discount factor per
        /// line, and hands the points to CreateZcTermstructure with the requested date as the
        /// settlement day. Each point's factor is bent by curveShift there. A missing file makes
        /// the StreamReader throw, and no curve is returned.
        /// </summary>
        public static Handle<YieldTermStructure> LoadCurve(string term, string currency, Date date, string curvebumptype,double curveShift = 0.0)
        {
            string path = $"c:\\temp\\PricingData\\Rates\\";
            // The "MMM" part of the date format uses the current culture's abbreviated month name,
            // so the file name depends on culture as well as on the arguments.
            string filename = $"{currency}_{term}_{date.ToString("ddMMMyyyy")}_{curvebumptype}.txt";

            string fullpath = path + filename;

            // Dates are stored as OLE Automation day numbers so that CreateZcTermstructure can
            // compare them directly with the integer settlement day.
            List<double> dates = new List<double>();
            List<double> discounts = new List<double>();

            using (var reader = new StreamReader(fullpath))
            {
                while (!reader.EndOfStream)
                {
                    // Every line, including the last, must hold at least two tab-separated fields.
                    // A blank line leaves values with one element, and values[1] then throws. Both
                    // fields are parsed with the current culture's date and number rules.
                    var line = reader.ReadLine();
                    var values = line.Split('\t');
                    dates.Add(Convert.ToDateTime(values[0]).ToOADate());
                    discounts.Add(Convert.ToDouble(values[1]));
                }
            }

            // The cast to int drops any time-of-day fraction, so the settlement day is a whole day
            // number.
            return CreateZcTermstructure((int)((DateTime)date).ToOADate(), dates.ToArray(),discounts.ToArray(), curveShift);
        }

        /// <summary>
        /// Needs dates to have at least as many entries as discountfactors, because both are
        /// indexed in parallel. Points on or before settleDate are ignored. curveShift moves every
        /// continuously compounded Act/365 zero rate up by that amount, because each factor is
        /// multiplied by exp(-curveShift * t).
        /// </summary>
        public static Handle<YieldTermStructure> CreateZcTermstructure(int settleDate, double[] dates,
            double[] discountfactors, double curveShift = 0.0)
        {
            Date valuationDate = new Date(settleDate);
            // This changes the library-wide evaluation date. Every curve LoadCurve builds resets
            // it to its own settlement day.
            Settings.setEvaluationDate(valuationDate);

            var helpers = new List<RateHelper>();
            // The length of discountfactors alone bounds the loop.
            int maxcount = discountfactors.GetLength(0);

            for (int i = 0; i < maxcount; i++)
            {
                // A pillar at or before the valuation date cannot be bootstrapped, so such points
                // are skipped rather than passed to a helper.
                if (dates[i] <= settleDate)
                    continue;

                Date maturityDate = new Date((int)dates[i]);

                // Year fraction on Actual/365 from the valuation date. Example: a maturity 730
                // days out gives t = 2.0.
                double tminus = ((DateTime)maturityDate - (DateTime)valuationDate).TotalDays / 365.0;
                // The correction is DF * (exp(-s*t) - 1), so DF + correction equals DF *
                // exp(-s*t). Example: DF 0.95, s 0.01, t 2 gives -0.018811, so the quoted value
                // becomes 0.931189. With s 0 the correction is zero.
                double curveShiftCorrection = discountfactors[i] * (Math.Exp(-curveShift * tminus) - 1);

                Handle<Quote> discountFactorQuote = new Handle<Quote>(
                        new SimpleQuote(discountfactors[i] + curveShiftCorrection)
                        );


                //Create dummy bond schedule 
                Schedule _schedule = new Schedule(valuationDate, maturityDate, new Period(Frequency.Once), new NullCalendar(),
                                BusinessDayConvention.Unadjusted, BusinessDayConvention.Unadjusted, DateGeneration.Rule.Backward, true);

                // A single zero coupon on a Frequency.Once schedule leaves one cash flow, the
                // redemption at maturity. The bond's clean price is then its discount factor,
                // which is why the factor itself is used as the price quote.
                List<double> _coupons = new List<double> { 0.0 };

                // Zero settlement days and an issue date equal to the valuation date make the
                // helper price the bond from the valuation date itself. With clean-price quoting
                // and no coupons, no accrued interest enters the price.
                helpers.Add(new FixedRateBondHelper(
                discountFactorQuote,
                settlementDays: 0,
                faceAmount: 1.0,
                schedule: _schedule,
                coupons: _coupons,
                dayCounter: new ActualActual(),
                paymentConvention: BusinessDayConvention.Unadjusted,
                redemption: 1.00,
                issueDate: valuationDate,
                paymentCalendar: null,
                useCleanPrice: true
                ));
            }

            // Linear interpolation on discount factors between the bond maturities. Day counting
            // is Actual/Actual and the curve is anchored at the valuation date.
            var _piecewisecurve = new PiecewiseYieldCurve<Discount, Linear>(valuationDate, helpers, new ActualActual());

            // A plain Handle, not relinkable. Callers cannot swap the curve behind it later.
            return new Handle<YieldTermStructure>(_piecewisecurve);
        }


        /// <summary>
        /// Reads the swap from the grid: notional in [0,0], start date in [1,0] and maturity in
        /// [3,0] as OLE day numbers, fixed and floating frequency text in [7,0] and [7,1], floating
        /// spread in [8,0] and fixed rate in [8,1]. Loads the OIS, 3m and 6m USD curves for the
        /// given day and returns the NPV of a payer swap as a boxed double.
        /// </summary>
        public static object PriceIRSwapFromMktData(int valuationDate,string holidayCalendar, 
            object[,] inputSwap, string curvetype="Base",double curveShift = 0.0)
        {
            //Instrument Data
            double irswnotional = Convert.ToDouble(inputSwap[0, 0]);
            // BasicDateTimeWrappers.ParseFrequency turns the grid text into a QLNet Frequency.
            // Both legs use ModifiedFollowing and Actual/360, whatever the grid says.
            Frequency irswfixfreq = BasicDateTimeWrappers.ParseFrequency(Convert.ToString(inputSwap[7, 0]));
            BusinessDayConvention irswfixconvention = BusinessDayConvention.ModifiedFollowing;
            BusinessDayConvention irswfltconvention = BusinessDayConvention.ModifiedFollowing;
            DayCounter irswfixdaycount = new Actual360();

            double irswfixrate = Convert.ToDouble(inputSwap[8, 1]);

            DayCounter irswfltdaycount = new Actual360();
            Frequency irswfltfreq = BasicDateTimeWrappers.ParseFrequency(Convert.ToString(inputSwap[7, 1]));

            // The same curvetype and curveShift go to all three files, so a bump scenario moves
            // every curve together. Each load resets the evaluation date to the same day.
            Handle<YieldTermStructure> _discounting = LoadCurve("OIS", "USD", DateTime.FromOADate(valuationDate),curvetype,curveShift);
            Handle<YieldTermStructure> _3mforward = LoadCurve("3m", "USD", DateTime.FromOADate(valuationDate),curvetype, curveShift);
            Handle<YieldTermStructure> _6mforward = LoadCurve("6m", "USD", DateTime.FromOADate(valuationDate), curvetype, curveShift);
            // The indexes forecast their fixings from the loaded 3m and 6m curves, not from the
            // OIS curve.
            IborIndex indexeur6m = new Euribor6M(_6mforward);
            IborIndex indexeur3m = new Euribor3M(_3mforward);

            double irswfltspread = Convert.ToDouble(inputSwap[8, 0]);

            //Market Swap

            VanillaSwap.Type irswtype = VanillaSwap.Type.Payer;
            // DateTime.FromOADate turns the day number into a DateTime, which converts implicitly
            // to a QLNet Date.
            Date irswmaturity = DateTime.FromOADate(Convert.ToDouble(inputSwap[3, 0]));
            Calendar calendar = BasicDateTimeWrappers.ParseCalendarFronString(holidayCalendar);

            // Both schedules run from the same start date to the same maturity, are generated
            // forward on the parsed holiday calendar, and do not force end-of-month dates. Only
            // their frequencies differ.
            Schedule irsfixSchedule = new Schedule(DateTime.FromOADate(Convert.ToDouble(inputSwap[1, 0])), irswmaturity,
                                         new Period(irswfixfreq), calendar,
                                         irswfixconvention, irswfixconvention,
                                         DateGeneration.Rule.Forward, false);

            Schedule irsfltSchedule = new Schedule(DateTime.FromOADate(Convert.ToDouble(inputSwap[1, 0])), irswmaturity,
                                         new Period(irswfltfreq), calendar,
                                         irswfltconvention, irswfltconvention,
                                         DateGeneration.Rule.Forward, false);

            // swap6m fixes on the 6m curve, and swap3m below fixes on the 3m curve.
            VanillaSwap swap6m = new VanillaSwap(type: irswtype, nominal: irswnotional,
                             fixedSchedule: irsfixSchedule, fixedRate: irswfixrate, fixedDayCount: irswfixdaycount,
                             floatSchedule: irsfltSchedule, iborIndex: indexeur6m,
                             spread: irswfltspread, floatingDayCount: irswfltdaycount
                            );

            // This swap differs from swap6m only in its floating index. Both are Payer
            // swaps, which pay fixed.
            VanillaSwap swap3m = new VanillaSwap(type: irswtype, nominal: irswnotional,
                             fixedSchedule: irsfixSchedule, fixedRate: irswfixrate, fixedDayCount: irswfixdaycount,
                             floatSchedule: irsfltSchedule, iborIndex: indexeur3m,
                             spread: irswfltspread, floatingDayCount: irswfltdaycount
                            );

            // Each swap is discounted on the same curve that forecasts its index.
            swap6m.setPricingEngine(new DiscountingSwapEngine(_6mforward));
            swap3m.setPricingEngine(new DiscountingSwapEngine(_3mforward));

            RelinkableHandle<YieldTermStructure> discountingTermStructure = new RelinkableHandle<YieldTermStructure>();
            RelinkableHandle<YieldTermStructure> forecastingTermStructure3m = new RelinkableHandle<YieldTermStructure>();
            RelinkableHandle<YieldTermStructure> forecastingTermStructure6m = new RelinkableHandle<YieldTermStructure>();

            forecastingTermStructure3m.linkTo(_3mforward);
            forecastingTermStructure6m.linkTo(_6mforward);
            discountingTermStructure.linkTo(_discounting);

            var dc = new Actual365Fixed();

            // Both NPVs are computed on every call, and the first NPV call is what triggers the
            // bootstrap of that swap's curve.
            double NPV3m = swap3m.NPV(); 
            double NPV6m = swap6m.NPV(); 

            // Chooses by the floating frequency. Example: "Semiannual" in [7,1] returns the
            // 6m-index price, and any other frequency, such as quarterly, returns the 3m-index
            // price.
            return irswfltfreq == Frequency.Semiannual ? NPV6m : NPV3m;
        
        }

        /// <summary>
        /// Bootstraps a forecast curve from SwapsGrid and a discount curve from oisGrid, both
        /// anchored at settlementDate. With returnCurve true it prices a default 5-year payer swap
        /// and returns a table of zero rates. Otherwise it prices the swap in inputSwap (same cell
        /// layout as PriceIRSwapFromMktData) and returns its NPV, fair rate and fair spread.
        /// </summary>
        public static object BuildCurve(DateTime valuationDate, DateTime settlementDate, string holidayCalendar, object[,] depositGrid, object[,] FuturesGrid,
            object[,] SwapsGrid, object[,] oisGrid,
            object[,] inputSwap, bool returnCurve = true)
        {
            //Test out a basic Discount Curve

            Calendar calendar = BasicDateTimeWrappers.ParseCalendarFronString(holidayCalendar);

            // The evaluation date is valuationDate, while both curves below start at
            // settlementDate.
            Settings.setEvaluationDate(valuationDate);

            var dayCounter = new ActualActual(ActualActual.Convention.ISDA);
            // Solver accuracy for each bootstrapped pillar, passed to both curves.
            var tolerance = 1.0e-15;

            List<RateHelper> instrumentsforecast = new List<RateHelper>();
            List<RateHelper> instrumentsdiscount = new List<RateHelper>();

            // The number of settlement days each OIS helper uses.
            int settlementDays = 2;

            Date startDate = IMM.nextDate(settlementDate);

            //build Futures
            int futmonths = 3;
            Frequency IRFutFreq = Frequency.Annual;
            BusinessDayConvention irfutbdc = BusinessDayConvention.Unadjusted;
            DayCounter irfutdaycount = new Thirty360(Thirty360.Thirty360Convention.European);

            IborIndex euribor6m = new Euribor6M();

            //build Swaps

            OvernightIndex indexeonia = new Eonia();

            // Each SwapsGrid row is quote, tenor text, fixed-leg frequency, business-day
            // convention and day count. The Euribor6M index is built without a curve, and the
            // helper supplies one during bootstrapping.
            for (int i = 0; i < SwapsGrid.GetLength(0); i++)
            {
                Quote x = new SimpleQuote(Convert.ToDouble(SwapsGrid[i, 0]));

                int lengthperiod = 0;
                // PeriodFromInterval also returns the tenor's length through lengthperiod. That
                // value is discarded here.
                instrumentsforecast.Add(new SwapRateHelper(new Handle<Quote>(x),
                        BasicDateTimeWrappers.PeriodFromInterval(Convert.ToString(SwapsGrid[i, 1]), out lengthperiod),
                        calendar,
                        BasicDateTimeWrappers.ParseFrequency(Convert.ToString(SwapsGrid[i, 2])),
                        BasicDateTimeWrappers.BusinessDayConv(Convert.ToString(SwapsGrid[i, 3])),
                        BasicDateTimeWrappers.ParseDayCountFronString(Convert.ToString(SwapsGrid[i, 4])),
                        euribor6m
                        )
                    );
            }

            // Each oisGrid row is quote and tenor text. Every OIS helper uses Eonia with two
            // settlement days.
            for (int i = 0; i < oisGrid.GetLength(0); i++)
            {
                Quote x = new SimpleQuote(Convert.ToDouble(oisGrid[i, 0]));

                int lengthperiod = 0;
                var oisrate = new OISRateHelper(settlementDays,
                        BasicDateTimeWrappers.PeriodFromInterval(Convert.ToString(oisGrid[i, 1]), out lengthperiod),
                        new Handle<Quote>(x),
                        indexeonia
                        );

                instrumentsdiscount.Add(oisrate);
            }

            //Piecewisecurve
            List<RateHelper> instruments = new List<RateHelper>();
            // The helper lists are copied into new lists, and the curves are built on the copies.
            // The output loops later read pillar dates from the same copies.
            instruments.AddRange(instrumentsforecast);
            List<RateHelper> instrumentsOIS = new List<RateHelper>();
            instrumentsOIS.AddRange(instrumentsdiscount);

            
            // Log-linear interpolation on discount factors under Actual/Actual ISDA. The two empty
            // lists mean no jumps are applied.
            var forecastCurve = new PiecewiseYieldCurve<Discount, LogLinear>(settlementDate, instruments, dayCounter,
                        new List<Handle<Quote>>(),
                        new List<Date>(), tolerance);             


            // Same construction as the forecast curve, but bootstrapped only from the OIS helpers.
            var discountCurve = new PiecewiseYieldCurve<Discount, LogLinear>(settlementDate, instrumentsOIS, dayCounter,
                        new List<Handle<Quote>>(),
                       new List<Date>(), tolerance);


            // Created empty so that the indexes and the engine can be wired to them first. They
            // are linked to the curves just before pricing.
            var discountingTermStructure = new RelinkableHandle<YieldTermStructure>();
            var forecastingTermStructure = new RelinkableHandle<YieldTermStructure>();

            //Set instrument Parameters
            double irswnotional = returnCurve ? 1e6 : Convert.ToDouble(inputSwap[0, 0]);
            // With returnCurve true the swap is a fixed example: 1e6 notional and semiannual fixed
            // payments; otherwise these values come from inputSwap.
            Frequency irswfixfreq = returnCurve ? Frequency.Semiannual : BasicDateTimeWrappers.ParseFrequency(Convert.ToString(inputSwap[7, 0]));
            BusinessDayConvention irswfixconvention = BusinessDayConvention.ModifiedFollowing;
            BusinessDayConvention irswfltconvention = BusinessDayConvention.ModifiedFollowing;
            DayCounter irswfixdaycount = new Actual360();

            // The default fixed rate is 4.43%, the same figure as the 5-year swap quote in
            // BootstrapAndPrice.
            double irswfixrate = returnCurve ? 0.0443 : Convert.ToDouble(inputSwap[8, 1]);

            DayCounter irswfltdaycount = new Actual360();
            // The floating leg is always semiannual, even when the index below is Euribor3M.
            Frequency irswfltfreq = Frequency.Semiannual;

            // Both indexes forecast from the same forecasting handle, so they read the same curve
            // once it is linked.
            IborIndex _euribor6m = new Euribor6M(forecastingTermStructure);
            IborIndex _euribor3m = new Euribor3M(forecastingTermStructure);

            double irswfltspread = returnCurve ? 0.0 : Convert.ToDouble(inputSwap[8, 0]);

            //TENOR
            int maturityinYears = 5;
            VanillaSwap.Type irswtype = VanillaSwap.Type.Payer;
            // The default maturity is five years after settlementDate, with no calendar adjustment
            // on that date itself. Otherwise it is the OLE day in inputSwap[3,0].
            Date irswmaturity = returnCurve ? (Date)settlementDate + new Period(maturityinYears, TimeUnit.Years) : (Date)DateTime.FromOADate(Convert.ToDouble(inputSwap[3, 0]));
            // The schedules start at settlementDate by default, or at inputSwap[1,0] otherwise.
            Schedule irsfixSchedule = new Schedule(returnCurve ? settlementDate : DateTime.FromOADate(Convert.ToDouble(inputSwap[1, 0])), irswmaturity,
                                         new Period(irswfixfreq), calendar,
                                         irswfixconvention, irswfixconvention,
                                         DateGeneration.Rule.Forward, false);

            Schedule irsfltSchedule = new Schedule(returnCurve ? settlementDate : DateTime.FromOADate(Convert.ToDouble(inputSwap[1, 0])), irswmaturity,
                                         new Period(irswfltfreq), calendar,
                                         irswfltconvention, irswfltconvention,
                                         DateGeneration.Rule.Forward, false);

            VanillaSwap swap3m = new VanillaSwap(type: irswtype, nominal: irswnotional,
                             fixedSchedule: irsfixSchedule, fixedRate: irswfixrate, fixedDayCount: irswfixdaycount,
                             floatSchedule: irsfltSchedule, iborIndex: _euribor3m,
                             spread: irswfltspread, floatingDayCount: irswfltdaycount
                            );

            VanillaSwap swap6m = new VanillaSwap(type: irswtype, nominal: irswnotional,
                            fixedSchedule: irsfixSchedule, fixedRate: irswfixrate, fixedDayCount: irswfixdaycount,
                            floatSchedule: irsfltSchedule, iborIndex: _euribor6m,
                            spread: irswfltspread, floatingDayCount: irswfltdaycount
                           );

            // One engine is shared by both swaps, and it discounts on the forecasting handle.
            IPricingEngine engine = new DiscountingSwapEngine(forecastingTermStructure);

            swap3m.setPricingEngine(engine);
            swap6m.setPricingEngine(engine);

            // Linking has to happen before any NPV call. The swaps compute lazily through the
            // relinkable handles, so wiring them while the handles are still empty did not fail.
            forecastingTermStructure.linkTo(forecastCurve);
            discountingTermStructure.linkTo(discountCurve);

            // Unlike PriceIRSwapFromMktData, the choice here is keyed on the fixed-leg frequency:
            // Semiannual picks the 6m-index swap, anything else the 3m one. These results are
            // computed even when the curve table is returned.
            double rateNPV = irswfixfreq == Frequency.Semiannual ? swap6m.NPV() : swap3m.NPV();

            double fairRate = irswfixfreq == Frequency.Semiannual ? swap6m.fairRate() : swap3m.fairRate();
            double fairSpread = irswfixfreq == Frequency.Semiannual ? swap6m.fairSpread() : swap3m.fairSpread();

            if (!returnCurve)
            {
                // A 3-by-2 label/value array.
                return new object[,] { { "NPV", rateNPV }, { "FairRate", fairRate }, { "FairSpread", fairSpread } };
            }
            else
            {
                // The table has one header row plus as many rows as the longer helper list.
                // Example: 3 swaps and 5 OIS quotes give a 6-by-4 array, and rows 4 and 5 of the
                // forecast columns stay null.
                int npoints = Math.Max(instruments.Count, instrumentsOIS.Count);
                object[,] curveoutput = new object[1 + npoints, 4];
                curveoutput[0, 0] = "Forecast Curve, Time";
                curveoutput[0, 1] = "Forecast Curve, ZeroRate";
                curveoutput[0, 2] = "Discount Curve, Time";
                curveoutput[0, 3] = "Discount Curve, ZeroRate";

                for (int i = 0; i < instruments.Count; i++)
                {
                    // The pillar is the helper's latest relevant date, converted to DateTime for
                    // the output cell.
                    curveoutput[i + 1, 0] = ((DateTime)instruments.Get(i).latestDate());
                    // The zero rate is continuously compounded on Actual/365 Fixed. The Annual
                    // frequency is ignored under continuous compounding.
                    double rate = forecastCurve.zeroRate(instruments.Get(i).latestDate(), new Actual365Fixed(), Compounding.Continuous, Frequency.Annual).value();
                    curveoutput[i + 1, 1] = rate;


                }

                // Fills the discount-curve columns the same way. Rows beyond the OIS count are
                // left null.
                for (int i = 0; i < instrumentsOIS.Count; i++)
                {
                    curveoutput[i + 1, 2] = ((DateTime)instrumentsOIS.Get(i).latestDate());
                    double rate = discountCurve.zeroRate(instrumentsOIS.Get(i).latestDate(), new Actual365Fixed(), Compounding.Continuous, Frequency.Annual).value();
                    curveoutput[i + 1, 3] = rate;
                }

                return curveoutput;
            }
        }
        /// <summary>
        /// A self-contained example with no inputs. It sets the evaluation date two TARGET business
        /// days before a fixed settlement date, builds deposit, futures and swap helpers from
        /// hard-coded quotes, and bootstraps three curves. It then prices a 5-year payer swap on
        /// one of them, prints a table and returns the NPV. Any exception is caught and returned as
        /// its text instead of a number.
        /// </summary>
        public static object BootstrapAndPrice()
        {
            try
            {
                DateTime date1 = DateTime.Now;

                Calendar calendar = new TARGET();

                // Rolled to a TARGET business day on the next line, so the swap schedules and
                // helpers below start on a valid date.
                Date settlementDate = new Date(22, Month.September, 2004);
                // must be a business day
                settlementDate = calendar.adjust(settlementDate);

                int integerdays = 2;

                // The evaluation date is two TARGET business days before settlement, matching the
                // two fixing days the deposit helpers use.
                Date todaysDate = calendar.advance(settlementDate, -integerdays, TimeUnit.Days);

                // new evaluation date
                Settings.setEvaluationDate(todaysDate);
                // Read back from Settings, so the printed date is the one the library actually
                // holds.
                todaysDate = Settings.evaluationDate();

                Console.WriteLine("Today: {0}, {1}", todaysDate.DayOfWeek, todaysDate);
                Console.WriteLine("Settlement date: {0}, {1}", settlementDate.DayOfWeek, settlementDate);

                // Market quotes
                double d1m = 0.0382;
                double d2m = 0.0372;
                double d3m = 0.0363;
                double d6m = 0.0353;
                double d9m = 0.0348;
                double d1y = 0.0345;

                double usdLiborR3m2015 = 0.037125;
                double usdLiborR6m = 0.037125;
                double eurDeSwapFR1Y = 0.037125;

                // Futures are quoted as prices, and the helper turns them into a rate as 100 minus
                // price. Example: 96.2875 gives 3.7125%.
                double eurDeFutQ215 = 96.2875;
                double eurDeFutQ315 = 96.7875;
                double eurDeFutQ415 = 96.9875;
                double eurDeFutQ115 = 96.6875;
                double eurDeFutQ1x16 = 96.4875;
                double eurDeFutQ2x16 = 96.3875;
                double eurDeFutQ3x16 = 96.2875;
                double eurDeFutQ4x16 = 96.0875;

                double eurDeFutQ555 = 0.037125;

                double s3y = 0.0398;
                double s5y = 0.0443;
                double s10y = 0.05165;
                double s15y = 0.055175;

                // build depo helpers
                Quote _d1m = new SimpleQuote(d1m);
                Quote _d2m = new SimpleQuote(d2m);
                Quote _d3m = new SimpleQuote(d3m);
                Quote _d6m = new SimpleQuote(d6m);
                Quote _d9m = new SimpleQuote(d9m);
                Quote _d1y = new SimpleQuote(d1y);

                Quote _l3m = new SimpleQuote(usdLiborR3m2015);
                Quote _l6m = new SimpleQuote(usdLiborR6m);
                Quote _sfr1y = new SimpleQuote(eurDeSwapFR1Y);

                Quote _f1 = new SimpleQuote(eurDeFutQ215);
                Quote _f2 = new SimpleQuote(eurDeFutQ315);
                Quote _f3 = new SimpleQuote(eurDeFutQ415);
                Quote _f4 = new SimpleQuote(eurDeFutQ115);
                Quote _f5 = new SimpleQuote(eurDeFutQ1x16);
                Quote _f6 = new SimpleQuote(eurDeFutQ2x16);
                Quote _f7 = new SimpleQuote(eurDeFutQ3x16);
                Quote _f8 = new SimpleQuote(eurDeFutQ4x16);

                // This quote feeds the 2-year swap helper below.
                Quote _s1y = new SimpleQuote(eurDeFutQ555);

                Quote _s3y = new SimpleQuote(s3y);
                Quote _s5y = new SimpleQuote(s5y);
                Quote _s10y = new SimpleQuote(s10y);
                Quote _s15y = new SimpleQuote(s15y);

                // Actual/360 for all deposits and futures. The deposits below share two fixing
                // days, ModifiedFollowing and end-of-month rolling, and differ only in tenor: 1
                // week, then 1, 3, 6 and 9 months and 1 year.
                var dayCounter = new Actual360();

                //Deposits
                var _d1mdepo = new DepositRateHelper(new Handle<Quote>(_d1m),
                                                    new Period(1, TimeUnit.Weeks),
                                                    integerdays,
                                                    calendar,
                                                    BusinessDayConvention.ModifiedFollowing,
                                                    true,
                                                    dayCounter
                                                    );

                var _d2mdepo = new DepositRateHelper(new Handle<Quote>(_d2m),
                                                    new Period(1, TimeUnit.Months),
                                                    integerdays,
                                                    calendar,
                                                    BusinessDayConvention.ModifiedFollowing,
                                                    true,
                                                    dayCounter
                                                    );

                var _d3mdepo = new DepositRateHelper(new Handle<Quote>(_d3m),
                                                    new Period(3, TimeUnit.Months),
                                                    integerdays,
                                                    calendar,
                                                    BusinessDayConvention.ModifiedFollowing,
                                                    true,
                                                    dayCounter
                                                    );

                var _d6mdepo = new DepositRateHelper(new Handle<Quote>(_d6m),
                                                    new Period(6, TimeUnit.Months),
                                                    integerdays,
                                                    calendar,
                                                    BusinessDayConvention.ModifiedFollowing,
                                                    true,
                                                    dayCounter
                                                    );

                var _d9mdepo = new DepositRateHelper(new Handle<Quote>(_d9m),
                                                    new Period(9, TimeUnit.Months),
                                                    integerdays,
                                                    calendar,
                                                    BusinessDayConvention.ModifiedFollowing,
                                                    true,
                                                    dayCounter
                                                    );

                var _d1ydepo = new DepositRateHelper(new Handle<Quote>(_d1y),
                                                    new Period(1, TimeUnit.Years),
                                                    integerdays,
                                                    calendar,
                                                    BusinessDayConvention.ModifiedFollowing,
                                                    true,
                                                    dayCounter
                                                    );


                //Futures build funcs
                int futmonths = 3;
                // The futures strip starts at the first IMM date after settlement, and each
                // contract covers three months.
                Date startdate = IMM.nextDate(settlementDate);

                var _eurodepfut1 = new FuturesRateHelper(new Handle<Quote>(_f1), startdate, futmonths, calendar, BusinessDayConvention.ModifiedFollowing, true,
                                                    dayCounter);

                // Adding one day makes nextDate return the following IMM date. Without it, the
                // same date would come back and two contracts would overlap. The strip ends up as
                // eight consecutive quarterly IMM starts.
                startdate = IMM.nextDate(startdate + 1);

                var _eurodepfut2 = new FuturesRateHelper(new Handle<Quote>(_f2), startdate, futmonths, calendar, BusinessDayConvention.ModifiedFollowing, true,
                                                    dayCounter);

                startdate = IMM.nextDate(startdate + 1);

                var _eurodepfut3 = new FuturesRateHelper(new Handle<Quote>(_f3), startdate, futmonths, calendar, BusinessDayConvention.ModifiedFollowing, true,
                                                    dayCounter);

                startdate = IMM.nextDate(startdate + 1);

                var _eurodepfut4 = new FuturesRateHelper(new Handle<Quote>(_f4), startdate, futmonths, calendar, BusinessDayConvention.ModifiedFollowing, true,
                                                    dayCounter);

                startdate = IMM.nextDate(startdate + 1);

                var _eurodepfut5 = new FuturesRateHelper(new Handle<Quote>(_f5), startdate, futmonths, calendar, BusinessDayConvention.ModifiedFollowing, true,
                                                    dayCounter);

                startdate = IMM.nextDate(startdate + 1);

                var _eurodepfut6 = new FuturesRateHelper(new Handle<Quote>(_f6), startdate, futmonths, calendar, BusinessDayConvention.ModifiedFollowing, true,
                                                    dayCounter);

                startdate = IMM.nextDate(startdate + 1);

                var _eurodepfut7 = new FuturesRateHelper(new Handle<Quote>(_f7), startdate, futmonths, calendar, BusinessDayConvention.ModifiedFollowing, true,
                                                    dayCounter);

                startdate = IMM.nextDate(startdate + 1);

                var _eurodepfut8 = new FuturesRateHelper(new Handle<Quote>(_f8), startdate, futmonths, calendar, BusinessDayConvention.ModifiedFollowing, true,
                                                    dayCounter);


                //Swaps build funcs
                Frequency swfixfreq = Frequency.Annual;
                // The swap helpers have an annual, unadjusted fixed leg on 30/360 European against
                // a curve-less Euribor6M. The helper supplies the curve being bootstrapped.
                BusinessDayConvention swfixconvention = BusinessDayConvention.Unadjusted;
                DayCounter swdaycounteri_fix_index = new Thirty360(Thirty360.Thirty360Convention.European);
                IborIndex indexeur6m = new Euribor6M();

                // The 2-year helper takes its quote from _s1y.
                var _eurodepswap2y = new SwapRateHelper(new Handle<Quote>(_s1y), new Period(2, TimeUnit.Years),
                                                            calendar,
                                                            swfixfreq, swfixconvention,
                                                            swdaycounteri_fix_index,
                                                            indexeur6m);

                var _eurodepswap3y = new SwapRateHelper(new Handle<Quote>(_s3y), new Period(3, TimeUnit.Years),
                                                            calendar,
                                                            swfixfreq, swfixconvention,
                                                            swdaycounteri_fix_index,
                                                            indexeur6m);

                var _eurodepswap5y = new SwapRateHelper(new Handle<Quote>(_s5y), new Period(5, TimeUnit.Years),
                                                            calendar,
                                                            swfixfreq, swfixconvention,
                                                            swdaycounteri_fix_index,
                                                            indexeur6m);

                var _eurodepswap10y = new SwapRateHelper(new Handle<Quote>(_s10y), new Period(10, TimeUnit.Years),
                                                            calendar,
                                                            swfixfreq,
                                                            swfixconvention,
                                                            swdaycounteri_fix_index,
                                                            indexeur6m);
                var _eurodepswap15y = new SwapRateHelper(new Handle<Quote>(_s15y), new Period(15, TimeUnit.Years),
                                                            calendar,
                                                            swfixfreq, swfixconvention,
                                                            swdaycounteri_fix_index,
                                                            indexeur6m);

                //Build Curve

                var dayCounter1 = new ActualActual(ActualActual.Convention.ISDA);
                // Solver accuracy for every pillar of the three curves below.
                var tolerance = 1.0e-15;
                //(2) Bootstrapping the Eur deposit-swap curve

                var instrumentsforecast = new List<RateHelper>();

                // Deposits up to one year followed by swaps from two to fifteen years. The helpers
                // are listed in increasing maturity.
                instrumentsforecast.Add(_d1mdepo);
                instrumentsforecast.Add(_d2mdepo);
                instrumentsforecast.Add(_d3mdepo);
                instrumentsforecast.Add(_d6mdepo);
                instrumentsforecast.Add(_d9mdepo);
                instrumentsforecast.Add(_d1ydepo);
                instrumentsforecast.Add(_eurodepswap2y);
                instrumentsforecast.Add(_eurodepswap3y);
                instrumentsforecast.Add(_eurodepswap5y);
                instrumentsforecast.Add(_eurodepswap10y);
                instrumentsforecast.Add(_eurodepswap15y);

                // Built but bootstrapped lazily, only if something reads from it.
                var depoSwapCurve = new PiecewiseYieldCurve<Discount, LogLinear>(settlementDate, instrumentsforecast, dayCounter1,
                            new List<Handle<Quote>>(),
                            new List<Date>(), tolerance);

                //Forecasting Depo+ Fut
                var instrumentsforecast1 = new List<RateHelper>();
                // Two short deposits, then the eight futures, which span about two years past the
                // first IMM date. The list then moves straight to the 3-year swap.
                instrumentsforecast1.Add(_d1mdepo);
                instrumentsforecast1.Add(_d2mdepo);
                instrumentsforecast1.Add(_eurodepfut1);
                instrumentsforecast1.Add(_eurodepfut2);
                instrumentsforecast1.Add(_eurodepfut3);
                instrumentsforecast1.Add(_eurodepfut4);
                instrumentsforecast1.Add(_eurodepfut5);
                instrumentsforecast1.Add(_eurodepfut6);
                instrumentsforecast1.Add(_eurodepfut7);
                instrumentsforecast1.Add(_eurodepfut8);
                instrumentsforecast1.Add(_eurodepswap3y);
                instrumentsforecast1.Add(_eurodepswap5y);
                instrumentsforecast1.Add(_eurodepswap10y);
                instrumentsforecast1.Add(_eurodepswap15y);

                var depoFutSwapCurve = new PiecewiseYieldCurve<Discount, LogLinear>(settlementDate, instrumentsforecast1, dayCounter1,
                            new List<Handle<Quote>>(),
                            new List<Date>(), tolerance);

                //Discounting Depo up to 3 months + Swaps
                var instrumentsdiscount1 = new List<RateHelper>();
                // Deposits up to three months followed by all swaps from two years. This is the
                // curve the example actually prices on.
                instrumentsdiscount1.Add(_d1mdepo);
                instrumentsdiscount1.Add(_d2mdepo);
                instrumentsdiscount1.Add(_d3mdepo);
                instrumentsdiscount1.Add(_eurodepswap2y);
                instrumentsdiscount1.Add(_eurodepswap3y);
                instrumentsdiscount1.Add(_eurodepswap5y);
                instrumentsdiscount1.Add(_eurodepswap10y);
                instrumentsdiscount1.Add(_eurodepswap15y);

                var depoSwapDiscountCurve = new PiecewiseYieldCurve<Discount, LogLinear>(settlementDate, instrumentsdiscount1, dayCounter1,
                            new List<Handle<Quote>>(),
                           new List<Date>(), tolerance);

                // term structure handles
                var discountingTermStructure = new RelinkableHandle<YieldTermStructure>();
                // Both handles are empty until they are linked just before pricing, and the index
                // and engine are wired to them first.
                var forecastingTermStructure = new RelinkableHandle<YieldTermStructure>();

                // The priced swap pays a fixed 4% annually, unadjusted, on 30/360 European. It
                // receives Euribor6M semiannually, ModifiedFollowing, on Actual/360, with zero
                // spread.
                Frequency irfixfreq = Frequency.Annual;
                BusinessDayConvention irfixconvention = BusinessDayConvention.Unadjusted;
                BusinessDayConvention irfltconvention = BusinessDayConvention.ModifiedFollowing;
                DayCounter irswdaycounteri_fix_index = new Thirty360(Thirty360.Thirty360Convention.European);

                double rateValue = 0.04;

                DayCounter irswdaycounteri_float_index = new Actual360();
                Frequency irflt_index_freq = Frequency.Semiannual;

                double irswfltspread = 0.0;

                int irmaturityinYears = 5;
                double irswnotional = 1e6;
                VanillaSwap.Type irswtype = VanillaSwap.Type.Payer;
                // Five years after the adjusted settlement date. The schedules below run forward
                // from settlement with no end-of-month rule.
                Date irswmaturity = settlementDate + new Period(irmaturityinYears, TimeUnit.Years);
                Schedule irfixSchedule = new Schedule(settlementDate, irswmaturity,
                                             new Period(irfixfreq), calendar,
                                             irfixconvention, irfixconvention,
                                             DateGeneration.Rule.Forward, false);

                Schedule irfltSchedule = new Schedule(settlementDate, irswmaturity,
                                             new Period(irflt_index_freq), calendar,
                                             irfltconvention, irfltconvention,
                                             DateGeneration.Rule.Forward, false);
                // Fixings come from whichever curve the forecasting handle is linked to at pricing
                // time.
                IborIndex _euribor6m = new Euribor6M(forecastingTermStructure);


                VanillaSwap irswap = new VanillaSwap(type: irswtype, nominal: irswnotional,
                        fixedSchedule: irfixSchedule, fixedRate: rateValue, fixedDayCount: irswdaycounteri_fix_index,
                        floatSchedule: irfltSchedule, iborIndex: _euribor6m,
                        spread: irswfltspread, floatingDayCount: irswdaycounteri_float_index);


                // The forward-start swap begins one year after settlement, rolled Following on
                // TARGET, and runs five years from there.
                Date forwardStart = calendar.advance(settlementDate, 1, TimeUnit.Years, BusinessDayConvention.Following);
                Date forwardEnd = forwardStart + new Period(irmaturityinYears, TimeUnit.Years);

                Schedule forwardFixSchedule = new Schedule(forwardStart, forwardEnd,
                                             new Period(irfixfreq), calendar,
                                             irfixconvention, irfixconvention,
                                             DateGeneration.Rule.Forward, false);

                Schedule forwardFltSchedule = new Schedule(forwardStart, forwardEnd,
                                             new Period(irflt_index_freq), calendar,
                                             irfltconvention, irfltconvention,
                                             DateGeneration.Rule.Forward, false);



                VanillaSwap irswap1y = new VanillaSwap(type: irswtype, nominal: irswnotional,
                        fixedSchedule: forwardFixSchedule, fixedRate: rateValue, fixedDayCount: irswdaycounteri_fix_index,
                        floatSchedule: forwardFltSchedule, iborIndex: _euribor6m,
                        spread: irswfltspread, floatingDayCount: irswdaycounteri_float_index);

                string separator = " | ";
                var tableHeaders = new List<string>
                 {
                      "term structure",
                      "net present value",
                      "fair spread",
                      "fair fixed rate"
                 };

                // The width is the sum of the header lengths plus four separators, minus one.
                // Example: 14 + 17 + 11 + 15 + 4 * 3 - 1 = 68 characters.
                int width = tableHeaders[0].Length + separator.Length +
                            tableHeaders[1].Length + separator.Length +
                            tableHeaders[2].Length + separator.Length +
                            tableHeaders[3].Length + separator.Length - 1;
                // Padding an empty string gives runs of 68 dashes and 68 equals signs. fixrate is
                // eight spaces of indent.
                string rule = $"".PadLeft(width, '-');
                string doubleRule = $"".PadLeft(width, '=');
                string fixrate = $"".PadLeft(8, ' ');

                Console.WriteLine(doubleRule);
                Console.WriteLine("5-year market swap-rate = {0:0.00%}", _s5y.value());
                Console.WriteLine(doubleRule);
                Console.WriteLine($"{fixrate}5-years swap paying {rateValue:0.00%}");
                Console.Write(tableHeaders[0] + separator);
                Console.Write(tableHeaders[1] + separator);
                Console.Write(tableHeaders[2] + separator);
                Console.WriteLine(tableHeaders[3] + separator);
                Console.WriteLine(rule);

                double NPV;
                double fairSpread;
                double fairRate;

                // price on current market data
                IPricingEngine SwapPricingEngine = new DiscountingSwapEngine(discountingTermStructure);

                // Both swaps share one engine that discounts on the discounting handle.
                irswap.setPricingEngine(SwapPricingEngine);
                irswap1y.setPricingEngine(SwapPricingEngine);

                // Forecasting and discounting are both linked to the depo-swap discount curve.
                // Linking must come before NPV, or the empty handles would have nothing to price
                // against.
                forecastingTermStructure.linkTo(depoSwapDiscountCurve);
                discountingTermStructure.linkTo(depoSwapDiscountCurve);

                // The first of these calls bootstraps the linked curve. fairSpread and fairRate
                // then reuse the cached results.
                NPV = irswap.NPV();
                fairSpread = irswap.fairSpread();
                fairRate = irswap.fairRate();

                // The interpolated string builds a format such as "{0,14:0.00} | ", so each value
                // is right-aligned to its header's width. For the text label the numeric format
                // part has no effect.
                Console.Write($"{"{0," + tableHeaders[0].Length + ":0.00}" + separator}", "depo-swap");
                Console.Write($"{"{0," + tableHeaders[1].Length + ":0.00}" + separator}", NPV);
                Console.Write($"{"{0," + tableHeaders[2].Length + ":0.00%}" + separator}", fairSpread);
                Console.WriteLine($"{"{0," + tableHeaders[3].Length + ":0.00%}" + separator}", fairRate);

                // The NPV is returned boxed as object, the same type the catch branch returns as a
                // string.
                return NPV;
            }
            catch (Exception e)
            {
                // The caller gets the exception text, including its stack trace, in place of a
                // number. It must check the type of the result to tell the two apart.
                return e.ToString();
            }
        }
    }

}

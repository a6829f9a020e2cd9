/*
 * Exposes pricing, risk, volatility-calibration, time-series and object-cache routines as static
 * worksheet functions through ExcelDna's ExcelFunction attribute. Most of them delegate to a
 * helper class and wrap the call in a try/catch that returns the exception text, so a failing cell
 * shows a message instead of an error value. Risk figures are bump-and-reprice: the same pricer
 * runs once with zero shifts and once with a shift, and the difference is returned without being
 * divided by the shift. The volatility helpers share one pattern: load or receive market quotes,
 * calibrate a DailyFullFactorVol through the DateTime[] overload of CalibrateDayVol with
 * returnExcel false, then query it. CreateObject, RetrieveObject and RetrieveObjectAndRunMethod
 * share state through MemoryCache.Default, keyed by a caller-chosen string.
 */
using RenroBex;
using System;
using System.Collections.Generic;
using System.Linq;
using ExcelDna.Integration;
using System.Runtime.Remoting;
using System.Reflection;
using System.Runtime.Caching;
using MathNet.Numerics.Statistics;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using QLNet;


namespace RenroBex
{
    /// <summary>
    /// Holds no fields, so each call depends only on its arguments and external state. That
    /// external state is the loaders it calls, MemoryCache.Default, and the process-wide QLNet
    /// evaluation date that GetBondPriceFromSpread sets.
    /// </summary>
    public class ExcelFuncs
    {
        /// <summary>
        /// String concatenation treats a null name as empty, so the result is then just "Hello ".
        /// </summary>
        [ExcelFunction(Description = "Test Excel interface")]
        public static string SayHello(string name)
        {
            return "Hello " + name;
        }

        /// <summary>
        /// Returns the change in NPV under the given shifts, not an NPV. Example: base run 1000,
        /// shifted run 1250, result 250. With both shifts at 0 the two runs match and the result is
        /// 0.
        /// </summary>
        [ExcelFunction(Description = "Get CDS Price")]
        public static object GetCDSScenarioPrice(string creditName,
                                         double fixedRate,
                                         string couponFreq,
                                         DateTime maturity,
                                         DateTime startDate,
                                         double notional,
                                         string protectionDirection,
                                         int valuationDate,
                                         string currency,
                                         double hazardRateShift,
                                         double irCuveShift
            )
        {
            // Any exception from either pricing run lands in the catch, so the cell receives one
            // error text for the whole scenario.
            try
            {
                double basePV = GetCDSPrice(creditName, fixedRate, couponFreq, maturity, startDate, notional, protectionDirection, valuationDate, currency, 0.0, 0.0);
                // Only the last two arguments differ from the base run, so the difference isolates
                // the effect of the hazard-rate and curve shifts.
                double bumpedPV = GetCDSPrice(creditName, fixedRate, couponFreq, maturity, startDate, notional, protectionDirection, valuationDate, currency, hazardRateShift, irCuveShift);
                return bumpedPV - basePV;
            }
            catch (Exception ex)
            {
                // ex.ToString includes the exception type, message and stack trace, so the cell
                // text can be long.
                return ex.ToString();
            }
        }


        /// <summary>
        /// Builds a backward-flat hazard curve from loaded hazard data and a discount curve from
        /// the OIS loader, then a CDS on a generated coupon schedule priced with a mid-point
        /// engine. valuationDate is an Excel serial day number. There is no catch here, so
        /// exceptions reach the caller; GetCDSScenarioPrice turns them into text.
        /// </summary>
        [ExcelFunction(Description = "Get CDS Price")]
        public static double GetCDSPrice(string creditName,
                                         double fixedRate,
                                         string couponFreq,
                                         DateTime maturity,
                                         DateTime startDate,
                                         double notional,
                                         string protectionDirection,
                                         int valuationDate,
                                         string currency,
                                         double hazardRateShift = 0.0,
                                         double irCuveShift = 0.0
            )
        {

            SavedSettings backup =
                new SavedSettings();

            var calendar = new QLNet.TARGET();
            // Converts the Excel serial number into a DateTime; this date anchors both the hazard
            // pillars and the discount curve.
            DateTime QLEvalDate = DateTime.FromOADate(valuationDate);
            var dayCounter = new Actual365Fixed();

            //load hazard rate curve
            List<QLNet.Date> dates = new List<QLNet.Date>();
            // Filled by LoadCreditHazardCurve through out parameters. The two lists are read index
            // by index as parallel pillars.
            List<Int32> hazardTimes;
            List<double> hazardRates;

            // The hazard shift goes to the loader, so any bump is applied to the rates before the
            // curve is built; the base run passes 0.0.
            CreditHelper.LoadCreditHazardCurve(creditName,QLEvalDate, out hazardTimes, out hazardRates, hazardRateShift);

            for(int i=0;i<hazardTimes.Count;i++)
            {
                // Each hazard time is taken as a whole number of years from the valuation date.
                // Example: times 1, 3, 5 become pillars at eval+1Y, eval+3Y and eval+5Y, matching
                // hazardRates[0..2].
                dates.Add((Date)QLEvalDate + new QLNet.Period(hazardTimes[i], QLNet.TimeUnit.Years));
            }

            //build default probability curve
            RelinkableHandle<DefaultProbabilityTermStructure> defaultTS =
                    new RelinkableHandle<DefaultProbabilityTermStructure>();
            // BackwardFlat interpolation holds each hazard rate constant back to the previous
            // pillar. Dates are turned into year fractions with the Actual/365 Fixed day counter
            // from above. The relinkable handle is what the engine reads the curve through.
            defaultTS.linkTo(
                new InterpolatedHazardRateCurve<BackwardFlat>(dates,hazardRates,dayCounter));

            // Requests the "OIS" curve for the currency under scenario "Base", passing the curve
            // shift along; the base run passes 0.0.
            Handle<QLNet.YieldTermStructure> discountCurve = MultiCurveBootstrapper.LoadCurve("OIS", currency, QLEvalDate, "Base",irCuveShift); 

            // Turns the frequency text into a QLNet Frequency; that Frequency then sets the coupon
            // period of the schedule.
            Frequency fixedLegFrequency = BasicDateTimeWrappers.ParseFrequency(couponFreq);
            // Defaults to seller. Only a case-insensitive "buyer" switches sides: "BUYER" gives
            // buyer, while "buy" or "" stays seller. A null direction throws at ToLower.
            Protection.Side protectionSide = Protection.Side.Seller;
            if(protectionDirection.ToLower() == "buyer")
                protectionSide = Protection.Side.Buyer;
            // Every credit is priced with the same 40% recovery in both the engine and the
            // implied-hazard call.
            double recoveryRate = 0.4;
            var fixedLegConvention = BusinessDayConvention.ModifiedFollowing;
            var fixedLegDayCounter = new Actual360(false);

            // Generates coupon dates forward from startDate to maturity on the TARGET calendar
            // with Modified Following adjustment. The period comes from couponFreq, so the
            // schedule is quarterly only when that frequency is quarterly.
            Schedule quarterlySchedule =new Schedule(
                  startDate, maturity,
                  new Period(fixedLegFrequency),
                  calendar, fixedLegConvention,fixedLegConvention,
                  DateGeneration.Rule.Forward,
                  false);
            // fixedRate is the running coupon as a decimal (0.01 for 100bp), accrued Actual/360 on
            // notional.
            CreditDefaultSwap cds =new CreditDefaultSwap(
                  protectionSide, notional, fixedRate,
                  quarterlySchedule, fixedLegConvention, fixedLegDayCounter);

            // construction mid-point CDS engine
            MidPointCdsEngine engine =
                  new MidPointCdsEngine(
                         defaultTS, recoveryRate, discountCurve);
            // The engine must be attached before NPV is requested, or QLNet has no way to price
            // the instrument.
            cds.setPricingEngine(engine);

            // The NPV is seen from the chosen protection side, so buyer and seller results for the
            // same trade have opposite signs.
            double NPV = cds.NPV();

            double implied_hz = cds.impliedHazardRate(
                  NPV, discountCurve, dayCounter, recoveryRate);

            return NPV;
        }

        /// <summary>
        /// Evaluates a three-parameter (ATM vol, skew, smile) parametric smile at normalized strike
        /// z, as computed by BasicParametricVol.
        /// </summary>
        [ExcelFunction(Description = "Get 3F Vol")]
        public static object Get3FVolfromNormalizedStrike(double z, double atmv, double skew, double smile)
        {
            try
            {
                BasicParametricVol parametricVol = new BasicParametricVol(atmv,skew,smile);
                return parametricVol.GetVolFromNormalilzedStrike(z);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Returns a boxed DateTime on success or a string on failure. Internal callers cast the
        /// result to DateTime, so a failure there becomes an InvalidCastException that the caller's
        /// own catch reports.
        /// </summary>
        [ExcelFunction(Description = "Add Interval to Date")]
        public static object DateAdd(DateTime d, string interval)
        {
            try
            {
                return DateFuncs.AddIntervalToDate(d,interval);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }




        /// <summary>
        /// Expiry is an integer date, and callput is passed after expiry to match
        /// BlackFormulaFromMarketData's parameter order.
        /// </summary>
        [ExcelFunction(Description = "Get Equity Option Price")]
        public static object GetEquityOptionPriceFromMarketData(string underlying, double Strike, string callput, int expiry, int valuationDate)
        {
            try
            {
                return ClosedFormFormulas.BlackFormulaFromMarketData(underlying, Strike, expiry, callput, valuationDate);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }


        /// <summary>
        /// Solves for the Black volatility that reproduces targetPrice, using the same market-data
        /// inputs as the price function.
        /// </summary>
        [ExcelFunction(Description = "Get Equity Option Model Vol From Price")]
        public static object GetEquityOptionModelVolFromMarketData(string underlying, double Strike, string callput, int expiry, int valuationDate , double targetPrice)
        {
            try
            {
                return ClosedFormFormulas.BlackFormulaInvertFromMarketData(underlying, Strike, expiry, callput, valuationDate, targetPrice);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Reorders the arguments with optionType first for FXVolHelpers.GetStrikeFromDeltaFX. dom
        /// and for currencies name the two curves, and vol is a single flat volatility.
        /// </summary>
        [ExcelFunction(Description = "Get FX option Strike")]
        public static object GetStrikeFromDelta(double delta, double spot, string domCurr, string forCurr, int valuationDate, int expiry , double vol, string optionType)
        {
            try
            {
                return FXVolHelpers.GetStrikeFromDeltaFX(optionType,delta,spot,domCurr,forCurr,valuationDate,expiry,vol);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// relativeShift goes into the sixth parameter of the pricer, and the raw price difference
        /// is returned. Example: base 5.00, bumped 5.30, result 0.30 for the default 1% move.
        /// </summary>
        [ExcelFunction(Description = "Get Equity Option Delta")]
        public static object GetEquityOptionDeltaFromMarketData(string underlying, double Strike, string callput, int expiry, int valuationDate, double relativeShift = 0.01)
        {
            try
            {
                double basePrice = ClosedFormFormulas.BlackFormulaFromMarketData(underlying, Strike, expiry, callput, valuationDate);
                double bumpedPrice = ClosedFormFormulas.BlackFormulaFromMarketData(underlying, Strike, expiry, callput, valuationDate, relativeShift);
                return bumpedPrice - basePrice;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// The explicit 0.0 and irShift 0.0 keep the other shifts at zero, so only volShift differs
        /// between the two runs. With the default 0.0001 the result is the price change per one vol
        /// basis point.
        /// </summary>
        [ExcelFunction(Description = "Get Equity Option Vega")]
        public static object GetEquityOptionVegaFromMarketData(string underlying, double Strike, string callput, int expiry, int valuationDate, double volShift = 0.0001)
        {
            try
            {
                double basePrice = ClosedFormFormulas.BlackFormulaFromMarketData(underlying, Strike, expiry, callput, valuationDate);
                double bumpedPrice = ClosedFormFormulas.BlackFormulaFromMarketData(underlying, Strike, expiry, callput, valuationDate, 0.0,irShift:0.0, volShift:volShift);
                return bumpedPrice - basePrice;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Only irShift is named, so the other shift parameters keep their defaults; the result is
        /// the price change for that rate bump, unscaled.
        /// </summary>
        [ExcelFunction(Description = "Get Equity Option Vega")]
        public static object GetEquityOptionIRDeltaFromMarketData(string underlying, double Strike, string callput, int expiry, int valuationDate, double irShift = 0.0001)
        {
            try
            {
                double basePrice = ClosedFormFormulas.BlackFormulaFromMarketData(underlying, Strike, expiry, callput, valuationDate);
                double bumpedPrice = ClosedFormFormulas.BlackFormulaFromMarketData(underlying, Strike, expiry, callput, valuationDate, irShift: irShift);
                return bumpedPrice - basePrice;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Multiplies units by the spot from LoadEquitySpot, scaled by (1 + relativeShift).
        /// Example: spot 50, units 200, shift 0.01 gives 10000 then 10100. basecurrency defaults to
        /// "" and is passed through unchanged.
        /// </summary>
        [ExcelFunction(Description = "Get Equity Option Vega")]
        public static object getCashEquityPVFromMktData(double units, string underlyingName, string valuationdateString, string currency, string basecurrency = "", double relativeShift = 0.0)
        {
            // The parse runs before the try, so an unreadable date string is not turned into cell
            // text here. Convert.ToDateTime uses the current culture's date format.
            DateTime evaluationDate = Convert.ToDateTime(valuationdateString);

            try
            {
                
                double pv = ClosedFormFormulas.LoadEquitySpot(underlyingName,new Date(evaluationDate),currency,basecurrency) * units;
                pv = pv * (1 + relativeShift);
                return pv;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }


            /// <summary>
            /// Fits the basic parametric smile to the strike and vol arrays at the given forward
            /// and maturity; the fitting result formats its own Excel output.
            /// </summary>
            [ExcelFunction(Description = "Calibrate 3F Vol")]
        public static object Calibrate3FVolfromNormalizedStrike(double fwd, double[] strike, double[] vol, double mat)
        {
            try
            {
                BasicParametricVolFittingResult res = BasicParametricVolCalib.CalibrateBasicParameticVol(fwd, strike, vol, mat);
                return res.GenerateExcelOutput();
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Core calibration used by every vol helper here; it has no ExcelFunction attribute. Fills
        /// a MarketVolCalibrationInput and fits a DailyFullFactorVol. With returnExcel false it
        /// returns the object itself, which callers cast to DailyFullFactorVol. On failure it
        /// returns text, and that cast then throws InvalidCastException.
        /// </summary>
        public static object CalibrateDayVol(DateTime valuationDate, DateTime[] inputExpiries, double[] strikes, double[] impliedVol, double[] RefForwards,bool returnExcel = true)
        {
            try
            {                
                MarketVolCalibrationInput input = new MarketVolCalibrationInput();
                input.Init(valuationDate, inputExpiries, strikes, impliedVol, RefForwards);

                CalibrateVol cv = new CalibrateVol();
                DailyFullFactorVol parVol = cv.CalibrateDayVol(input);
                // true gives a worksheet-ready grid; false keeps the live object for further
                // queries.
                if (returnExcel)
                    return parVol.ToExcelOutput();
                else
                    return parVol;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Worksheet entry point taking expiries as Excel serial numbers. The converted array is
        /// sized from strikes, so inputExpiries needs one entry per strike; a shorter array throws
        /// IndexOutOfRange, which is reported as text.
        /// </summary>
        [ExcelFunction(Description = "Calibrate COB FullFactor Vol")]
        public static object CalibrateDayVol(DateTime valuationDate, double[] inputExpiries, double[] strikes, double[] impliedVol, double[] RefForwards, bool returnExcel = true)
        {
            try
            {
                DateTime[] inputExpiriesDT = new DateTime[strikes.Length];
                for(int i =0; i<inputExpiriesDT.Length;i++)
                    inputExpiriesDT[i] =  DateTime.FromOADate(inputExpiries[i]);

                // inputExpiriesDT is DateTime[], so this call binds to the calibration overload
                // above, not back to this one.
                return CalibrateDayVol(valuationDate, inputExpiriesDT, strikes, impliedVol, RefForwards,returnExcel);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// For each option row it calibrates the surface and reads vol, skew and forward at the
        /// option's strike and expiry. It then derives bumped vols and computes greeks.
        /// putCallFlag, strike and expiry are parallel arrays indexed together, and the loop length
        /// comes from strike.
        /// </summary>
        [ExcelFunction(Description = "Get Option Greeks")]
        public static object RunGetOptionGreeks(object[] putCallFlag, double[] strike, double[] expiry, DateTime valuationDate, double[] inputExpiries, double[] strikes, double[] impliedVol, double[] RefForwards)
        {
            try
            {
                DateTime[] expiryDT = new DateTime[expiry.Length];

                for (int j = 0; j < expiry.Length; j++)
                    expiryDT[j] =  DateTime.FromOADate(expiry[j]);
                
                // One header row plus one row per option, seven columns in the order of the header
                // below.
                object[,] results = new object[strike.Length + 1,7];

                //write header
                results[0,0] = "PV";
                results[0, 1] = "StickyStrikeDelta";
                results[0, 2] = "StickyMoneynessDelta";
                results[0, 3] = "ImpliedTreeDelta";
                results[0, 4] = "Vega";
                results[0, 5] = "Gamma";
                results[0, 6] = "Theta";


                for (int i = 0; i < strike.Length; i++)
                {
                    //calibrate the vol
                    
                    double fwd;
                    // The calibration sits inside the loop, so it runs once per option row with
                    // identical market inputs.
                    DailyFullFactorVol parVol = (DailyFullFactorVol)CalibrateDayVol(valuationDate, inputExpiries, strikes, impliedVol, RefForwards, false);
                    // Besides the vol, this call writes the model forward for that expiry into
                    // fwd, and fwd is the first input to GetGreeks.
                    double atmvol = parVol.GetVolFromStrike(strike[i], expiryDT[i],out fwd);
                    double skew = parVol.GetSkewFromStrike(strike[i], expiryDT[i]);
                    

                    //bump the skew
                    double skewbump = -0.01;

                    // The factor skewbump/(1-skewbump) is -0.01/1.01, about -0.0099. Example:
                    // atmvol 0.20, skew -0.001, strike 100 gives 0.20 - 0.00099 = 0.19901 here and
                    // 0.20099 for the tree line; the two sit symmetrically around atmvol.
                    double newVol_StickyMoneyness = atmvol - skew * strike[i] * (skewbump / (1 - skewbump));
                    double newVol_Tree = atmvol + skew * strike[i] * (skewbump / (1 - skewbump));

                    OptionGreeks og = new OptionGreeks();
                    // Convert.ToString lets the flag arrive as any Excel value type; the greeks
                    // are held in fields of og afterwards.
                    og.GetGreeks(fwd, strike[i], atmvol, newVol_StickyMoneyness, newVol_Tree,0.0, valuationDate, expiryDT[i], Convert.ToString(putCallFlag[i]));
                

                    // Row i+1 because row 0 holds the header, and the column order matches the
                    // labels written above.
                    results[i+1, 0] = og.pv;
                    results[i + 1, 1] = og.stickyStrikeDelta;
                    results[i + 1, 2] = og.stickyMoneynessDelta;
                    results[i + 1, 3] = og.impliedTreeDelta;
                    results[i + 1, 4] = og.vega;
                    results[i + 1, 5] = og.gamma;
                    results[i + 1, 6] = og.theta;
                

                }
                return results;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }


        /// <summary>
        /// Fills the four parallel arrays from VolData and returns 1. Loader exceptions are not
        /// caught, so they reach the caller.
        /// </summary>
        public static object LoadVolData(string underlying, DateTime valuationDate, out DateTime[] inputExpiries, out double[] strikes, out double[] impliedVol, out double[] RefForwards)
        {

            VolData.LoadVolData(underlying, valuationDate, out inputExpiries, out strikes, out impliedVol, out RefForwards);
            return 1;
            
        }

        /// <summary>
        /// Walks from startDate to endDate inclusive, computing the ATM skew on each date and
        /// returning a date/value grid. If startDate is after endDate the loop never runs and a
        /// zero-row grid comes back. Any single failing date makes the whole call return a one-cell
        /// error grid.
        /// </summary>
        [ExcelFunction(Description = "Get ATM SKEW Time Series")]
        public static object[,] GetHistoricATMSkewForInterval(string underlying, string interval, DateTime startDate, DateTime endDate)
        {
            try
            {
                List<DateTime> dates = new List<DateTime>();
                List<double> values = new List<double>();
                DateTime loopDate = startDate;

                while (loopDate <= endDate)
                {
                    dates.Add(loopDate);
                    double value = Convert.ToDouble(GetATMSkewFromInterval(underlying, interval, loopDate));
                    values.Add(value);
                    // Dates advance through DateFuncs with the "1d" interval, so the set of dates
                    // visited follows that helper's rule for "1d".
                    loopDate = DateFuncs.AddIntervalToDate(loopDate, "1d");
                }

                object[,] output = new object[dates.Count(), 2];

                for (int i = 0; i < dates.Count(); i++)
                {
                    output[i, 0] = dates.ElementAt(i);
                    output[i, 1] = values.ElementAt(i);
                }
                return output;
            }
            catch (Exception ex)
            {
                // The return type is object[,], so the error text is wrapped in a 1x1 grid.
                object[,] output = new object[1, 1];
                output[0, 0] = ex.ToString();
                return output;
            }
        }
        

        /// <summary>
        /// Calibrates the day's surface, finds the forward at valuation plus interval, and returns
        /// a central-difference slope of vol against strike at ±1% around that forward. Example:
        /// forward 100, vols 0.195 above and 0.205 below give (0.195-0.205)/(100*0.02) = -0.005 per
        /// unit of strike.
        /// </summary>
        [ExcelFunction(Description = "Get ATM SKEW")]
        public static object GetATMSkewFromInterval(string underlying, string interval, DateTime valuationDate)
        {
            try
            {
                DateTime[] inputExpiries;
                double[] strikes;
                double[] impliedVol;
                double[] RefForwards;

                VolData.LoadVolData(underlying, valuationDate, out inputExpiries, out strikes, out impliedVol, out RefForwards);
                // The interval text (for example "1m") sets the expiry at which the skew is
                // measured.
                DateTime shiftedExpiry = (DateTime)DateAdd(valuationDate, interval);
                double ffp;
                double spot = 100.0; //placeholder for something in reality

                DailyFullFactorVol parVol = (DailyFullFactorVol)CalibrateDayVol(valuationDate, inputExpiries, strikes, impliedVol, RefForwards, false);            
                // This first query is made for the forward it writes into ffp; that forward
                // becomes the centre of the difference.
                double baseVol = parVol.GetVolFromStrike(spot, shiftedExpiry, out ffp);
                // Copied now because the next two queries overwrite ffp.
                double normalisingStrike = ffp;

                double upperVol = parVol.GetVolFromStrike(normalisingStrike * (1 + 0.01), shiftedExpiry, out ffp);
                double lowerVol = parVol.GetVolFromStrike(normalisingStrike * (1 - 0.01), shiftedExpiry, out ffp);
                // The denominator is the strike distance between the two points, 2% of the
                // forward.
                double skew = (upperVol - lowerVol) / (normalisingStrike * 2 * 0.01);
                return skew;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }


        /// <summary>
        /// Same load, calibrate and forward lookup as the skew function, then returns the vol
        /// struck at that forward. It has no ExcelFunction attribute and feeds the spread series
        /// below.
        /// </summary>
        public static object GetATMVolFromInterval(string underlying, string interval, DateTime valuationDate)
        {
            try
            {
                DateTime[] inputExpiries;
                double[] strikes;
                double[] impliedVol;
                double[] RefForwards;

                VolData.LoadVolData(underlying, valuationDate, out inputExpiries, out strikes, out impliedVol, out RefForwards);
                DateTime shiftedExpiry = (DateTime)DateAdd(valuationDate, interval);
                double ffp;
                double spot = 100.0; //placeholder for something in reality
                DailyFullFactorVol parVol = (DailyFullFactorVol)CalibrateDayVol(valuationDate, inputExpiries, strikes, impliedVol, RefForwards, false);
                double baseVol = parVol.GetVolFromStrike(spot, shiftedExpiry, out ffp);
                // Striking at the forward from the first query gives the at-the-money vol for the
                // shifted expiry.
                double vol = parVol.GetVolFromStrike(ffp, shiftedExpiry, out ffp);
                return vol;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Same day-by-day walk as the skew series, but each date holds ATM vol of A minus ATM vol
        /// of B. Each date loads and calibrates two surfaces; either one failing ends the whole
        /// series in the catch.
        /// </summary>
        [ExcelFunction(Description = "Get ATM SKEW Time Series")]
        public static object[,] GetHistoricATMSpreadForInterval(string underlyingA, string underlyingB, string interval, DateTime startDate, DateTime endDate)
        {
            try
            {
                List<DateTime> dates = new List<DateTime>();
                List<double> values = new List<double>();
                DateTime loopDate = startDate;

                while (loopDate <= endDate)
                {
                    dates.Add(loopDate);
                    double volA = Convert.ToDouble(GetATMVolFromInterval(underlyingA, interval, loopDate));
                    double volB = Convert.ToDouble(GetATMVolFromInterval(underlyingB, interval, loopDate));
                    double value = volA - volB;
                    values.Add(value);
                    loopDate = DateFuncs.AddIntervalToDate(loopDate, "1d");
                }

                object[,] output = new object[dates.Count(), 2];

                for (int i = 0; i < dates.Count(); i++)
                {
                    output[i, 0] = dates.ElementAt(i);
                    output[i, 1] = values.ElementAt(i);
                }
                return output;
            }
            catch (Exception ex)
            {
                object[,] output = new object[1, 1];
                output[0, 0] = ex.ToString();
                return output;
            }
        }



        /// <summary>
        /// The expiry is interval text added to valuationDate. The quotes are loaded as DateTime[],
        /// so the final call binds to the DateTime[] overload of GetVolFromStrikeAndExpiry.
        /// </summary>
        [ExcelFunction(Description = "Get Implied Vol")]
        public static object GetVolFromStrikeAndInterval(string underlying, double strike, string expiry, DateTime valuationDate)
        {
            try
            {
                DateTime[] inputExpiries;
                double[] strikes;
                double[] impliedVol;
                double[] RefForwards;

                VolData.LoadVolData(underlying, valuationDate, out inputExpiries, out strikes, out impliedVol, out RefForwards);
                DateTime shiftedExpiry = (DateTime)DateAdd(valuationDate,expiry);
                return GetVolFromStrikeAndExpiry(strike, shiftedExpiry, valuationDate, inputExpiries, strikes, impliedVol, RefForwards);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }


        /// <summary>
        /// Returns the vol after a restrike under one of three case-sensitive mode names; any other
        /// name returns 0.0. There is no try, so a failed calibration surfaces as an
        /// InvalidCastException from the cast. A restrikeFactor of exactly 1 makes the divisor zero
        /// and gives an infinite or NaN vol.
        /// </summary>
        [ExcelFunction(Description = "Get Restrike Vol")]
        public static object GetRestrikeVolFromStrikeAndExpiry(double restrikeFactor,string restrikeMode,double strike, DateTime expiry, DateTime valuationDate, double[] inputExpiries, double[] strikes, double[] impliedVol, double[] RefForwards)
        {
            double restrikevol = 0.0;
            double ffp;
            // inputExpiries is double[] here, so this goes through the serial-date overload of
            // CalibrateDayVol.
            DailyFullFactorVol parVol = (DailyFullFactorVol)CalibrateDayVol(valuationDate, inputExpiries, strikes, impliedVol, RefForwards, false);
            double atmVol = parVol.GetVolFromStrike(strike, expiry, out ffp);

            if (restrikeMode == "StickyStrike")
            {
                // Sticky strike keeps the vol already read at this strike.
                restrikevol = atmVol;
            }
            else if (restrikeMode == "StickyMoneyness")
            {
                double skew = parVol.GetSkewFromStrike(strike, expiry);
                // Same adjustment as RunGetOptionGreeks with restrikeFactor as the bump: the vol
                // moves against the skew. The ImpliedTree branch below applies the same amount
                // with the opposite sign.
                restrikevol = atmVol - skew * strike * (restrikeFactor / (1 - restrikeFactor));
            }
            else if (restrikeMode == "ImpliedTree")
            {
                double skew = parVol.GetSkewFromStrike(strike, expiry);
                restrikevol = atmVol + skew * strike * (restrikeFactor / (1 - restrikeFactor));
            }
            return restrikevol;
        }
        
        /// <summary>
        /// Worksheet overload taking serial-date expiries. The conversion is sized from strikes, so
        /// one expiry per strike is required, then it delegates to the DateTime[] overload.
        /// </summary>
        [ExcelFunction(Description = "Get Implied Vol")]
        public static object GetVolFromStrikeAndExpiry(double strike, DateTime expiry, DateTime valuationDate, double[] inputExpiries, double[] strikes, double[] impliedVol, double[] RefForwards)
        {

            DateTime[] inputExpiriesDT = new DateTime[strikes.Length];
            for (int i = 0; i < inputExpiriesDT.Length; i++)
                inputExpiriesDT[i] = DateTime.FromOADate(inputExpiries[i]);

            return GetVolFromStrikeAndExpiry(strike, expiry, valuationDate, inputExpiriesDT, strikes, impliedVol, RefForwards);

        }


        /// <summary>
        /// No ExcelFunction attribute. Calibrates and reads the vol at one strike and expiry; the
        /// forward written to fwd is not returned.
        /// </summary>
        public static object GetVolFromStrikeAndExpiry(double strike, DateTime expiry, DateTime valuationDate, DateTime[] inputExpiries, double[] strikes, double[] impliedVol, double[] RefForwards)
        {
            try
            {
                double fwd;
                DailyFullFactorVol parVol = (DailyFullFactorVol)CalibrateDayVol(valuationDate,  inputExpiries, strikes, impliedVol, RefForwards, false);
                double myVol = parVol.GetVolFromStrike(strike, expiry, out fwd);

               return myVol;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }



        /// <summary>
        /// Fits the full-factor parametric smile to one maturity's strikes and vols at the given
        /// forward.
        /// </summary>
        [ExcelFunction(Description = "Calibrate Vol Surface")]
        public static object CalibrateFullVol(double fwd, double[] strike, double[] vol, double mat)
        {
            try
            {
                FullFactorParametricVolFittingResult res = FullFactorParametricVolCalib.CalibrateFullFactorParameticVol(fwd, strike, vol, mat);
                return res.GenerateExcelOutput();
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// getFXBSPrice returns a per-unit price, which is scaled by Notional here.
        /// </summary>
        [ExcelFunction(Description = "FX Black Scholes")]
        public static object getFXOptionPriceFromMktData(DateTime evaluationDate, string type, string currencyPair, double strike, DateTime expiry, double Notional)
        {
            try
            {
                double BSPrice = Notional * FXOptionBlackScholes.getFXBSPrice(evaluationDate, currencyPair, type, strike, expiry);
                return BSPrice;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// The four extra pricer arguments are the spot, domestic-rate, foreign-rate and vol
        /// shifts, in that order, as the calls in this file use them. Here only the vol shift is
        /// non-zero, and the per-unit difference is scaled by Notional.
        /// </summary>
        [ExcelFunction(Description = "FX Black Scholes Vega")]
        public static object getFXOptionVegaFromMktData(DateTime evaluationDate, string type, string currencyPair, double strike, DateTime expiry, double Notional, double volshift = 0.0001)
        {
            try
            {
                double basePrice = FXOptionBlackScholes.getFXBSPrice(evaluationDate, currencyPair, type, strike, expiry);
                double bumpedPrice = FXOptionBlackScholes.getFXBSPrice(evaluationDate, currencyPair, type, strike, expiry,0.0,0.0,0.0,volshift);
                return Notional * (bumpedPrice-basePrice);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// spotshift is the first shift argument, so the result is the notional-scaled price change
        /// for that spot bump.
        /// </summary>
        [ExcelFunction(Description = "FX Black Scholes Vega")]
        public static object getFXOptionSpotDeltaFromMktData(DateTime evaluationDate, string type, string currencyPair, double strike, DateTime expiry, double Notional, double spotshift = 0.0001)
        {
            try
            {
                double basePrice = FXOptionBlackScholes.getFXBSPrice(evaluationDate, currencyPair, type, strike, expiry);
                double bumpedPrice = FXOptionBlackScholes.getFXBSPrice(evaluationDate, currencyPair, type, strike, expiry,spotshift);
                return Notional * (bumpedPrice - basePrice);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }


        /// <summary>
        /// Only the domestic-rate shift is set; its default is 0.00001, a tenth of the other
        /// defaults in this group.
        /// </summary>
        [ExcelFunction(Description = "FX Black Scholes DomIRDelta")]
        public static object getFXOptionDomIRDeltaFromMktData(DateTime evaluationDate, string type, string currencyPair, double strike, DateTime expiry, double Notional, double domIRShift = 0.00001)
        {
            try
            {
                double basePrice = FXOptionBlackScholes.getFXBSPrice(evaluationDate, currencyPair, type, strike, expiry);
                double bumpedPrice = FXOptionBlackScholes.getFXBSPrice(evaluationDate, currencyPair, type, strike, expiry,0.0,domIRShift,0.0,0.0);
                return Notional * (bumpedPrice - basePrice);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Only the foreign-rate shift, the third shift argument, is non-zero.
        /// </summary>
        [ExcelFunction(Description = "FX Black Scholes ForIRDelta")]
        public static object getFXOptionForIRDeltaFromMktData(DateTime evaluationDate, string type, string currencyPair, double strike, DateTime expiry, double Notional, double forIRShift = 0.0001)
        {
            try
            {
                double basePrice = FXOptionBlackScholes.getFXBSPrice(evaluationDate, currencyPair, type, strike, expiry);
                double bumpedPrice = FXOptionBlackScholes.getFXBSPrice(evaluationDate, currencyPair, type, strike, expiry, 0.0, 0.0, forIRShift, 0.0);
                return Notional * (bumpedPrice - basePrice);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }
        
        /// <summary>
        /// Looks up the bond by ISIN on the serial valuation date. dumpinternalcashflows is passed
        /// straight to the factory.
        /// </summary>
        [ExcelFunction(Description = "Bond Spread")]
        public static object GetBondzSpreadFromMarketData(int valuationDate , string isin, double notional, bool dumpinternalcashflows = false)
        {
            try
            {
                       
                return BondWrapperFactory.GetBondSpreadFromMktdata(valuationDate, notional, isin, dumpinternalcashflows);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Uses a fixed 0.0001 curve shift, where GetBondScenarioPVForIRCurve below passes a
        /// caller-chosen shift to the same factory method.
        /// </summary>
        [ExcelFunction(Description = "Bond Spread")]
        public static object GetBondIRDeltaFromMarketData(int valuationDate, string isin, double notional)
        {
            try
            {
                return BondWrapperFactory.GetBondirdeltaFromMktdata(valuationDate, notional, isin, 0.0001);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Returns whatever GetBondirdeltaFromMktdata yields for curveShift, so with curveShift
        /// 0.0001 it matches GetBondIRDeltaFromMarketData.
        /// </summary>
        [ExcelFunction(Description = "Bond Spread")]
        public static object GetBondScenarioPVForIRCurve(int valuationDate, string isin, double notional, double curveShift)
        {
            try
            {
                return BondWrapperFactory.GetBondirdeltaFromMktdata(valuationDate, notional, isin, curveShift);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Duration and convexity take no notional, so they are per-bond measures from the factory.
        /// </summary>
        [ExcelFunction(Description = "Bond Duration")]
        public static object GetBondDurationFromMktData(int valuationDate, string isin)
        {
            try
            {
                return BondWrapperFactory.GetBondDurationFromMktDataInternal(valuationDate, isin);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        [ExcelFunction(Description = "Bond Convexity")]
        public static object GetBondConvexityFromMktData(int valuationDate, string isin)
        {
            try
            {
                return BondWrapperFactory.GetBondConvexityFromMktDataInternal(valuationDate, isin);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Multiplies the standard deviation of vec1 by its Pearson correlation with vec2,
        /// annualises with sqrt(252) trading days, and divides by TNA. Example: stdev 2.0,
        /// correlation 0.5, TNA 100 gives 1.0 * 15.87 / 100, about 0.159. A TNA of 0 gives an
        /// infinite or NaN result rather than an exception.
        /// </summary>
        [ExcelFunction(Description = "Vol API")]
        public static object GeVol(double[] vec1, double[] vec2, double TNA)
        {
            try
            {
                double stddev_B = ArrayStatistics.StandardDeviation(vec1);
                double correlation = Correlation.Pearson(vec1, vec2);
                
                double NormMeasureTemp = stddev_B * correlation;
                double VolValue = NormMeasureTemp * Math.Sqrt(252) / TNA;
                return VolValue;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Takes the same percentile of both series and returns their difference as a percentage of
        /// TNA. Example: percentiles -3.0 and -2.0 with TNA 50 give 100*(-1.0)/50 = -2.
        /// </summary>
        [ExcelFunction(Description = "Var API")]
        public static object GeVar(double[] vec1, double[] vec2, double TNA, int percentile)
        {
            try
            {
                double VaRTemp_P = ArrayStatistics.PercentileInplace(vec1, percentile);
                double VaRTemp_B = ArrayStatistics.PercentileInplace(vec2, percentile);
                double VaRValue = 100 * (VaRTemp_P - VaRTemp_B) / TNA;

                return VaRValue;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Builds a daily schedule on a weekends-only calendar between the two dates. For each date
        /// it reads that month's tab-separated file of date/value lines for the ticker under the
        /// type folder, and returns serial dates with their values. A file is reread only when the
        /// month changes, and a date missing from its file ends the call with an error.
        /// </summary>
        [ExcelFunction(Description = "Time Series API")]
        public static object GetTimeSeries(DateTime startDate, DateTime endDate, string type, string ticker)
        {
            try
            {
                // Only the first three letters of each name are used, both for month-change
                // detection and in file names.
                Dictionary<int, string> dictMonthNames = new Dictionary<int, string>();
                dictMonthNames.Add(1, "January");
                dictMonthNames.Add(2, "February");
                dictMonthNames.Add(3, "March");
                dictMonthNames.Add(4, "April");
                dictMonthNames.Add(5, "May");
                dictMonthNames.Add(6, "June");
                dictMonthNames.Add(7, "July");
                dictMonthNames.Add(8, "August");
                dictMonthNames.Add(9, "September");
                dictMonthNames.Add(10, "October");
                dictMonthNames.Add(11, "November");
                dictMonthNames.Add(12, "December");

                string baseFileLoc = "c:\\temp\\TimeSeriesData\\";

                // Create calendar with no holidays 
                Period period = new Period(1, QLNet.TimeUnit.Days);
                // Following convention with WeekendsOnly rolls weekend dates forward, and the
                // final true is the end-of-month flag.
                QLNet.Schedule schedule = new QLNet.Schedule((QLNet.Date)startDate, (QLNet.Date)endDate, period, new QLNet.WeekendsOnly(), BusinessDayConvention.Following,
                                                   BusinessDayConvention.Following, DateGeneration.Rule.Backward, true, null, null);
                List<QLNet.Date> schedsdates = new List<QLNet.Date>(schedule.Count);
                for (int i0 = 0; i0 < schedule.Count; ++i0)
                    schedsdates.Add(schedule.date(i0));

                //create date array to hold the output data
                object[,] output = new object[schedsdates.Count, 2];

                // label the files (this defines open / close for commods)
                string[] unit = new string[1];
                // Holds the abbreviation of the month currently loaded. The initial "-" matches no
                // month, so the first date always triggers a file read.
                unit[0] = "-";

                List<DateTime> dtTemp = new List<DateTime>();
                List<double> dvTemp = new List<double>();
                // loop over the dates schedule being constructed
                for (int i0 = 0; i0 < schedsdates.Count; ++i0)
                {
                    string monthName = dictMonthNames[schedsdates[i0].Month];

                    if (unit[0] != monthName.Substring(0, 3))
                    {
                        // The lists are replaced, so each lookup searches only the current month's
                        // file.
                        dtTemp = new List<DateTime>();
                        dvTemp = new List<double>();
                        unit[0] = monthName.Substring(0, 3);


                        // construct the path and file name
                        string yearTemp = schedsdates[i0].Year.ToString();
                        // File name pattern: ticker, month abbreviation and four-digit year joined
                        // by underscores, in the type\ticker subfolder under baseFileLoc.
                        string txtFileName = type + "\\" + ticker + "\\" + ticker + "_" + monthName.Substring(0, 3) + "_" + yearTemp + ".txt";
                        string filePath = baseFileLoc + txtFileName;

                        using (System.IO.StreamReader SR = new System.IO.StreamReader(filePath))
                        {
                            while (!SR.EndOfStream)
                            {
                                string[] line = SR.ReadLine().Split('\t');
                                // Each line must hold a date and a number separated by a tab. Both
                                // conversions use the current culture, and a malformed line
                                // throws, ending the whole call.
                                dtTemp.Add(Convert.ToDateTime(line[0]));
                                dvTemp.Add(Convert.ToDouble(line[1]));
                            }
                        }
                    }


                    // The schedule date converts to DateTime for an exact equality test, so a file
                    // date that carries a time of day does not match.
                    int index = dtTemp.IndexOf(schedsdates[i0]);
                    if (index < 0)
                        throw new ArgumentException("Time Series value not found for underlying" + ticker + " and month " + monthName.Substring(0, 3) + " day " + schedsdates[i0].Day);

                    // Stored as an OLE Automation serial number, so the cell shows a number unless
                    // formatted as a date.
                    output[i0, 0] = ((DateTime)schedsdates[i0]).ToOADate();
                    output[i0, 1] = dvTemp[index];


                }

                return output;

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

        }

        /// <summary>
        /// PV for the given notional from the factory's market data, looked up by ISIN on the
        /// serial date.
        /// </summary>
        [ExcelFunction(Description = "Bond Spread")]
        public static object GetBondPVFromMarketData(int valuationDate, string isin, double notional)
        {
            try
            {
                return BondWrapperFactory.GetBondpvFromMktdata(valuationDate, notional, isin);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// shockSize is passed to the factory as the z-spread shock.
        /// </summary>
        [ExcelFunction(Description = "Bond Spread z Spread Risk")]
        public static object GetBondzSpreadRiskFromMarketData(int valuationDate, string isin, double notional, double shockSize)
        {
            try
            {
                return BondWrapperFactory.GetBondSpreadRiskFromMktdata(valuationDate, notional, isin,shockSize);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Takes the curve as parallel arrays of zero-coupon serial dates and discount factors, and
        /// solves for the spread that matches cleanPrice. All dates are Excel serial numbers.
        /// </summary>
        [ExcelFunction(Description = "Bond Spread")]
        public static object GetBondzSpread(int tradedate, int maturity, double coupon, int frequency, string businessdayconvention, double[] zcdates, double[] discountfactors,
            int issuedate, double faceamt, double cleanPrice)
        {
            try
            {
                return BondWrapperFactory.GetBondSpread(tradedate, maturity, coupon, frequency, businessdayconvention, zcdates, discountfactors, issuedate, faceamt, cleanPrice); ;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Prices a fixed-rate bond from a user discount curve plus a spread, returning a clean
        /// price. It sets the global QLNet evaluation date to tradedate, which stays in force for
        /// later QLNet calls in the process.
        /// </summary>
        [ExcelFunction(Description = "GetBond Price from idiosycrtic spread")]
        public static object GetBondPriceFromSpread(int tradedate, int maturity, double coupon, int frequency, string businessdayconvention, double[] zcdates, double[] discountfactors,
            int issuedate, double faceamt, double spread)
        {
            // Declared outside the try so both the price and the error text reach the single
            // return.
            object NPV;
            try
            {
                Date evalDate = new Date(tradedate);
                Date issueDate = new Date(issuedate);
                Settings.setEvaluationDate(new Date(tradedate));

                // The integer maps onto QLNet's Frequency values, for example 1 Annual, 2
                // Semiannual, 4 Quarterly.
                Frequency freq = (QLNet.Frequency)frequency;
                // Needs the exact, case-sensitive enum member name such as "ModifiedFollowing";
                // anything else throws and is returned as text.
                BusinessDayConvention bdc = Enum.Parse<BusinessDayConvention>(businessdayconvention);

                Handle<YieldTermStructure> discountCurve = BondWrapperFactory.CreateZcTermstructure(tradedate, zcdates, discountfactors);
                IPricingEngine bondengine = new QLNet.DiscountingBondEngine(discountCurve);

                // Coupon dates are generated backward from maturity to the trade date with no
                // holidays, so a short stub falls at the start.
                Schedule schedule = new Schedule(evalDate, new Date(maturity), new QLNet.Period(freq), new NullCalendar(), bdc, bdc, DateGeneration.Rule.Backward, false, null, null);
                // Two settlement days, the single coupon reused for every period, Actual/Actual
                // accrual and redemption at 100 per 100 face.
                FixedRateBond bond = new FixedRateBond(2, faceamt, schedule, new List<double>() { coupon }, new ActualActual(), bdc, 100.0,
                   issueDate, null, null, null, BusinessDayConvention.ModifiedFollowing, false);

                // The spread is added as a z-spread over the discount curve, compounded at the
                // coupon frequency.
                NPV = BondFunctions.cleanPrice(bond, discountCurve, spread, new ActualActual(), Compounding.Compounded, freq, null);
            }
            catch (Exception ex)
            {
                NPV = ex.ToString();
            }
            return NPV;
        }

        /// <summary>
        /// Solves for the spread over the discount curve plus a credit curve given as parallel
        /// hazardPegs and hazardRates arrays. The zero-coupon arrays are likewise parallel.
        /// </summary>
        [ExcelFunction(Description = "Risky Bond Spread")]
        public static object GetCorpBondSpread(int tradedate, int maturity, double coupon, int frequency, string businessdayconvention, double[] zcdates, double[] discountfactors,
            int issuedate, double faceamt, double[] hazardPegs, double[] hazardRates, double cleanPrice)
        {
            try
            {
                return CreditLinkedCashflows.GetRiskyBondSpread(tradedate, maturity, coupon, frequency, businessdayconvention, zcdates, discountfactors, issuedate, faceamt, hazardPegs, hazardRates, cleanPrice); ;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Inverse of GetCorpBondSpread: prices the bond from the same curves and a given spread.
        /// </summary>
        [ExcelFunction(Description = "GetBond Price from idiosycrtic spread")]
        public static object GetRiskyBondPriceFromSpread(int tradedate, int maturity, double coupon, int frequency, string businessdayconvention, double[] zcdates, double[] discountfactors,
            int issuedate, double faceamt, double[] hazardPegs, double[] hazardRates, double spread)
        {
            try
            {
                return CreditLinkedCashflows.GetRiskyBondPrice(tradedate, maturity, coupon, frequency, businessdayconvention, zcdates, discountfactors, issuedate, faceamt, hazardPegs, hazardRates, spread);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }


    /// <summary>
    /// Only the exact text "Put" selects a put; every other value, including "put", prices a call.
    /// The pricer returns a grid, which passes to the sheet unchanged.
    /// </summary>
    [ExcelFunction(Description = "Bjeksund Stensland American Option Pricer")]
        public static object AmericanOptionBJSPrice(double spot, double strike, DateTime startDate, DateTime endDate, string optionType, double flatVol, double dividendYield, double riskFreeRate, DateTime settlementDate)
        {
            try
            {
                AmericanOptionPricer americanOption = new AmericanOptionPricer();
                if (optionType == "Put")
                    americanOption.type = Option.Type.Put;
                else
                    americanOption.type = Option.Type.Call;
                americanOption.strike = strike;
                americanOption.underlying = spot;
                // Early exercise may start at startDate; maturity is endDate, and both convert to
                // QLNet dates.
                americanOption.startExerciseDate = (Date)startDate;
                americanOption.maturity = (Date)endDate;
                americanOption.dayCounter = new Actual365Fixed();
                object[,] bjsprice = americanOption.GetBJSAmericanOptionPrice( settlementDate,  riskFreeRate,  dividendYield,  flatVol);
                return bjsprice;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }


        /// <summary>
        /// Passes an empty 1x1 grid as the swap input and true as the final flag, which selects the
        /// curve-building output of BuildCurve.
        /// </summary>
        [ExcelFunction(Description = "Build Curve")]
        public static object BuildirCurve(DateTime valuationDate, DateTime settlementDate, string holidayCalendar, object[,] depositGrid, object[,] FuturesGrid, object[,] SwapsGrid
           , object[,] OISGrid)
        {
            try
            {

                return MultiCurveBootstrapper.BuildCurve(valuationDate, settlementDate,
                    holidayCalendar, depositGrid, FuturesGrid, SwapsGrid,OISGrid,new object[1,1], true);

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Same bootstrap as BuildirCurve but with a real swap grid and the flag false, so
        /// BuildCurve prices the swap against the curve.
        /// </summary>
        [ExcelFunction(Description = "Build Curve")]
        public static object PriceIrSwap(DateTime valuationDate, DateTime settlementDate, string holidayCalendar, object[,] depositGrid, object[,] FuturesGrid, object[,] SwapsGrid
           , object[,] OISGrid, object[,] inputSwap)
        {
            try
            {
                return MultiCurveBootstrapper.BuildCurve(valuationDate, settlementDate,
                    holidayCalendar, depositGrid, FuturesGrid, SwapsGrid, OISGrid, inputSwap,false);

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Reshapes a single 17-element row into the 9x2 grid the pricer expects. Row 0 repeats
        /// element 0 in both columns, and row k (1 to 8) pairs element k with element k+8; for
        /// example, elements 3 and 11 form row 3. A row shorter than 17 throws and is reported as
        /// text.
        /// </summary>
        [ExcelFunction(Description = "Build Curve")]
        public static object PriceIrSwapFromMktDataExcel(int valuationDate, string holidayCalendar, object[] inputSwapline)
        {
            try
            {
                object[,] inputSwap = new object[9, 2];
                inputSwap[0, 0] = inputSwapline[0];
                inputSwap[0, 1] = inputSwapline[0];
                inputSwap[1,0] = inputSwapline[1];
                inputSwap[1, 1] = inputSwapline[9];

                inputSwap[2, 0] = inputSwapline[2];
                inputSwap[2, 1] = inputSwapline[10];

                inputSwap[3, 0] = inputSwapline[3];
                inputSwap[3, 1] = inputSwapline[11];

                inputSwap[4, 0] = inputSwapline[4];
                inputSwap[4, 1] = inputSwapline[12];

                inputSwap[5, 0] = inputSwapline[5];
                inputSwap[5, 1] = inputSwapline[13];

                inputSwap[6, 0] = inputSwapline[6];
                inputSwap[6, 1] = inputSwapline[14];

                inputSwap[7, 0] = inputSwapline[7];
                inputSwap[7, 1] = inputSwapline[15];

                inputSwap[8, 0] = inputSwapline[8];
                inputSwap[8, 1] = inputSwapline[16];
                // Prices under scenario "Base" with no shift.
                return MultiCurveBootstrapper.PriceIRSwapFromMktData(valuationDate, holidayCalendar, inputSwap,"Base",0.0);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        [ExcelFunction(Description = "Build Curve")]
        public static object PriceIrSwapFromMktData(int valuationDate, string holidayCalendar, object[,] inputSwap)
        {
            try
            {
                return MultiCurveBootstrapper.PriceIRSwapFromMktData(valuationDate, holidayCalendar, inputSwap, "Base",0.0);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Builds the same 9x2 grid as PriceIrSwapFromMktDataExcel and returns the swap PV under a
        /// curve shift of shockSize. The (double) casts are unboxing conversions, so any other
        /// returned type throws InvalidCastException.
        /// </summary>
        [ExcelFunction(Description = "Build Curve")]
        public static object GetIrSwapScenarioPVFromMktDataExcel(int valuationDate, string holidayCalendar, object[] inputSwapline,double shockSize)
        {
            try
            {
                object[,] inputSwap = new object[9, 2];
                inputSwap[0, 0] = inputSwapline[0];
                inputSwap[0, 1] = inputSwapline[0];
                inputSwap[1, 0] = inputSwapline[1];
                inputSwap[1, 1] = inputSwapline[9];

                inputSwap[2, 0] = inputSwapline[2];
                inputSwap[2, 1] = inputSwapline[10];

                inputSwap[3, 0] = inputSwapline[3];
                inputSwap[3, 1] = inputSwapline[11];

                inputSwap[4, 0] = inputSwapline[4];
                inputSwap[4, 1] = inputSwapline[12];

                inputSwap[5, 0] = inputSwapline[5];
                inputSwap[5, 1] = inputSwapline[13];

                inputSwap[6, 0] = inputSwapline[6];
                inputSwap[6, 1] = inputSwapline[14];

                inputSwap[7, 0] = inputSwapline[7];
                inputSwap[7, 1] = inputSwapline[15];

                inputSwap[8, 0] = inputSwapline[8];
                inputSwap[8, 1] = inputSwapline[16];
                double PVBumped =(double)MultiCurveBootstrapper.PriceIRSwapFromMktData(valuationDate, holidayCalendar, inputSwap, "Base", shockSize);

                double PVBase = (double)MultiCurveBootstrapper.PriceIRSwapFromMktData(valuationDate, holidayCalendar, inputSwap, "Base", 0.0);
                return PVBumped;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// IR delta as the PV under the "Bump1bp" scenario minus the "Base" PV, both with zero
        /// extra shift.
        /// </summary>
        [ExcelFunction(Description = "Build Curve")]
        public static object GetIrDeltaForIrSwapFromMktData(int valuationDate, string holidayCalendar, object[,] inputSwap)
        {
            try
            {
                double PV1bp = (double)MultiCurveBootstrapper.PriceIRSwapFromMktData(valuationDate, holidayCalendar, inputSwap, "Bump1bp",0.0);

                double PVBase = (double)MultiCurveBootstrapper.PriceIRSwapFromMktData(valuationDate, holidayCalendar, inputSwap, "Base", 0.0);
                return PV1bp -    PVBase;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }



        /// <summary>
        /// Interpolates a vol at one strike and expiry from a grid whose rows and columns are
        /// labelled by inputExpiries and inputStrikes.
        /// </summary>
        [ExcelFunction(Description = "Get Interpolated Market Vol")]
        public static object getInterpolatedMarketVol( double strikeInput, DateTime expiryInput, DateTime evaluationDate,object[] inputExpiries, object[] inputStrikes,
            object[,] inputVols)
        {
            try
            {
                return EquityCallOption.getInterpolatedVol(strikeInput, expiryInput, evaluationDate, inputExpiries, inputStrikes,
            inputVols);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }


        /// <summary>
        /// Black-Scholes price using the vol interpolated from the same grid inputs as
        /// getInterpolatedMarketVol, with flat rate and dividend yield.
        /// </summary>
        [ExcelFunction(Description = "Get Equity Black ScholesPrice")]
        public static object getEquityBSPrice(double spot, string type, double domesticInterestRate, double divYield, double strikeInput, DateTime expiryInput, DateTime evaluationDate, object[] inputExpiries, object[] inputStrikes,
            object[,] inputVols)
        {
            try
            {
                 return EquityCallOption.getBSPrice( spot, type,  domesticInterestRate,  divYield,  strikeInput,  expiryInput,  evaluationDate,  inputExpiries,  inputStrikes,
             inputVols);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Values an American option on a binomial tree with the given number of steps and up to
        /// four discrete dividends, each given as an amount and time pair. Dividend dates are plain
        /// numbers, in the same units as timeToExpiration as BinomialTree reads them.
        /// </summary>
        [ExcelFunction(Description = "AmericanPutBinomialTree")]
        public static object AmericanPutBinomialPut(double spot, double strike, double timeToExpiration, double volatility, double riskFreeRate, int steps,
            double dividend1,double dividend1Date,double dividend2, double dividend2Date, double dividend3, double dividend3Date,double dividend4,double dividend4Date)
        {
            try
            {
                BinomialTree binomialtree = new BinomialTree(spot,  strike,  timeToExpiration,  volatility,  riskFreeRate,  steps,
             dividend1,  dividend1Date,  dividend2,  dividend2Date,  dividend3,  dividend3Date,  dividend4,  dividend4Date);
                double output = binomialtree.ComputeOptionValues();
                return output;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }


        /// <summary>
        /// Creates an object by assembly and type name and sets its public properties from a
        /// two-column name/value grid. It stores the object in MemoryCache.Default under key and
        /// returns the key, so other cells can pass it to the retrieve functions. Reusing a key
        /// replaces the stored object.
        /// </summary>
        [ExcelFunction(Description = "Get Full Factor Vol")]
        public static object CreateObject(string key,string assemblyname, string typename, object[,] input)
        {
            try
            {

                // Activator.CreateInstance with names needs a public parameterless constructor;
                // the handle is then unwrapped to the object itself.
                ObjectHandle objectHandle = Activator.CreateInstance(assemblyname, typename);
                object createdObject = objectHandle.Unwrap();
                Type objectType = createdObject.GetType();
                var propertyDict = objectType.GetProperties().ToDictionary(x => x.Name, x => x);
                Dictionary<string, object> paramValue = new Dictionary<string, object>();
               
                for (int i = 0; i < input.GetLength(0); i++)
                {
                   
                    // Column 0 must hold text; a numeric name cell fails the cast. A repeated name
                    // throws on Add, so each property can appear only once.
                    paramValue.Add((string)input[i,0],input[i,1]);
                }

                foreach (KeyValuePair<string, object> entry in paramValue)
                {
                    // A name that is not a public property throws KeyNotFoundException here.
                    PropertyInfo property = propertyDict[entry.Key];
                    // SetValue does no conversion, so a value whose type differs from the
                    // property's, such as a number for an int property, throws.
                    property.SetValue(createdObject, entry.Value);
                }
                //how to off load a .net object to be used in Excel

                ObjectCache cache = MemoryCache.Default;
                cache[key] = createdObject;
                
                return key;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Reads the stored object back by key; a key never stored gives null rather than an error.
        /// </summary>
        [ExcelFunction(Description = "Get Full Factor Vol")]
        public static object RetrieveObject(string key)
        {
            try
            {
                object fv = MemoryCache.Default[key];
                return fv;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Calls a public method by name on a cached object with the given arguments. There is no
        /// try, so a missing key or an unknown method name surfaces as a NullReferenceException. An
        /// overloaded name makes GetMethod throw because the match is ambiguous.
        /// </summary>
        [ExcelFunction(Description = "Get Full Factor Vol")]
        public static object RetrieveObjectAndRunMethod(string key,string methodName, params object[] input)
        {
            object cachedObject = MemoryCache.Default[key];
            MethodInfo method = cachedObject.GetType().GetMethod(methodName);
            return method.Invoke(cachedObject , input);  
            
        }




        /// <summary>
        /// Evaluates the eight-parameter full-factor smile at normalized strike z.
        /// </summary>
        [ExcelFunction(Description = "Get Full Factor Vol")]
        public static object GetFullFactorVolfromNormalizedStrike(double z, double atmv, double skew, double smile, double p1, double p2, double c1, double c2, double c3)
        {
            try
            {
                FullFactorVol ffvol = new FullFactorVol(atmv, skew, smile, p1, p2, c1, c2, c3);
                return ffvol.GetVolFromNormalilzedStrike(z);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }




    }
}

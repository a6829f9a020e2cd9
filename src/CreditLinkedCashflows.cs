/*
 * Prices fixed-rate bonds with default risk: each remaining cashflow is discounted on a zero curve
 * bootstrapped from discount factors, weighted by a survival probability from a backward-flat
 * hazard-rate curve, and optionally by an extra continuous spread. InitBondAndTermStructures
 * builds the bond and both curves, and GetBondPriceInternal does the weighted sum.
 * GetRiskyBondSpread wraps that sum in the generic solver, through SolverFunc and
 * FittingBondSpreadInput, to find the spread that matches a market price. Several methods set the
 * global QLNet evaluation date, which later curve and bond calculations in the process read.
 */
using QLNet;
using System;
using System.Collections.Generic;

namespace RenroBex
{
    public class CreditLinkedCashflows
    {

        /// <summary>
        /// Works through one sample with fixed dates, hazard rates, discount factors and bond
        /// terms, ending with the risky present value and the survival probability to maturity held
        /// in locals.
        /// </summary>
        public static void BuildHazardRateTermStructure()
        {

        


            Calendar cal = new TARGET();

            //Inputs
            int valuationDate = 42058;//TradeDate
            var tradeDate = new Date(valuationDate);
            Settings.setEvaluationDate(tradeDate);

            double spread = 0.015, spread1 = 0.030, spread2 = 0.040;
            DayCounter zcDayCounter = new Actual365Fixed();
            List<Date> dts = new List<Date>(3);
            List<double> hazardRates = new List<double>(3);

            dts.Add(tradeDate);
            hazardRates.Add(spread);

            dts.Add(tradeDate + new Period(5, TimeUnit.Years));
            hazardRates.Add(spread1);

            dts.Add(tradeDate + new Period(10, TimeUnit.Years));
            hazardRates.Add(spread2);

            RelinkableHandle<DefaultProbabilityTermStructure> hazardRateStructure = new RelinkableHandle<DefaultProbabilityTermStructure>();

            // Backward-flat interpolation applies each pillar's rate over the interval ending at
            // that pillar, so the first five years use 3% and survival to five years is about
            // exp(-0.15) = 0.86.
            hazardRateStructure.linkTo(
                  new InterpolatedHazardRateCurve<BackwardFlat>(dts, hazardRates,
                  zcDayCounter));


            //Bond

            Date bondValuationDate = cal.advance(tradeDate, new Period(-6, TimeUnit.Months), BusinessDayConvention.Following, false);
            // The bond window starts six months before the trade date and runs seven years, with
            // both dates moved to the next business day on the TARGET calendar.
            Date maturity = cal.advance(bondValuationDate, new Period(7, TimeUnit.Years), BusinessDayConvention.Following, false);

            int couponFreq = 12;
            double couponRate = 0.01;
            string couponBook = "ModifiedFollowing";

            double[] discountfactors = { 1.00, 0.99998, 0.9995, 0.9991, 0.982, 0.975, 0.961, 0.943 };
            double[] zcdates = { 42058, 42066, 42087, 42209, 43155, 43875, 44616, 45712 };

            Date  today = new Date(valuationDate);
            Date issueDate = new Date(bondValuationDate);
            Settings.setEvaluationDate(new Date(valuationDate));
            // Casting 12 gives monthly coupons, since the enum values equal payments per year.
            Frequency frequency = (Frequency)couponFreq;

            BusinessDayConvention businessdayconvention;
            Enum.TryParse<BusinessDayConvention>(couponBook, out businessdayconvention);
            double faceamt = 100;

            Handle<YieldTermStructure> zcCurve = CreateZcTermstructure(valuationDate, zcdates, discountfactors);


            IPricingEngine discountingEngine = new DiscountingBondEngine(zcCurve);

            // The coupon schedule starts at the valuation date rather than the issue date, is
            // generated backward from maturity and uses no holiday calendar.
            Schedule BondSchedule = new Schedule(today, new Date(maturity), new Period(frequency), new NullCalendar(), businessdayconvention, businessdayconvention, DateGeneration.Rule.Backward, false, null, null);
            // Uses two settlement days, 1 in the face-amount position and faceamt in the
            // redemption position, with Actual/Actual accrual.
            FixedRateBond sampleBond = new FixedRateBond(2, 1, BondSchedule, new List<double>() { couponRate }, new ActualActual(), businessdayconvention, faceamt, issueDate);

            sampleBond.setPricingEngine(discountingEngine);

            double cleanprice = sampleBond.cleanPrice();
            double dirtyprice = sampleBond.dirtyPrice();
            List<CashFlow> ss = sampleBond.cashflows();

            double OwnImpliedPrice = 0;


            // Applies the same weighting as GetBondPriceInternal, but without the spread term.
            for (int l = 0; l < ss.Count; l++)
            {
                //Only include cashflows that had not occur as of valuation Date
                if (!ss[l].hasOccurred(today, true) && !ss[l].tradingExCoupon(today))
                {
                    double cflow_amt, cflow_disc, cflow_sp;

                    cflow_amt = ss[l].amount();
                    cflow_disc = zcCurve.link.discount(ss[l].date());
                    cflow_sp = hazardRateStructure.link.survivalProbability(ss[l].date());

                    OwnImpliedPrice += cflow_amt * cflow_disc * cflow_sp;
                }


            }

            double prob = hazardRateStructure.link.survivalProbability(maturity);



        }

        /// <summary>
        /// Bootstraps a discount curve by treating each discount factor as the quoted price of a
        /// zero-coupon bond that pays 1.0 on its date, with settleDate as the start. Entries dated
        /// on or before settleDate are skipped, so a leading factor of 1.00 at the settle date
        /// never becomes an instrument. dates must be at least as long as discountfactors. The
        /// curve uses discount-factor traits with cubic interpolation and Actual/Actual time.
        /// </summary>
        private static Handle<YieldTermStructure> CreateZcTermstructure(int settleDate, double[] dates, double[] discountfactors)
        {

            Date startDate = new Date(settleDate);
            List<RateHelper> instruments = new List<RateHelper>(); YieldTermStructure interpCurve;

            for (int i = 0; i < discountfactors.GetLength(0); i++)
            {
                if (dates[i] <= settleDate) continue;
                Handle<Quote> price = new Handle<Quote>(new SimpleQuote(discountfactors[i]));
                // Serial dates are truncated to whole days.
                Date maturityDate = new Date((int)dates[i]);
                Schedule schedule = new Schedule(startDate, maturityDate, new Period(Frequency.Once), new NullCalendar(),
                                                 BusinessDayConvention.Unadjusted, BusinessDayConvention.Unadjusted,
                                                 DateGeneration.Rule.Backward, true);
                var vanillaHelper = new FixedRateBondHelper(price, 0, 1.0, schedule, new List<double>() { 0 },
                                     new ActualActual(), //QLNet.DayCounter dayCounter, 
                                     BusinessDayConvention.Unadjusted, // QLNet.BusinessDayConvention paymentConvention, 
                                     1.0, // double redemption, 
                                     startDate);


                instruments.Add(vanillaHelper);
            }

            interpCurve = new PiecewiseYieldCurve<Discount, Cubic>(startDate, instruments, new ActualActual());

            return new Handle<YieldTermStructure>(interpCurve);
        }

        /// <summary>
        /// Sets the global evaluation date to tradeDate, then builds a backward-flat hazard curve
        /// from parallel date and rate arrays under Actual/365 Fixed. Fractional serial dates are
        /// truncated to whole days. The returned handle is relinkable, so callers can swap the
        /// curve without rebuilding whatever holds the handle.
        /// </summary>
        public static RelinkableHandle<DefaultProbabilityTermStructure> CreateHazardRateTermStructure(int tradeDate, double[] dates, double[] hazardRates)
        {

            var term_dt = new Date(tradeDate);
            Settings.setEvaluationDate(term_dt);

            DayCounter day_count = new Actual365Fixed();

            List<Date> dts = new List<Date>(dates.Length);
            List<double> hzRt = new List<double>(hazardRates.Length);
            for (int i = 0; i < dates.Length; i++)
            {
                dts.Add(new Date((int)dates[i]));
                hzRt.Add(hazardRates[i]);
            }
            RelinkableHandle<DefaultProbabilityTermStructure> h_d_ts = new RelinkableHandle<DefaultProbabilityTermStructure>();

            h_d_ts.linkTo(
                new InterpolatedHazardRateCurve<BackwardFlat>(dts, hzRt,
                day_count));
            return h_d_ts;
        }


        /// <summary>
        /// Builds the pieces shared by pricing and spread solving. The convention name must match a
        /// BusinessDayConvention member exactly, or Enum.Parse throws, and frequency is cast
        /// straight to the enum, so 2 means semiannual. The hazard curve builder sets the
        /// evaluation date again, so both calls leave it at valuationDate.
        /// </summary>
        public static void InitBondAndTermStructures(int valuationDate, int maturity, double coupon, int frequency, string businessdayconvention, double[] zcdates, double[] discountfactors, int issuedate, double faceamt,
                                                    double[] defaultIntensityPegs, double[] hazardRates, 
                                                    out FixedRateBond bond , out Handle<YieldTermStructure> zcCurve, out RelinkableHandle<DefaultProbabilityTermStructure> hazardRateCurve)
        {


            //Bond stuff
            Date today = new Date(valuationDate);
            Date issueDate = new Date(issuedate);
            Settings.setEvaluationDate(new Date(valuationDate));
            Frequency couponFrequency = (Frequency)frequency;

            BusinessDayConvention convention = Enum.Parse<BusinessDayConvention>(businessdayconvention);

            Schedule BondSchedule = new Schedule(today, new Date(maturity), new Period(couponFrequency), new NullCalendar(), convention, convention, DateGeneration.Rule.Backward, false, null, null);

            // faceamt goes in the face-amount position and a fixed 100 in the redemption position,
            // so coupon amounts scale with faceamt.
            bond = new FixedRateBond(2, faceamt, BondSchedule, new List<double>() { coupon }, new ActualActual(), convention, 100, issueDate);


            //Discounting curve
            zcCurve = CreateZcTermstructure(valuationDate, zcdates, discountfactors);

            //Hazard rate curve
            hazardRateCurve = CreateHazardRateTermStructure(valuationDate, defaultIntensityPegs, hazardRates);

            //Link
            IPricingEngine discountingEngine = new DiscountingBondEngine(zcCurve);
            // The discounting engine prices on the zero curve alone; default risk enters only
            // through GetBondPriceInternal.
            bond.setPricingEngine(discountingEngine);

        }

        /// <summary>
        /// Sums amount times discount factor times survival probability times exp(-t·bondSpread),
        /// with t the Actual/365 Fixed years from the valuation date. It covers only cashflows that
        /// have not occurred and are not trading ex-coupon. For example, 101 paid in one year with
        /// discount 0.97, survival 0.98 and spread 0.01 adds about 95.06. A zero spread reduces
        /// this to the plain risky value.
        /// </summary>
        public static double GetBondPriceInternal(int valuationDate, List<CashFlow> cashFlows, 
                                                    Handle<YieldTermStructure> zcCurve, RelinkableHandle<DefaultProbabilityTermStructure> hazardRateCurve, 
                                                    double bondSpread)
        {

            DayCounter day_count = new Actual365Fixed();

            Date today = new Date(valuationDate);
            double IntrinsicBondValue = 0;


            for (int l = 0; l < cashFlows.Count; l++)
            {
                //Only include cashflows that had not occur as of valuation Date
                if (!cashFlows[l].hasOccurred(today, true) && !cashFlows[l].tradingExCoupon(today))
                {
                    Date dt = cashFlows[l].date();
                    double yrFrac = day_count.yearFraction(today, dt);

                    double cflow_amt = cashFlows[l].amount();
                    double cflow_disc = zcCurve.link.discount(dt);
                    double cflow_sp = hazardRateCurve.link.survivalProbability(dt);
                    
                    double bond_spr = Math.Exp(-yrFrac * bondSpread);
                    
                    
                    IntrinsicBondValue += cflow_amt * cflow_disc * cflow_sp * bond_spr;
                }
            }

            return IntrinsicBondValue;



        }

        /// <summary>
        /// Prices the bond with default risk and the given spread, in the same units as the
        /// cashflow amounts.
        /// </summary>
        public static double GetRiskyBondPrice(int valuationDate, int maturity, double coupon, int frequency, string businessdayconvention, double[] zcdates, double[] discountfactors, int issuedate, double faceamt,
                                                        double[] defaultIntensityPegs, double[] hazardRates, 
                                                         double bondSpread)
        {
            FixedRateBond bond; Handle<YieldTermStructure> zcCurve; RelinkableHandle<DefaultProbabilityTermStructure> hazardRateCurve;


            InitBondAndTermStructures(valuationDate, maturity, coupon, frequency, businessdayconvention, zcdates, discountfactors, issuedate, faceamt,
                                                        defaultIntensityPegs, hazardRates, out bond, out zcCurve, out hazardRateCurve);


            double cleanprice = bond.cleanPrice();
            List<CashFlow> cashFlows = bond.cashflows();


            //Risky bond
            double IntrinsicBondValue = GetBondPriceInternal(valuationDate, cashFlows, zcCurve, hazardRateCurve, bondSpread);



            return IntrinsicBondValue;



        }

        /// <summary>
        /// Solves for the spread that makes the risky present value equal bondPrice. The search
        /// starts from a zero spread with up to 100 iterations and a 0.0001 initial step, and
        /// returns the first fitted parameter.
        /// </summary>
        public static double GetRiskyBondSpread(int valuationDate, int maturity, double coupon, int frequency, string businessdayconvention, double[] zcdates, double[] discountfactors, int issuedate, double faceamt,
                                                double[] defaultIntensityPegs, double[] hazardRates,
                                                double bondPrice)
        {
            FixedRateBond bond; Handle<YieldTermStructure> zcCurve; RelinkableHandle<DefaultProbabilityTermStructure> hazardRateCurve;


            InitBondAndTermStructures(valuationDate, maturity, coupon, frequency, businessdayconvention, zcdates, discountfactors, issuedate, faceamt,
                                                        defaultIntensityPegs, hazardRates, out bond, out zcCurve, out hazardRateCurve);


            double cleanprice = bond.cleanPrice();
            List<CashFlow> cashFlows = bond.cashflows();

            double[] parameters = new double[1];
            //Numerical solver setup
            double[] FitParams = new double[1]; // these are the best fit parameters
            double FitResidual;
            //Setting up fitting parameters
            int numResiduals = 1;

            // The cashflows and curves reach SolverFunc through this object, because the solver
            // passes only an untyped input.
            FittingBondSpreadInput FittingFunctionInputs = new FittingBondSpreadInput(valuationDate, cashFlows, zcCurve, hazardRateCurve, bondPrice); //be careful to always include all fields
            int MaxIterations = 100;
            double initStepSize = 0.0001;

            RenroBex.GenericSolver.Solver(numResiduals, parameters, SolverFunc, out FitParams, out FitResidual, FittingFunctionInputs,
                                    MaxIterations, initStepSize);

            double impliedSpread = FitParams[0];

            return impliedSpread;



        }

        /// <summary>
        /// Computes the residual for the spread solve: risky present value at the trial spread
        /// minus the market price. For positive times a higher spread lowers the present value, so
        /// the residual falls as the spread rises.
        /// </summary>
        public static void SolverFunc(double[] parameters, double[] funcValuation, object input)
        {
            //DecomposeInputs
            FittingBondSpreadInput task = ((FittingBondSpreadInput)input);

            int valuationDate = task._valuationDate; List<CashFlow> cashFlows = task._cashflows;
            Handle<YieldTermStructure> zcCurve = task._zcCurve; RelinkableHandle<DefaultProbabilityTermStructure> hazardRateCurve = task._hazardRateCurve;
            double marketPrice = task._marketPrice;
            //Unpack parameters being fitted

            double bondSpread = parameters[0];

            //OWN MODEL

            double presentValue = GetBondPriceInternal(valuationDate, cashFlows, zcCurve, hazardRateCurve, bondSpread);


            funcValuation[0] = presentValue - marketPrice;

        }
    }


    /// <summary>
    /// Holds the fixed context of one spread solve; SolverFunc casts the solver's object input back
    /// to this type and reads each field.
    /// </summary>
    public class FittingBondSpreadInput
    {

        public int _valuationDate;
        public List<CashFlow> _cashflows;
        public Handle<YieldTermStructure> _zcCurve;
        public RelinkableHandle<DefaultProbabilityTermStructure> _hazardRateCurve;
        public double _marketPrice;


        public FittingBondSpreadInput(
            int valuationDate, 
            List<CashFlow> cashflows, 
            Handle<YieldTermStructure> zcCurve,
            RelinkableHandle<DefaultProbabilityTermStructure> hazardRateCurve,
           double marketPrice)
        {
            _valuationDate = valuationDate;
            _cashflows = cashflows; 
            _zcCurve = zcCurve; 
            _hazardRateCurve = hazardRateCurve; 
            _marketPrice = marketPrice; 


        }


    }
}

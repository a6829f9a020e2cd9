/*
 * Interpolates a Black vol from an expiry-by-strike grid with a QLNet variance surface, then
 * prices a European option on spot with a flat rate, a flat dividend yield and that vol. The grid
 * arrives as object arrays in the layout LoadVolSurface produces.
 */
using QLNet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenroBex
{
    public class EquityCallOption
    {
        /// <summary>
        /// Converts the inputs to dates, strikes and a matrix, builds a BlackVarianceSurface with
        /// default extrapolation on both sides, and reads the vol at the requested expiry and
        /// strike with extrapolation allowed.
        /// </summary>
        public static double getInterpolatedVol(double strikeInput, DateTime expiryInput, DateTime evaluationDate, object[] inputExpiries, object[] inputStrikes, object[,] inputVols)
        {
            //Data type conversion.
            Calendar calendar = new TARGET();
            DayCounter dc = new ActualActual();

            int localexpiryCount = inputExpiries.Length;
            int localstrikeCount  = inputStrikes.Length;

            // The input grid is indexed [expiry, strike], but the surface expects strikes as rows
            // and dates as columns, so the copy is transposed.
            var localVols = new Matrix(localstrikeCount, localexpiryCount);
            var localDates = new List<Date>();
            var localStrikes = new List<double>();
            for (int e = 0; e < localexpiryCount; e++) localDates.Add((Date)Convert.ToDateTime(inputExpiries[e]));
            for (int k = 0; k < localstrikeCount; k++) localStrikes.Add(Convert.ToDouble(inputStrikes[k]));
            for (int e = 0; e < localexpiryCount; e++) {
                for (int k = 0; k < localstrikeCount; k++) localVols[k, e] = Convert.ToDouble(inputVols[e, k]);
            }

            //Calibration of vol surface.
            var surface = new BlackVarianceSurface(evaluationDate, calendar, localDates, localStrikes, localVols, dc,
            BlackVarianceSurface.Extrapolation.InterpolatorDefaultExtrapolation, BlackVarianceSurface.Extrapolation.InterpolatorDefaultExtrapolation);
            
            //Interpolation from discrete vols.
            double interpolatedVol = surface.blackVol(expiryInput, strikeInput, true);
            return interpolatedVol;

        }
        /// <summary>
        /// Only "put" or "Put" selects a put; any other type text prices a call. The rate and
        /// dividend yield are flat continuous curves on Actual/365 Fixed, and the interpolated vol
        /// is held constant. Setting the evaluation date changes the global date that other QLNet
        /// code reads.
        /// </summary>
        public static double getBSPrice(double spot, string type, double domesticInterestRate, double divYield, double strikeInput, DateTime expiryInput, DateTime evaluationDate, object[] inputExpiries, object[] inputStrikes, object[,] inputVols)
        {
            var interpolatedVol = getInterpolatedVol(strikeInput, expiryInput, evaluationDate, inputExpiries, inputStrikes, inputVols);
            
            //Pricing Engine.
            Option.Type OptionType = Option.Type.Call;
            if (type.Equals("put") || type.Equals("Put"))
            {
                OptionType = Option.Type.Put;
            }
            var dc = new Actual365Fixed();
            Settings.setEvaluationDate(evaluationDate);
            Exercise exercise = new EuropeanExercise(expiryInput);
            var calendar = new TARGET();
            StrikedTypePayoff payoff = new PlainVanillaPayoff(OptionType, strikeInput);
            VanillaOption option = new VanillaOption(payoff, exercise);
            var r = new Handle<YieldTermStructure>(new FlatForward(evaluationDate, domesticInterestRate, dc));
            var divTS = new Handle<YieldTermStructure>(new FlatForward(evaluationDate, divYield, dc));
            var flatVolTS = new Handle<BlackVolTermStructure>(new BlackConstantVol(evaluationDate, calendar, interpolatedVol, dc));
            var quote = new Handle<Quote>(new SimpleQuote(spot));
            var process2 = new BlackScholesMertonProcess(quote, divTS, r, flatVolTS);

            option.setPricingEngine(new AnalyticEuropeanEngine(process2));

            double prcE = option.NPV();

            return prcE;
        }
    }

}

/*
 * Computes Black-model greeks by bumping and revaluing with ClosedFormFormulas.BlackFormula, then
 * lays them out as a two-row table. GetGreeks must run first; otherwise GenerateExcelOutput
 * returns the default zeros.
 */
using QLNet;
using System;


namespace RenroBex
{
    public class OptionGreeks
    {

        public double vega;
        public double stickyStrikeDelta;
        public double stickyMoneynessDelta;
        public double impliedTreeDelta;
        public double gamma;
        public double theta;
        public double pv;


        public void GetGreeks(double fwd, double strike, double vol, double vol_stickymoneyness, double vol_impliedtree, double r, DateTime valuationDate, DateTime expiry, string putcallFlag)
        {
            Date valuationDateBBG = new Date(valuationDate);
            DayCounter dc = new Actual365Fixed();

            double timeToMat = dc.yearFraction(valuationDateBBG, expiry);

            // Bumps are relative: a forward of 100 moves by 1 and a vol of 0.2 by 0.01. Each greek
            // is a raw price difference and is not divided by the bump.
            double fwdShift = 0.01 * fwd;
            double volshift = 0.05 * vol;

            //First get the original option price, and then re-evaluate the price after bumping
            pv = ClosedFormFormulas.BlackFormula(putcallFlag, fwd, strike, timeToMat, r, vol);

            stickyStrikeDelta = ClosedFormFormulas.BlackFormula(putcallFlag, fwd + fwdShift, strike, timeToMat, r, vol) - pv;
            // The sticky-moneyness and implied-tree deltas reprice the bumped forward with vols
            // supplied by the caller, while the sticky-strike delta keeps the vol unchanged.
            stickyMoneynessDelta = ClosedFormFormulas.BlackFormula(putcallFlag, fwd + fwdShift, strike, timeToMat, r, vol_stickymoneyness) - pv;
            impliedTreeDelta = ClosedFormFormulas.BlackFormula(putcallFlag, fwd + fwdShift, strike, timeToMat, r, vol_impliedtree) - pv;

            vega = ClosedFormFormulas.BlackFormula(putcallFlag, fwd, strike, timeToMat, r, vol + volshift) - pv;

            // This is a central second difference, P(F-h) + P(F+h) - 2P(F), which is also not
            // divided by h².
            gamma = ClosedFormFormulas.BlackFormula(putcallFlag, fwd - fwdShift, strike, timeToMat, r, vol) + ClosedFormFormulas.BlackFormula(putcallFlag, fwd + fwdShift, strike, timeToMat, r, vol) - 2.0 * pv;

            DateTime onedaylater = DateFuncs.AddIntervalToDate(valuationDate, "1d");

            double timeToMatOneDayLater = dc.yearFraction(new Date(onedaylater), expiry);

            // Theta is the change in price when the valuation date moves forward by the "1d"
            // interval, with everything else held fixed.
            theta = ClosedFormFormulas.BlackFormula(putcallFlag, fwd, strike, timeToMatOneDayLater, r, vol) - pv;


        }

        public object[,] GenerateExcelOutput()
        {

            object[,] output = new object[2,7];

            output[0, 0] = "PV";
            output[0, 1] = "StickyStrikeDelta";
            output[0, 2] = "StickyMoneynessDelta";
            // This column holds impliedTreeDelta.
            output[0, 3] = "LocalVolDelta";
            output[0, 4] = "Vega";
            output[0, 5] = "Gamma";
            output[0, 6] = "Theta";

            output[1, 0] = pv;
            output[1, 1] = stickyStrikeDelta;
            output[1, 2] = stickyMoneynessDelta;
            output[1, 3] = impliedTreeDelta;
            output[1, 4] = vega;
            output[1, 5] = gamma;
            output[1, 6] = theta;

            return output;

        }


    }

}

/*
 * Calibrates a seven-parameter smile to market vols at one maturity.
 * CalibrateFullFactorParameticVol finds the ATM vol at the forward, normalizes the strikes, and
 * hands SolverFuncFull to GenericSolver's Levenberg-Marquardt fit. The fit returns the parameters,
 * and the result also records the sum of squared residuals.
 */
using System;
using RenroBex;

namespace RenroBex
{
    public class FullFactorParametricVolCalib
    {

        public static FullFactorParametricVolFittingResult CalibrateFullFactorParameticVol(double fwd, double[] strikes, double[] volatilities, double maturity)
        {

            // Strikes must be ascending, and the forward must be at least the first strike and
            // below the last, so that index1 - 1 and index1 bracket it. Otherwise FindIndex gives
            // 0 or -1 and the array reads go out of range.
            int index1 = Array.FindIndex(strikes, x => x > fwd); //index2 = index1 - 1

            double atmvol = CommonFunctions.LinInterpolate(strikes[index1 - 1], strikes[index1], volatilities[index1 - 1], volatilities[index1], fwd);

            int numFittingPts = strikes.Length;
            double[] normalStrikes = CommonFunctions.NormalizeStrikes(strikes, fwd, atmvol, maturity);//normal strikes

            double[] StartingPoint = { -1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0 };//The parameters are skew, Smile,p1,p2,c1,c2,c3
            double[] slnArray = new double[7];
            double error;

            FittingInput inputvalues = new FittingInput(volatilities, normalStrikes, atmvol);

            // The fit uses one residual per market strike. The solver runs with its defaults: 100
            // iterations, a 0.0001 initial step and no bounds.
            GenericSolver.Solver(numFittingPts, StartingPoint, FullFactorParametricVolCalib.SolverFuncFull, out slnArray, out error, inputvalues);

            FullFactorParametricVolFittingResult fittingresult = new FullFactorParametricVolFittingResult()
            {
                atmV = atmvol,
                fitError = error,
                numPointsFit = numFittingPts,
                skew = slnArray[0],
                smile = slnArray[1],
                p1 = slnArray[2],
                p2 = slnArray[3],
                c1 = slnArray[4],
                c2 = slnArray[5],
                c3 = slnArray[6]
            };


            return fittingresult;

        }

        /// <summary>
        /// Residual i is the model vol at normalized strike i minus market vol i. The input object
        /// must be the FittingInput built by the caller, or the cast throws.
        /// </summary>
        public static void SolverFuncFull(double[] parameters, double[] funcValuation, object input)
        {

            FittingInput fitinput = (FittingInput)input;

            double skew = parameters[0];
            double smile = parameters[1];
            double p1 = parameters[2];
            double p2 = parameters[3];
            double c1 = parameters[4];
            double c2 = parameters[5];
            double c3 = parameters[6];


            FullFactorVol volfitting = new FullFactorVol(fitinput.atmV, skew, smile, p1, p2, c1, c2, c3);

            for (int i = 0; i < funcValuation.Length; i++)
            {
                double VolToFit = volfitting.GetVolFromNormalilzedStrike(fitinput.NormalStrikes[i]);
                funcValuation[i] = VolToFit - fitinput.Volatilities[i];
            }

        }

    }

}

/*
 * Fits the skew and smile of the BasicParametricVol formula to quoted volatilities.
 * CalibrateBasicParameticVol interpolates an at-the-money level at fwd, normalises the strikes and
 * hands SolverFunc to GenericSolver. The solver calls SolverFunc with trial parameters, and
 * SolverFunc reads the quotes from the FittingInput passed back to it and writes one residual per
 * strike. The ATM level stays fixed during the fit, so only two parameters move.
 */
using System;

namespace RenroBex
{
    public class BasicParametricVolCalib
    {

        public static BasicParametricVolFittingResult CalibrateBasicParameticVol(double fwd, double[] strikes,
                                                                double[] volatilities, double maturity)
        {
            //find index of first element bigger than fwd
            int indexfirst = Array.FindIndex(strikes, x => x > fwd);
            //interpolate flat vol at fwd
            double N_ATMV = CommonFunctions.LinInterpolate(strikes[indexfirst - 1], strikes[indexfirst],
                                           volatilities[indexfirst - 1], volatilities[indexfirst], fwd);
            //number of points intot the volatilitis
            int N_POINTS = strikes.Length;

            // The interpolation above needs strikes sorted ascending, with at least one at or
            // below fwd and one above it, so that indexfirst − 1 and indexfirst are valid indices.
            double[] normalstrikes = CommonFunctions.NormalizeStrikes(strikes, fwd, N_ATMV, maturity);

            double[] startparam = { 0, 0 };
            double[] finalparam = new double[2];

            double error;

            FittingInput input = new FittingInput(volatilities, normalstrikes, N_ATMV);
            // One residual per quote, up to 100 iterations with step 0.0001, starting from a
            // flat smile.
            GenericSolver.Solver(N_POINTS, startparam, SolverFunc, out finalparam, out error,
                                         input,100, 0.0001, null, null, null, null);

            //Fitting result can be returned
            BasicParametricVolFittingResult result = new BasicParametricVolFittingResult()
            {
                atmV = N_ATMV,
                fitError = error,
                numPointsFit = N_POINTS,
                skew = finalparam[0],
                smile = finalparam[1]
            };

            return result;

        }
        public static void SolverFunc(double[] parameters, double[] funcValuation, object input)
        {

            FittingInput fitinput = (FittingInput)input;

            double skewval = parameters[0];
            double smileval = parameters[1];
    

            // funcValuation has one slot per quote (N_POINTS), so NormalStrikes and Volatilities
            // must be at least that long. Each residual is fitted minus quoted vol, so a positive
            // value means the model is too high.
            for (int i = 0; i < funcValuation.Length; i++)
            {

                double volFit = BasicParametricVol.GetVolFromNormalilzedStrike(fitinput.NormalStrikes[i], fitinput.atmV,
                                                                                    skewval, smileval);
                funcValuation[i] = volFit - fitinput.Volatilities[i];

            }
       }

    }

    public class FittingInput
    {
        public double[] Volatilities;
        public double[] NormalStrikes;
        public double atmV;

        public FittingInput(double[] vols, double[] normalstrikes, double atmVol)
        {
            this.Volatilities = vols;
            this.NormalStrikes = normalstrikes;
            this.atmV = atmVol;
        }
    }
}

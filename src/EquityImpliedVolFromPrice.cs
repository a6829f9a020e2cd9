/*
 * Finds the Black vol that reproduces a target option price by letting the generic solver vary one
 * parameter, starting at 0.25. FittingInputEqOption carries the fixed flag, forward, strike, time
 * and rate to the residual function.
 */
using QLNet;

namespace RenroBex
{
    public class EquityImpliedVolFromPrice
    {
        public static double CalibrateImpliedVol(string CallPutFlag,double Fwd,double X,double T, double r, double price)
        {
            double[] parameters = new double[] { 0.25 };
            //Numerical solver setup
            double[] FitParams = new double[1]; // these are the best fit parameters
            double FitResidual;
            //Setting up fitting parameters
            int numResiduals = 1;

            FittingInputEqOption FittingFunctionInputs = new FittingInputEqOption(CallPutFlag, Fwd, X, T, r, price);
            int MaxIterations = 100;
            double initStepSize = 0.0001;

            RenroBex.GenericSolver.Solver(numResiduals, parameters, SolverFuncEqOption, out FitParams, out FitResidual, FittingFunctionInputs,
                                    MaxIterations, initStepSize);

            return FitParams[0];
           
        }

        /// <summary>
        /// The residual is the Black price at the trial vol minus the target. Every entry of
        /// funcValuation gets the same value, and with one residual that is a single entry. The
        /// flag must be "c" or "p", because an empty flag makes BlackFormula throw.
        /// </summary>
        public static void SolverFuncEqOption(double[] parameters, double[] funcValuation, object input)
        {
            FittingInputEqOption task = ((FittingInputEqOption)input);


            //Unpack parameters being fitted

            double vol = parameters[0];

            for (int i = 0; i < funcValuation.Length; i++)
            {
                double px = ClosedFormFormulas.BlackFormula(task.callPutFlag, task.fwd, task.strike, task.t, task.r, vol);
                funcValuation[i] = px - task.targetPrice;
            }


        }
    }

    public class FittingInputEqOption
    {
        public string callPutFlag;
        public double fwd;
        public double strike;
        public double t;
        public double r;
        public double targetPrice;

        public FittingInputEqOption(string CallPutFlag, double Fwd, double X, double T, double R, double price)
        {

            callPutFlag = CallPutFlag;
            fwd = Fwd;
            strike = X;
            t = T;
            r = R;
            targetPrice = price;


        }
    }
}

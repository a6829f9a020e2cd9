using System.Collections.Generic;
using System.Linq;
using static alglib;


namespace RenroBex
{
    public class GenericSolver
    {
        //funcEvaluationMethod: method to evaluate the library function to calibrate - signature defined in alglib library


        public static void Solver(int numData, double[] startingPoint, ndimensional_fvec funcEvaluationMethod, out double[] bestFitSOln, out double error, object input = null, int mazIterations = 100, double initStepSize = 0.0001, IEnumerable<double> upperBounds = null, IEnumerable<double> lowerBounds = null, IEnumerable<double> weightingVector = null, IEnumerable<double> parameterScale = null)
        {

            // create algorithm object and optimize
            minlmstate state;
            // The starting point sets the parameter count; numData sets the residual count passed
            // to the function each call.
            minlmcreatev(numData, startingPoint, initStepSize, out state);//using "Levenberg-Marquardt"


            // Bounds apply only when both lower and upper are given; one alone is ignored.
            if (lowerBounds != null && upperBounds != null)
            {
                alglib.minlmsetbc(state, lowerBounds.ToArray(), upperBounds.ToArray());
            }

            if (parameterScale != null)
            {
                alglib.minlmsetscale(state, parameterScale.ToArray());
            }

            // Each residual is multiplied by its weight, so both the fit and the returned error
            // are weighted.
            if (weightingVector != null)
            {
                double[] weights = weightingVector.ToArray();
                ndimensional_fvec unweighted = funcEvaluationMethod;
                funcEvaluationMethod = (x, fi, obj) => { unweighted(x, fi, obj); for (int i = 0; i < fi.Length; i++) fi[i] *= weights[i]; };
            }



            // Stopping is controlled only by the iteration cap, because the zero tolerances
            // disable the other tests.
            minlmsetcond(state, 0.0, 0, 0, mazIterations);
            minlmoptimize(state, funcEvaluationMethod, null, input);

            minlmreport optimizationResultsReport;

            minlmresults(state, out bestFitSOln, out optimizationResultsReport);//get the least squares answer and solution report


            // The returned error is the sum of squared residuals at the solution, not the root
            // mean square.
            error = GetError(numData, bestFitSOln, funcEvaluationMethod, input);
        }

        public static double GetError(int numData, double[] param, ndimensional_fvec func, object input)
        {
            double[] outputSln = new double[numData];
            func.Invoke(param, outputSln, input);//calculating the error for good measure 

            return outputSln.Sum(x => (x * x));
        }
    }
}

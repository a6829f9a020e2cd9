// Stand-in for ALGLIB's Levenberg-Marquardt optimiser (minlm), which the package registry here does
// not serve. It holds only the members that GenericSolver calls and hands the fit itself to
// MathNet.Numerics' LevenbergMarquardtMinimizer: its fits are good fits, not ALGLIB's exact numbers.
#pragma warning disable CS8981 // ALGLIB's own lower-case names
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

public class alglib
{
    public delegate void ndimensional_fvec(double[] arg, double[] fi, object obj);
    public delegate void ndimensional_rep(double[] arg, double func, object obj);

    public class minlmstate
    {
        internal int m;
        internal double[] x;
        internal double diffstep;
        internal double[] lower, upper, scale;
        internal double epsg, epsf, epsx;
        internal int maxits;
    }

    /// <summary>
    /// This stub's report has no fields, unlike ALGLIB's minlmreport, which carries the iteration
    /// count and termination type.
    /// </summary>
    public class minlmreport
    {
    }

    public static void minlmcreatev(int m, double[] x, double diffstep, out minlmstate state)
    {
        state = new minlmstate { m = m, x = (double[])x.Clone(), diffstep = diffstep };
    }

    public static void minlmsetbc(minlmstate state, double[] bndl, double[] bndu)
    {
        state.lower = bndl;
        state.upper = bndu;
    }

    public static void minlmsetscale(minlmstate state, double[] s)
    {
        state.scale = s;
    }

    public static void minlmsetcond(minlmstate state, double epsg, double epsf, double epsx, int maxits)
    {
        state.epsg = epsg;
        state.epsf = epsf;
        state.epsx = epsx;
        state.maxits = maxits;
    }

    public static void minlmoptimize(minlmstate state, ndimensional_fvec fvec, ndimensional_rep rep, object obj)
    {
        Func<Vector<double>, double[]> residuals = p =>
        {
            double[] fi = new double[state.m];
            fvec(p.ToArray(), fi, obj);
            return fi;
        };
        // Jacobian by forward differences, each step diffstep times the parameter's scale.
        Func<Vector<double>, Vector<double>, Matrix<double>> jacobian = (p, t) =>
        {
            double[] f0 = residuals(p);
            Matrix<double> jac = Matrix<double>.Build.Dense(state.m, p.Count);
            for (int j = 0; j < p.Count; j++)
            {
                double h = state.diffstep * (state.scale == null ? 1.0 : state.scale[j]);
                Vector<double> shifted = p.Clone();
                shifted[j] += h;
                double[] f1 = residuals(shifted);
                for (int i = 0; i < state.m; i++)
                    jac[i, j] = (f1[i] - f0[i]) / h;
            }
            return jac;
        };
        // The residuals are the model's values against observations of zero.
        IObjectiveModel model = ObjectiveFunction.NonlinearModel(
            (p, t) => Vector<double>.Build.DenseOfArray(residuals(p)), jacobian,
            Vector<double>.Build.Dense(state.m, i => i), Vector<double>.Build.Dense(state.m));
        var minimizer = new LevenbergMarquardtMinimizer(gradientTolerance: Math.Max(state.epsg, 1E-15),
            stepTolerance: Math.Max(state.epsx, 1E-15), functionTolerance: Math.Max(state.epsf, 1E-15),
            maximumIterations: state.maxits > 0 ? state.maxits : -1);
        NonlinearMinimizationResult result = minimizer.FindMinimum(model, Vector<double>.Build.DenseOfArray(state.x),
            state.lower == null ? null : Vector<double>.Build.DenseOfArray(state.lower),
            state.upper == null ? null : Vector<double>.Build.DenseOfArray(state.upper),
            state.scale == null ? null : Vector<double>.Build.DenseOfArray(state.scale));
        state.x = result.MinimizingPoint.ToArray();
    }

    public static void minlmresults(minlmstate state, out double[] x, out minlmreport rep)
    {
        x = (double[])state.x.Clone();
        rep = new minlmreport();
    }
}

/*
 * Provides helpers for smile fitting: log-moneyness scaled by ATM vol times root maturity, and
 * straight-line interpolation between two points. For example, strike 110, forward 100, ATM vol
 * 0.2 and one year give about 0.477.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Linq;



namespace RenroBex
{
    public class CommonFunctions
    {
        public static double[] NormalizeStrikes(double[] strikes, double fwd, double atmV, double maturity)
        {
            return strikes.Select(strike => Math.Log(strike / fwd) / (atmV * Math.Sqrt(maturity))).ToArray();
        }

        public static double NormalizeStrike(double strike, double fwd, double atmV, double maturity)
        {
            return Math.Log(strike / fwd) / (atmV * Math.Sqrt(maturity));
        }
        /// <summary>
        /// x1 and x2 must differ; queries outside them extrapolate along the same line.
        /// </summary>
        public static double LinInterpolate(double x1, double x2, double y1, double y2, double query)
        {
            return (y1 * (x2 - query) + y2 * (query - x1)) / (x2 - x1);
        }
    }
}

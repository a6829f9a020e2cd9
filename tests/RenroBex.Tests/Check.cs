using System;
using MathNet.Numerics.Distributions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenroBex.Tests
{
    /// <summary>ExcelFuncs returns the exception text on failure: these first assert a number or block came back.</summary>
    static class Check
    {
        public static double Number(object cell)
        {
            Assert.True(cell is double, Convert.ToString(cell));
            return (double)cell;
        }

        public static object[,] Block(object cells)
        {
            Assert.True(cells is object[,], Convert.ToString(cells));
            return (object[,])cells;
        }

        /// <summary>Black's formula on a forward, discounted by df: the reference the prices are checked against.</summary>
        public static double Black(bool call, double fwd, double strike, double vol, double t, double df)
        {
            double d1 = (Math.Log(fwd / strike) + vol * vol * t / 2) / (vol * Math.Sqrt(t));
            double d2 = d1 - vol * Math.Sqrt(t);
            return call ? df * (fwd * Normal.CDF(0, 1, d1) - strike * Normal.CDF(0, 1, d2))
                        : df * (strike * Normal.CDF(0, 1, -d2) - fwd * Normal.CDF(0, 1, -d1));
        }
    }
}

/*
 * Exercises the add-in's functions that need no files. These cover greetings, date arithmetic,
 * evaluating and calibrating parametric smiles, the weighted least-squares solver, American option
 * prices, vol interpolation with a Black-Scholes price, portfolio vol and VaR, and the named
 * object store. ExcelFuncs returns results as objects, so numeric results pass through
 * Check.Number or Check.Block first. A failure then shows the returned error text rather than a
 * cast exception. Reference values are computed in the tests themselves, mostly with Check.Black,
 * and compared to a stated number of decimal places.
 */
using System;
using System.Linq;
using Xunit;

namespace RenroBex.Tests
{
    /// <summary>Jobs that take all their inputs from cells.</summary>
    public class CoreTests
    {
        /// <summary>
        /// Nine strikes around the forward of 101, shared by both calibration tests.
        /// </summary>
        static readonly double[] Strikes = { 70, 80, 90, 95, 100, 105, 110, 120, 130 };

        [Fact]
        public void SayHello_greets_the_name()
        {
            Assert.Equal("Hello Excel", ExcelFuncs.SayHello("Excel"));
        }

        [Fact]
        public void DateAdd_adds_days_weeks_months_years_and_falls_back_to_months()
        {
            DateTime d = new DateTime(2020, 1, 15);
            Assert.Equal(new DateTime(2020, 1, 18), ExcelFuncs.DateAdd(d, "3d"));
            Assert.Equal(new DateTime(2020, 1, 29), ExcelFuncs.DateAdd(d, "2w"));
            Assert.Equal(new DateTime(2020, 4, 15), ExcelFuncs.DateAdd(d, "3m"));
            Assert.Equal(new DateTime(2022, 1, 15), ExcelFuncs.DateAdd(d, "2y"));
            // An unknown unit letter falls back to months, so "1q" adds one month, not a quarter.
            Assert.Equal(new DateTime(2020, 2, 15), ExcelFuncs.DateAdd(d, "1q"));
        }

        [Fact]
        public void Parametric_vols_from_normalised_strike()
        {
            // The expected 0.2·sqrt(1.2) follows the form the calibration test's quotes use,
            // atm·sqrt(1 + skew·z + curvature·z²/2). At z = 1 that gives 1 + 0.1 + 0.2/2 = 1.2.
            Assert.Equal(0.2 * Math.Sqrt(1.2), Check.Number(ExcelFuncs.Get3FVolfromNormalizedStrike(1, 0.2, 0.1, 0.2)), 12);
            // At z = 0 every wing term vanishes and the full-factor vol is the ATM vol.
            Assert.Equal(0.2, Check.Number(ExcelFuncs.GetFullFactorVolfromNormalizedStrike(0, 0.2, -0.3, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5)), 12);
        }

        [Fact]
        public void Calibrate3FVol_fits_the_quoted_smile()
        {
            double fwd = 101, mat = 1.0;
            // The quotes are generated from that form with atm 0.2, skew -0.2 and curvature 0.5,
            // at z = ln(K/F)/0.2, so a good fit must recover them. With mat = 1, sqrt(mat) drops
            // out of z.
            double[] vols = Strikes.Select(k => 0.2 * Math.Sqrt(1 - 0.2 * Math.Log(k / fwd) / 0.2 + 0.5 * Math.Pow(Math.Log(k / fwd) / 0.2, 2) / 2)).ToArray();
            // The fit block has names in column 0 and values in column 1: the atm vol in row 0,
            // then "Skew", then the third parameter.
            object[,] fit = Check.Block(ExcelFuncs.Calibrate3FVolfromNormalizedStrike(fwd, Strikes, vols, mat));
            Assert.Equal("Skew", fit[1, 0]);
            for (int i = 0; i < Strikes.Length; i++)
            {
                // z is rebuilt from the fitted atm vol, in the same way the quotes were built.
                // Each refitted vol must equal its quote after both are rounded to two decimal
                // places.
                double z = Math.Log(Strikes[i] / fwd) / ((double)fit[0, 1] * Math.Sqrt(mat));
                Assert.Equal(vols[i], Check.Number(ExcelFuncs.Get3FVolfromNormalizedStrike(z, (double)fit[0, 1], (double)fit[1, 1], (double)fit[2, 1])), 2);
            }
        }

        [Fact]
        public void CalibrateFullVol_fits_the_quoted_smile()
        {
            double fwd = 101, mat = 0.5;
            // A hand-made smile that falls and then rises, for a half-year maturity. Eight fitted
            // values are read from column 1, and the first, the atm vol, normalises z.
            double[] vols = { 0.32, 0.27, 0.235, 0.22, 0.205, 0.195, 0.19, 0.188, 0.192 };
            object[,] fit = Check.Block(ExcelFuncs.CalibrateFullVol(fwd, Strikes, vols, mat));
            double[] p = Enumerable.Range(0, 8).Select(i => (double)fit[i, 1]).ToArray();
            for (int i = 0; i < Strikes.Length; i++)
            {
                double z = Math.Log(Strikes[i] / fwd) / (p[0] * Math.Sqrt(mat));
                double vol = Check.Number(ExcelFuncs.GetFullFactorVolfromNormalizedStrike(z, p[0], p[1], p[2], p[3], p[4], p[5], p[6], p[7]));
                // The tolerance is an absolute 0.005 in vol, half a vol point, for each of the
                // nine strikes.
                Assert.True(Math.Abs(vol - vols[i]) < 0.005, $"strike {Strikes[i]}: {vol} against {vols[i]}");
            }
        }

        [Fact]
        public void Solver_weights_its_residuals()
        {
            double[] fit;
            double error;
            // Residuals c and c - 1 weighted 2 and 1: 4c² + (c - 1)² is least at c = 0.2, where it is 0.8.
            GenericSolver.Solver(2, new[] { 0.5 }, (c, r, input) => { r[0] = c[0]; r[1] = c[0] - 1; }, out fit, out error, null, 100, 0.0001, null, null, new[] { 2.0, 1.0 });
            // Worked: at c = 0.2 the weighted residuals are 0.4 and -0.8, whose squares 0.16 and
            // 0.64 sum to the expected 0.8. The minimum comes from setting 8c + 2(c - 1) to zero.
            Assert.Equal(0.2, fit[0], 6);
            Assert.Equal(0.8, error, 9);
        }

        [Fact]
        public void AmericanOptionBJSPrice_put_beats_european_and_call_without_dividends_is_european()
        {
            // Priced as of a past date, for an expiry that is also past.
            DateTime start = new DateTime(2020, 1, 15), end = start.AddDays(365);
            // The price sits in cell [0,1] of the returned block. The valuation date and the
            // expiry are both past, so the price does not depend on today's date.
            double put = (double)Check.Block(ExcelFuncs.AmericanOptionBJSPrice(100, 105, start, end, "Put", 0.25, 0.0, 0.05, start))[0, 1];
            double call = (double)Check.Block(ExcelFuncs.AmericanOptionBJSPrice(100, 105, start, end, "Call", 0.25, 0.0, 0.05, start))[0, 1];
            // The forward 100/df = 100·e^0.05 ≈ 105.13 carries no dividend, only the 5% rate over
            // one year (365 days Act/365).
            double df = Math.Exp(-0.05);
            // Early exercise must add more than 0.1 to the European put. The call must match Black
            // to 6 places, because without dividends an American call is never exercised early.
            Assert.True(put > Check.Black(false, 100 / df, 105, 0.25, 1.0, df) + 0.1, $"American put {put}");
            Assert.Equal(Check.Black(true, 100 / df, 105, 0.25, 1.0, df), call, 6);
        }

        [Fact]
        public void AmericanPutBinomialPut_agrees_with_BJS_and_rises_with_a_dividend()
        {
            DateTime start = DateTime.Today;
            double bjs = (double)Check.Block(ExcelFuncs.AmericanOptionBJSPrice(100, 105, start, start.AddDays(365), "Put", 0.25, 0.0, 0.05, start))[0, 1];
            // The tree takes the time in years directly and uses 60 steps. The trailing arguments
            // are all zero here.
            double tree = Check.Number(ExcelFuncs.AmericanPutBinomialPut(100, 105, 1.0, 0.25, 0.05, 60, 0, 0, 0, 0, 0, 0, 0, 0));
            // Bjerksund-Stensland sits a little under the true American value.
            Assert.True(Math.Abs(tree - bjs) < 0.2, $"tree {tree} against BJS {bjs}");
            // Setting the first two trailing arguments to 3 and 0.5 adds the dividend. The put
            // must then gain more than 1, since a dividend lowers the stock's forward.
            double withDividend = Check.Number(ExcelFuncs.AmericanPutBinomialPut(100, 105, 1.0, 0.25, 0.05, 60, 3, 0.5, 0, 0, 0, 0, 0, 0));
            Assert.True(withDividend > tree + 1.0, $"with dividend {withDividend}, without {tree}");
        }

        [Fact]
        public void Interpolated_market_vol_and_equity_BS_price()
        {
            DateTime today = new DateTime(2020, 1, 15);
            object[] expiries = { today.AddDays(182), today.AddDays(365) };
            object[] strikes = { 90.0, 100.0, 110.0 };
            object[,] vols = { { 0.25, 0.22, 0.21 }, { 0.24, 0.21, 0.20 } };
            // The query falls exactly on the second expiry and the 100 strike, so it must return
            // the grid's 0.21 unchanged, to 10 places.
            Assert.Equal(0.21, Check.Number(ExcelFuncs.getInterpolatedMarketVol(100, today.AddDays(365), today, expiries, strikes, vols)), 10);

            double put = Check.Number(ExcelFuncs.getEquityBSPrice(100, "Put", 0.03, 0.01, 100, today.AddDays(365), today, expiries, strikes, vols));
            // With 0.03 and 0.01 the forward is 100·e^0.02, discounted at e^-0.03, and the vol is
            // the interpolated 0.21.
            Assert.Equal(Check.Black(false, 100 * Math.Exp(0.02), 100, 0.21, 1.0, Math.Exp(-0.03)), put, 6);
        }

        [Fact]
        public void GeVol_and_GeVar()
        {
            double[] a = { 0.01, -0.02, 0.015, 0.003, -0.007, 0.012 };
            double mean = a.Average();
            // Sample standard deviation, dividing by n - 1 = 5.
            double sd = Math.Sqrt(a.Sum(x => (x - mean) * (x - mean)) / (a.Length - 1));
            // Perfectly correlated series: the vol is the first series' own, annualised over TNA.
            Assert.Equal(sd * Math.Sqrt(252) / 2.0, Check.Number(ExcelFuncs.GeVol(a, a.Select(x => 3 * x + 1).ToArray(), 2.0)), 12);
            // A benchmark one below the portfolio everywhere puts every percentile one apart.
            Assert.Equal(100 * 1.0 / 4.0, Check.Number(ExcelFuncs.GeVar((double[])a.Clone(), a.Select(x => x - 1).ToArray(), 4.0, 5)), 9);
        }

        [Fact]
        public void Objects_are_created_kept_and_run_by_name()
        {
            object[,] input = { { "atmV", 0.2 }, { "skew", -0.1 } };
            // CreateObject takes a handle, an assembly name, a full type name and a block of field
            // names and values. It returns the handle under which the object is kept.
            Assert.Equal("vol1", ExcelFuncs.CreateObject("vol1", "RenroBex", "RenroBex.FullFactorParametricVolFittingResult", input));
            var kept = Assert.IsType<FullFactorParametricVolFittingResult>(ExcelFuncs.RetrieveObject("vol1"));
            Assert.Equal(-0.1, kept.skew);
            // Runs the named method on the stored object. GenerateExcelOutput lists the fields as
            // name/value rows: atmV 0.2, then skew -0.1.
            object[,] output = Check.Block(ExcelFuncs.RetrieveObjectAndRunMethod("vol1", "GenerateExcelOutput"));
            Assert.Equal(0.2, output[0, 1]);
            Assert.Equal(-0.1, output[1, 1]);
        }
    }
}

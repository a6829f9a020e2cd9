/*
 * Checks the curve, swap and bond functions that take their market data as arguments. The tests
 * cover zero rates bootstrapped from flat swap and OIS grids, a swap repriced at its own fair
 * rate, and the sample multi-curve bootstrap. They also cover bond and risky-bond prices that must
 * invert back to the spread they were priced at. The shared inputs are a flat 1.7% swap grid, a
 * flat 1.5% OIS grid, and a flat 2% continuous discount curve on pillars up to ten years.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RenroBex.Tests
{
    /// <summary>Curves, swaps, bonds and risky bonds whose market data come from cell ranges.</summary>
    public class CurveBondTests
    {
        static readonly DateTime Valuation = new DateTime(2020, 1, 15), Settlement = new DateTime(2020, 1, 17);
        /// <summary>
        /// The valuation date as a whole Excel serial day, passed as the trade date to the bond
        /// functions.
        /// </summary>
        static readonly int Trade = (int)Valuation.ToOADate();
        // Zero-coupon dates and discount factors of a flat 2% continuous curve.
        static readonly double[] ZcDates = new[] { 0, 1, 2, 3, 5, 7, 10 }.Select(y => Valuation.AddYears(y).ToOADate()).ToArray();
        /// <summary>
        /// Each discount factor is e^(-0.02·days/365), so pillar 0 gives exactly 1.
        /// </summary>
        static readonly double[] Dfs = ZcDates.Select(d => Math.Exp(-0.02 * (d - Trade) / 365)).ToArray();
        static readonly object[,] SwapsGrid = { { 0.017, "2Y", "Annual", "ModFol", "30/360" }, { 0.017, "5Y", "Annual", "ModFol", "30/360" }, { 0.017, "10Y", "Annual", "ModFol", "30/360" } };
        static readonly object[,] OisGrid = { { 0.015, "1Y" }, { 0.015, "2Y" }, { 0.015, "5Y" }, { 0.015, "10Y" } };

        [Fact]
        public void BuildirCurve_gives_the_zero_rates_of_flat_grids()
        {
            // Empty 1-by-1 blocks fill the deposit and futures ranges. PriceIrSwap below is given
            // null for the same ranges.
            object[,] curve = Check.Block(ExcelFuncs.BuildirCurve(Valuation, Settlement, "US", new object[1, 1], new object[1, 1], SwapsGrid, OisGrid));
            // One header row plus four pillar rows. Columns 0 and 1 hold the forecast curve's
            // dates and zero rates, and columns 2 and 3 the OIS curve's.
            Assert.Equal(5, curve.GetLength(0));
            Assert.Equal("Forecast Curve, ZeroRate", curve[0, 1]);
            for (int i = 1; i < 5; i++)
            {
                // The forecast curve has three pillars, one per swap quote, so its fourth row is
                // skipped. The OIS curve has four pillars.
                if (i < 4)
                    Assert.Equal(0.017, (double)curve[i, 1], 3);
                // The comparison rounds to 3 places, which absorbs any difference in compounding
                // or day count between the quotes and the zero rates.
                Assert.Equal(0.015, (double)curve[i, 3], 3);
            }
            // Pillar dates may fall within five days either side of the tenor date, leaving room
            // for business-day adjustment.
            Assert.InRange((DateTime)curve[2, 0], Settlement.AddYears(5).AddDays(-5), Settlement.AddYears(5).AddDays(5));
            Assert.InRange((DateTime)curve[4, 2], Settlement.AddYears(10).AddDays(-5), Settlement.AddYears(10).AddDays(5));
        }

        [Fact]
        public void PriceIrSwap_at_its_fair_rate_is_worth_nothing()
        {
            object[,] swap = new object[9, 2];
            swap[0, 0] = 1e6;
            swap[1, 0] = Settlement.ToOADate();
            swap[3, 0] = Settlement.AddYears(5).ToOADate();
            swap[7, 0] = "Semi";
            swap[8, 0] = 0.0;
            swap[8, 1] = 0.02;
            // A 2% fixed rate priced against 1.7% quotes. The block gives the NPV in [0,1] and the
            // fair rate in [1,1].
            object[,] priced = Check.Block(ExcelFuncs.PriceIrSwap(Valuation, Settlement, "US", null, null, SwapsGrid, OisGrid, swap));
            Assert.Equal("FairRate", priced[1, 0]);
            Assert.True((double)priced[0, 1] < -1000, "paying 2% against a 1.7% curve costs");
            // Fed back as the fixed rate, the fair rate must bring the NPV on a 1e6 notional to
            // zero after rounding to 4 places.
            swap[8, 1] = priced[1, 1];
            Assert.Equal(0.0, (double)Check.Block(ExcelFuncs.PriceIrSwap(Valuation, Settlement, "US", null, null, SwapsGrid, OisGrid, swap))[0, 1], 4);
        }

        [Fact]
        public void BootstrapAndPrice_values_the_spot_swap_against_the_5y_quote()
        {
            // BootstrapAndPrice prints a table. Console output goes to a StringWriter and is
            // restored in finally, so a throw cannot leave later tests writing into the capture.
            TextWriter console = Console.Out;
            StringWriter table = new StringWriter();
            Console.SetOut(table);
            object npv;
            try { npv = MultiCurveBootstrapper.BootstrapAndPrice(); }
            finally { Console.SetOut(console); }
            // Paying 4% where the 5-year swap rate is 4.43%: about 0.43% a year on 1e6 for five years, discounted.
            Assert.InRange(Check.Number(npv), 0.0043 * 1e6 * 4.0, 0.0043 * 1e6 * 5.0);
            // The table must contain a depo-swap line, and the last such line must show the 4.43%
            // rate that the NPV range assumes.
            Assert.Contains("depo-swap", table.ToString());
            Assert.Contains("4.43%", table.ToString().Split('\n').Last(l => l.Contains("depo-swap")));
        }

        [Fact]
        public void Bond_spread_of_the_price_at_a_spread_is_that_spread()
        {
            // A five-year bond issued a year before valuation, so some coupon dates fall before
            // the trade date.
            int maturity = (int)Valuation.AddYears(5).ToOADate(), issue = (int)Valuation.AddYears(-1).ToOADate();
            // The arguments are a 3% coupon, 2 payments a year, ModifiedFollowing, the curve
            // pillars and factors, the issue day, a face of 100, and a spread of 0.01.
            double price = Check.Number(ExcelFuncs.GetBondPriceFromSpread(Trade, maturity, 0.03, 2, "ModifiedFollowing", ZcDates, Dfs, issue, 100, 0.01));
            Assert.InRange(price, 95, 105);
            double spread = Check.Number(ExcelFuncs.GetBondzSpread(Trade, maturity, 0.03, 2, "ModifiedFollowing", ZcDates, Dfs, issue, 100, price));
            // The price adds the spread to the curve's semiannual rate; the spread comes back continuous.
            double semiannual = 2 * (Math.Exp(0.02 / 2) - 1);
            // Worked: 2% continuous is 2(e^0.01 - 1) ≈ 2.010% semiannual. Adding 1% gives 3.010%,
            // which is 2·ln(1.01505) ≈ 2.988% continuous, so the spread comes back as about
            // 0.988%.
            Assert.Equal(2 * Math.Log(1 + (semiannual + 0.01) / 2) - 0.02, spread, 6);
            // Prices are quoted per 100 of whatever face.
            Assert.Equal(price, Check.Number(ExcelFuncs.GetBondPriceFromSpread(Trade, maturity, 0.03, 2, "ModifiedFollowing", ZcDates, Dfs, issue, 250, 0.01)), 9);
            // Raising the face from 100 to 250 must leave both the price and the recovered spread
            // unchanged.
            Assert.Equal(spread, Check.Number(ExcelFuncs.GetBondzSpread(Trade, maturity, 0.03, 2, "ModifiedFollowing", ZcDates, Dfs, issue, 250, price)), 6);
        }

        [Fact]
        public void Risky_bond_spread_of_the_price_at_a_spread_is_that_spread()
        {
            int maturity = (int)Valuation.AddYears(5).ToOADate(), issue = (int)Valuation.AddYears(-1).ToOADate();
            // Hazard pegs as serial days at valuation, 3 years and 10 years, with rates of 1%,
            // 1.5% and 2%.
            double[] pegs = { Trade, Valuation.AddYears(3).ToOADate(), Valuation.AddYears(10).ToOADate() };
            double[] hazards = { 0.01, 0.015, 0.02 };
            double price = Check.Number(ExcelFuncs.GetRiskyBondPriceFromSpread(Trade, maturity, 0.04, 2, "ModifiedFollowing", ZcDates, Dfs, issue, 100, pegs, hazards, 0.005));
            Assert.InRange(price, 95, 110);
            // Unlike GetBondPriceFromSpread, this price scales with face: a face of 250 gives 2.5
            // times the face-100 price.
            Assert.Equal(2.5 * price, Check.Number(ExcelFuncs.GetRiskyBondPriceFromSpread(Trade, maturity, 0.04, 2, "ModifiedFollowing", ZcDates, Dfs, issue, 250, pegs, hazards, 0.005)), 9);
            // Given the face-100 price, GetCorpBondSpread must return the 0.005 spread the price
            // was built from.
            Assert.Equal(0.005, Check.Number(ExcelFuncs.GetCorpBondSpread(Trade, maturity, 0.04, 2, "ModifiedFollowing", ZcDates, Dfs, issue, 100, pegs, hazards, price)), 6);
        }

        [Fact]
        public void BuildHazardRateTermStructure_sample_runs_to_its_end()
        {
            // Only checks that the sample runs to its end without throwing. What it prints or
            // builds is not asserted.
            Assert.Null(Record.Exception(() => CreditLinkedCashflows.BuildHazardRateTermStructure()));
        }
    }
}

/*
 * Loads ACME's vol quotes before each test, then checks the loaded arrays, the per-expiry
 * calibration table, vol lookups by strike with an expiry or an interval, restrike vols, option
 * greeks, ATM vol and skew, and day-by-day ATM skew and ACME–BETA spread. Several calls are made
 * twice, once with DateTime expiries and once with OLE day numbers from OleExpiries, and the two
 * results must agree. Expected values come from the shared MarketData collection, whose static
 * members Valuation, VolExpiries, VolForwards, VolStrikes and QuotedVol describe the quotes the
 * loader reads.
 */
using System;
using System.Linq;
using Xunit;
using static RenroBex.Tests.MarketData;

namespace RenroBex.Tests
{
    /// <summary>Full-factor vol surfaces calibrated to the vol-data quotes (written by the MarketData fixture).</summary>
    [Collection("MarketData")]
    public class VolSurfaceTests
    {
        /// <summary>
        /// Parallel arrays filled by LoadVolData, one entry per quote, so index i gives the expiry,
        /// strike, vol and forward of the same quote.
        /// </summary>
        DateTime[] expiries;
        double[] strikes, vols, forwards;

        public VolSurfaceTests()
        {
            // xUnit builds a new instance for each test, so this load runs again before every
            // test; a return of 1 is required before any test body runs.
            Assert.Equal(1, ExcelFuncs.LoadVolData("ACME", Valuation, out expiries, out strikes, out vols, out forwards));
        }

        /// <summary>
        /// Converts each expiry to its OLE Automation day number, so the same quotes can be passed
        /// to the overloads that take expiries as doubles.
        /// </summary>
        double[] OleExpiries => expiries.Select(e => e.ToOADate()).ToArray();

        [Fact]
        public void LoadVolData_reads_every_quote_after_the_header()
        {
            // 27 quotes over 3 expiries is 9 strikes per expiry, ordered expiry by expiry, so
            // index 9 is the first strike of the second expiry.
            Assert.Equal(27, strikes.Length);
            Assert.Equal(VolExpiries[1], expiries[9]);
            Assert.Equal(VolForwards[1], forwards[9]);
            Assert.Equal(VolStrikes[0], strikes[9]);
            Assert.Equal(QuotedVol(1, 70), vols[9], 12);
        }

        [Fact]
        public void CalibrateDayVol_gives_a_row_per_expiry_from_dates_or_day_numbers()
        {
            object[,] fromDates = Check.Block(ExcelFuncs.CalibrateDayVol(Valuation, expiries, strikes, vols, forwards));
            object[,] fromDays = Check.Block(ExcelFuncs.CalibrateDayVol(Valuation, OleExpiries, strikes, vols, forwards));
            // One header row plus one row per expiry gives 4 rows; column 0 holds the expiry and
            // column 1 the forward.
            Assert.Equal(4, fromDates.GetLength(0));
            Assert.Equal("ATMV", fromDates[0, 2]);
            for (int e = 0; e < 3; e++)
            {
                Assert.Equal(VolExpiries[e], fromDates[e + 1, 0]);
                Assert.Equal(VolForwards[e], fromDates[e + 1, 1]);
                // The first ten columns of each expiry row must match whether the expiries went in
                // as dates or as day numbers.
                for (int c = 0; c < 10; c++)
                    Assert.Equal(fromDates[e + 1, c], fromDays[e + 1, c]);
            }
        }

        [Fact]
        public void Calibrated_surface_gives_back_the_quoted_vols()
        {
            for (int i = 0; i < strikes.Length; i++)
            {
                double vol = Check.Number(ExcelFuncs.GetVolFromStrikeAndExpiry(strikes[i], expiries[i], Valuation, expiries, strikes, vols, forwards));
                // Every quote must come back from the calibrated surface within 0.005 absolute
                // vol.
                Assert.True(Math.Abs(vol - vols[i]) < 0.005, $"{expiries[i]:d} strike {strikes[i]}: {vol} against {vols[i]}");
            }
            Assert.Equal(Check.Number(ExcelFuncs.GetVolFromStrikeAndExpiry(110, VolExpiries[1], Valuation, expiries, strikes, vols, forwards)),
                Check.Number(ExcelFuncs.GetVolFromStrikeAndExpiry(110, VolExpiries[1], Valuation, OleExpiries, strikes, vols, forwards)), 12);
            // The "6m" interval from Valuation lands on the second expiry, so the named-surface
            // lookup must match the 110 quote to 2 decimals.
            Assert.Equal(QuotedVol(1, 110), Check.Number(ExcelFuncs.GetVolFromStrikeAndInterval("ACME", 110, "6m", Valuation)), 2);
        }

        [Fact]
        public void Restrike_vol_moves_by_the_skew_in_opposite_directions()
        {
            double sticky = Check.Number(ExcelFuncs.GetRestrikeVolFromStrikeAndExpiry(0.05, "StickyStrike", 95, VolExpiries[1], Valuation, OleExpiries, strikes, vols, forwards));
            double moneyness = Check.Number(ExcelFuncs.GetRestrikeVolFromStrikeAndExpiry(0.05, "StickyMoneyness", 95, VolExpiries[1], Valuation, OleExpiries, strikes, vols, forwards));
            double tree = Check.Number(ExcelFuncs.GetRestrikeVolFromStrikeAndExpiry(0.05, "ImpliedTree", 95, VolExpiries[1], Valuation, OleExpiries, strikes, vols, forwards));
            Assert.Equal(Check.Number(ExcelFuncs.GetVolFromStrikeAndExpiry(95, VolExpiries[1], Valuation, OleExpiries, strikes, vols, forwards)), sticky, 12);
            // The sticky vol sits midway between the other two: if sticky moneyness is sticky − d,
            // the implied tree vol must be sticky + d.
            Assert.Equal(sticky, (moneyness + tree) / 2, 12);
            // Vol falls as the strike rises, so the skew is positive and sticky moneyness lowers the vol.
            Assert.True(moneyness < sticky - 0.001, $"sticky moneyness {moneyness}, sticky strike {sticky}");
        }

        [Fact]
        public void RunGetOptionGreeks_gives_a_header_and_a_row_per_option()
        {
            // Both options share the second expiry, passed as an OLE day number like the expiry
            // array.
            double sixMonths = VolExpiries[1].ToOADate();
            object[,] greeks = Check.Block(ExcelFuncs.RunGetOptionGreeks(new object[] { "c", "p" }, new[] { 100.0, 100.0 }, new[] { sixMonths, sixMonths },
                Valuation, OleExpiries, strikes, vols, forwards));
            // A header row plus one row each for the call and the put; column 0 holds the
            // undiscounted price and column 1 the delta.
            Assert.Equal(3, greeks.GetLength(0));
            Assert.Equal("StickyStrikeDelta", greeks[0, 1]);
            // Undiscounted call less put is the forward less the strike.
            Assert.Equal(VolForwards[1] - 100, (double)greeks[1, 0] - (double)greeks[2, 0], 6);
            Assert.True((double)greeks[1, 1] > 0 && (double)greeks[2, 1] < 0, "call delta up, put delta down");
            Assert.True((double)greeks[1, 4] > 0 && (double)greeks[1, 5] > 0 && (double)greeks[1, 6] < 0, "vega and gamma up, theta down");
        }

        [Fact]
        public void ATM_vol_and_skew_for_an_interval()
        {
            // At the forward the fitted smile is the ATM vol, read off the quotes between the strikes around it.
            double atm = QuotedVol(1, 100) + (QuotedVol(1, 105) - QuotedVol(1, 100)) * (VolForwards[1] - 100) / 5;
            Assert.Equal(atm, Check.Number(ExcelFuncs.GetATMVolFromInterval("ACME", "6m", Valuation)), 10);
            // The skew is a central difference over strikes 1% either side of the forward, so the
            // strike gap is 0.02 × f; with f = 100 that is strikes 101 and 99, 2 apart.
            double f = VolForwards[1];
            double up = Check.Number(ExcelFuncs.GetVolFromStrikeAndInterval("ACME", 1.01 * f, "6m", Valuation));
            double down = Check.Number(ExcelFuncs.GetVolFromStrikeAndInterval("ACME", 0.99 * f, "6m", Valuation));
            double skew = Check.Number(ExcelFuncs.GetATMSkewFromInterval("ACME", "6m", Valuation));
            Assert.Equal((up - down) / (0.02 * f), skew, 10);
            // A negative skew agrees with quotes whose vol falls as the strike rises.
            Assert.True(skew < 0);
        }

        [Fact]
        public void Historic_ATM_skew_and_spread_over_two_days()
        {
            DateTime second = Valuation.AddDays(1);
            object[,] skews = Check.Block(ExcelFuncs.GetHistoricATMSkewForInterval("ACME", "6m", Valuation, second));
            // Two days give two rows with no header row; column 0 holds the date and column 1 the
            // value.
            Assert.Equal(2, skews.GetLength(0));
            Assert.Equal(second, skews[1, 0]);
            // Each historic entry must equal the single-day skew computed for that date.
            Assert.Equal(Check.Number(ExcelFuncs.GetATMSkewFromInterval("ACME", "6m", second)), (double)skews[1, 1], 12);
            object[,] spreads = Check.Block(ExcelFuncs.GetHistoricATMSpreadForInterval("ACME", "BETA", "6m", Valuation, second));
            Assert.Equal(2, spreads.GetLength(0));
            // BETA's quotes sit 3% under ACME's on both days.
            Assert.Equal(0.03, (double)spreads[0, 1], 10);
            // A positive 0.03 follows from taking ACME's ATM vol less BETA's.
            Assert.Equal(0.03, (double)spreads[1, 1], 10);
        }
    }
}

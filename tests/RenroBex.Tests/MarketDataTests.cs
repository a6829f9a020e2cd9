/*
 * Tests the functions that load their market data from files. They cover CDS prices, equity option
 * prices and their bumped greeks, FX strikes from delta and FX option greeks, cash equity PV, bond
 * spreads, risks and cash flows, and swaps. They also cover time series and the error text
 * returned when a call fails. Through the MarketData collection, the fixture writes the files into
 * a temporary working directory before these tests run. Each test first calls MoveEvaluationDate,
 * so none depends on QLNet's global date left by another. Expected values are rebuilt from the
 * fixture's flat curves, vol quotes and constants.
 */
using System;
using System.Linq;
using Xunit;
using static RenroBex.Tests.MarketData;

namespace RenroBex.Tests
{
    /// <summary>Functions that read their market data from files (written by the MarketData fixture).</summary>
    [Collection("MarketData")]
    public class MarketDataTests
    {
        /// <summary>
        /// Act/365 years from valuation to expiry. The span holds a leap day, so T = 366/365,
        /// slightly over 1.
        /// </summary>
        static readonly double T = (ExpiryDay - Day) / 365.0;

        [Fact]
        public void CDS_buyer_and_seller_and_a_hazard_scenario()
        {
            MoveEvaluationDate();
            DateTime maturity = new DateTime(2025, 3, 20);
            // The arguments are the name, a 0.005 coupon, a quarterly schedule, maturity,
            // valuation date, 1e6 notional, side, trade day and currency. The side is passed as
            // "Buyer" and as lower-case "seller".
            double buyer = ExcelFuncs.GetCDSPrice("ACME", 0.005, "Quarterly", maturity, Valuation, 1e6, "Buyer", Day, "USD");
            double seller = ExcelFuncs.GetCDSPrice("ACME", 0.005, "Quarterly", maturity, Valuation, 1e6, "seller", Day, "USD");
            // Protection on hazards of 1.5-2% at 40% recovery is worth about 1% a year against a 0.5% coupon.
            Assert.InRange(buyer, 0.004 * 1e6 * 3, 0.006 * 1e6 * 5);
            // The seller's value must be exactly the buyer's negated, to 6 places.
            Assert.Equal(-buyer, seller, 6);
            // The scenario call adds two inputs, 0.005 and 0.0. The buyer's value must still stay
            // above 1000.
            Assert.True(Check.Number(ExcelFuncs.GetCDSScenarioPrice("ACME", 0.005, "Quarterly", maturity, Valuation, 1e6, "Buyer", Day, "USD", 0.005, 0.0)) > 1000);
        }

        [Fact]
        public void Equity_option_price_is_Black_on_the_forward_and_the_quoted_vol()
        {
            MoveEvaluationDate();
            // Strike 100 at the file's expiry reads vol 0.2 from the surface row and forward 101
            // from the forward file.
            double call = Check.Number(ExcelFuncs.GetEquityOptionPriceFromMarketData("ACME", 100, "Call", ExpiryDay, Day));
            // The curve's own time basis moves the rate by well under a basis point.
            Assert.Equal(Check.Black(true, EquityForward, 100, 0.2, T, Math.Exp(-Usd * T)), call, 0.001);
        }

        [Fact]
        public void Equity_option_delta_vega_and_IR_delta_are_the_bumped_price_differences()
        {
            MoveEvaluationDate();
            // The reference put is struck at 110, where the surface quotes 0.19. The flags "p",
            // "put" and "P" are each accepted as a put.
            Func<double, double, double, double> black = (fwd, vol, r) => Check.Black(false, fwd, 110, vol, T, Math.Exp(-r * T));
            double basePut = black(EquityForward, 0.19, Usd);
            // Delta is a difference, not a derivative: the price change when the forward rises by
            // 1%, compared after rounding to 3 places.
            Assert.Equal(black(EquityForward * 1.01, 0.19, Usd) - basePut, Check.Number(ExcelFuncs.GetEquityOptionDeltaFromMarketData("ACME", 110, "p", ExpiryDay, Day)), 3);
            // Vega is the price change for a 0.0001 rise in vol, with the forward and rate held.
            Assert.Equal(black(EquityForward, 0.1901, Usd) - basePut, Check.Number(ExcelFuncs.GetEquityOptionVegaFromMarketData("ACME", 110, "put", ExpiryDay, Day)), 5);
            // IR delta is the price change for a one-basis-point rise in the USD rate, with the
            // forward held at 101.
            Assert.Equal(black(EquityForward, 0.19, Usd + 0.0001) - basePut, Check.Number(ExcelFuncs.GetEquityOptionIRDeltaFromMarketData("ACME", 110, "P", ExpiryDay, Day)), 5);
        }

        [Fact]
        public void Equity_model_vol_of_a_price_reprices_to_it()
        {
            MoveEvaluationDate();
            double price = Check.Number(ExcelFuncs.GetEquityOptionPriceFromMarketData("ACME", 90, "call", ExpiryDay, Day));
            // Strike 90 reads 0.22 from the surface, so inverting the model price must give back
            // 0.22 to 4 places.
            Assert.Equal(0.22, Check.Number(ExcelFuncs.GetEquityOptionModelVolFromMarketData("ACME", 90, "call", ExpiryDay, Day, price)), 4);
        }

        [Fact]
        public void Strike_from_spot_delta_for_a_call_and_a_put()
        {
            MoveEvaluationDate();
            // The checks use spot deltas: a call's is dfEur·N(d1) and a put's -dfEur·N(-d1). Both
            // use the 0.07 vol and the leap-year T.
            double dfUsd = Math.Exp(-Usd * T), dfEur = Math.Exp(-Eur * T), stdDev = 0.07 * Math.Sqrt(T);
            // d1 uses the forward FxSpot·dfEur/dfUsd over the strike k.
            Func<double, double> d1 = k => (Math.Log(FxSpot * dfEur / (dfUsd * k)) + stdDev * stdDev / 2) / stdDev;
            double callStrike = Check.Number(ExcelFuncs.GetStrikeFromDelta(0.25, FxSpot, "USD", "EUR", Day, ExpiryDay, 0.07, "call"));
            double putStrike = Check.Number(ExcelFuncs.GetStrikeFromDelta(-0.25, FxSpot, "USD", "EUR", Day, ExpiryDay, 0.07, "Put"));
            // Each returned strike, put back through d1, must reproduce its requested delta of
            // +0.25 or -0.25 to 3 places.
            Assert.Equal(0.25, dfEur * MathNet.Numerics.Distributions.Normal.CDF(0, 1, d1(callStrike)), 3);
            Assert.Equal(-0.25, -dfEur * MathNet.Numerics.Distributions.Normal.CDF(0, 1, -d1(putStrike)), 3);
        }

        [Fact]
        public void Cash_equity_PV_in_its_own_and_a_base_currency()
        {
            MoveEvaluationDate();
            // Ten shares at the file's spot of 100 make 1000. Asking for EUR instead divides by
            // the EURUSD spot of 1.11.
            Assert.Equal(1000.0, Check.Number(ExcelFuncs.getCashEquityPVFromMktData(10, "ACME", "2020-01-15", "USD")), 9);
            Assert.Equal(1000.0 / FxSpot, Check.Number(ExcelFuncs.getCashEquityPVFromMktData(10, "ACME", "2020-01-15", "USD", "EUR")), 9);
        }

        [Fact]
        public void FX_option_price_and_its_bumped_greeks()
        {
            MoveEvaluationDate();
            // The reference is a call on 1e6 EUR at strike 1.1, with forward spot·e^((rUsd -
            // rEur)T) and discounting on the USD rate. The 0.07 vol is the file's quote at 1.1.
            Func<double, double, double, double, double> price = (spot, rUsd, rEur, vol) =>
                1e6 * Check.Black(true, spot * Math.Exp((rUsd - rEur) * T), 1.1, vol, T, Math.Exp(-rUsd * T));
            double basePrice = price(FxSpot, Usd, Eur, 0.07);
            Assert.Equal(basePrice, Check.Number(ExcelFuncs.getFXOptionPriceFromMktData(Valuation, "Call", "EURUSD", 1.1, Expiry, 1e6)), 4);
            // Each greek is a bumped price minus the base price. Vega bumps the vol by 0.0001.
            Assert.Equal(price(FxSpot, Usd, Eur, 0.0701) - basePrice, Check.Number(ExcelFuncs.getFXOptionVegaFromMktData(Valuation, "Call", "EURUSD", 1.1, Expiry, 1e6)), 4);
            // Spot delta bumps the 1.11 spot by 0.0001, not by 1%.
            Assert.Equal(price(FxSpot + 0.0001, Usd, Eur, 0.07) - basePrice, Check.Number(ExcelFuncs.getFXOptionSpotDeltaFromMktData(Valuation, "Call", "EURUSD", 1.1, Expiry, 1e6)), 4);
            // The domestic USD rate is bumped by 0.00001, ten times less than the foreign bump
            // below.
            Assert.Equal(price(FxSpot, Usd + 0.00001, Eur, 0.07) - basePrice, Check.Number(ExcelFuncs.getFXOptionDomIRDeltaFromMktData(Valuation, "Call", "EURUSD", 1.1, Expiry, 1e6)), 4);
            // The foreign EUR rate is bumped by 0.0001.
            Assert.Equal(price(FxSpot, Usd, Eur + 0.0001, 0.07) - basePrice, Check.Number(ExcelFuncs.getFXOptionForIRDeltaFromMktData(Valuation, "Call", "EURUSD", 1.1, Expiry, 1e6)), 4);
        }

        [Fact]
        public void Bond_z_spread_and_its_cash_flow_block()
        {
            MoveEvaluationDate();
            // ActualActual time from settlement (17 Jan 2020) to maturity is 4.9947 years, not 5.
            Assert.Equal(0.01 * 5.0 / 4.9947, Check.Number(ExcelFuncs.GetBondzSpreadFromMarketData(Day, "ZC2025", 1e6)), 5);
            // Passing true as the fourth argument returns the bond's cash-flow block instead of
            // the spread.
            object[,] flows = Check.Block(ExcelFuncs.GetBondzSpreadFromMarketData(Day, "ZC2025", 1e6, true));
            // Column 3 holds discount factors. Row 2 is a flow a year before valuation, with
            // factor 0. Rows 3 to 7 are the yearly dates through maturity, discounted on the flat
            // USD curve.
            Assert.Equal("Discfact", flows[0, 3]);
            Assert.Equal(new DateTime(2019, 1, 15).ToOADate(), flows[2, 0]);
            Assert.Equal(0, flows[2, 3]);
            Assert.Equal(Df(Usd, new DateTime(2021, 1, 15)), (double)flows[3, 3], 8);
            Assert.Equal(Df(Usd, new DateTime(2025, 1, 15)), (double)flows[7, 3], 8);
        }

        [Fact]
        public void Zero_bond_duration_and_convexity_are_its_life_and_its_square()
        {
            MoveEvaluationDate();
            // A zero-coupon bond's duration equals its ActualActual life of 4.9947 years, and its
            // convexity that life squared, about 24.947.
            Assert.Equal(4.9947, Check.Number(ExcelFuncs.GetBondDurationFromMktData(Day, "ZC2025")), 3);
            Assert.Equal(4.9947 * 4.9947, Check.Number(ExcelFuncs.GetBondConvexityFromMktData(Day, "ZC2025")), 2);
        }

        [Fact]
        public void Bond_PV_curve_and_spread_risks()
        {
            MoveEvaluationDate();
            // The PV is the notional times the file's quoted price, with no division by 100.
            Assert.Equal(1e6 * ZeroBondPrice, Check.Number(ExcelFuncs.GetBondPVFromMarketData(Day, "ZC2025", 1e6)), 6);
            // At zero spread the bond is worth DF(maturity) / DF(settlement); a parallel shift s scales that by exp(-5 s).
            double atCurve = 100 * Df(Usd, new DateTime(2025, 1, 15)) / Df(Usd, Valuation.AddDays(2));
            // A one-basis-point parallel rise scales the at-curve price by e^(-0.0005) - 1 ≈
            // -0.05%. Precision 0 compares after rounding to whole units.
            Assert.Equal(1e6 * atCurve * (Math.Exp(-5 * 0.0001) - 1), Check.Number(ExcelFuncs.GetBondIRDeltaFromMarketData(Day, "ZC2025", 1e6)), 0);
            // A +1% curve scenario, with a tolerance of 100 on the 1e6 notional.
            Assert.Equal(1e6 * atCurve * (Math.Exp(-5 * 0.01) - 1), Check.Number(ExcelFuncs.GetBondScenarioPVForIRCurve(Day, "ZC2025", 1e6, 0.01)), 100.0);
            // The spread risk uses the 4.9947-year life and the quoted price, whereas the IR delta
            // above uses 5 years and the zero-spread price.
            Assert.Equal(1e6 * ZeroBondPrice * (Math.Exp(-4.9947 * 0.0001) - 1), Check.Number(ExcelFuncs.GetBondzSpreadRiskFromMarketData(Day, "ZC2025", 1e6, 0.0001)), 0);
        }

        /// <summary>
        /// Builds the swap block: 1e6 notional, start two days after valuation, end five years on,
        /// "Annual" and "Semi" in row 7, and the fixed rate in row 8 column 1.
        /// </summary>
        static object[,] Swap(double fixedRate)
        {
            object[,] swap = new object[9, 2];
            swap[0, 0] = 1e6;
            swap[1, 0] = Valuation.AddDays(2).ToOADate();
            swap[3, 0] = new DateTime(2025, 1, 15).ToOADate();
            swap[7, 0] = "Annual";
            swap[7, 1] = "Semi";
            swap[8, 0] = 0.0;
            swap[8, 1] = fixedRate;
            return swap;
        }

        [Fact]
        public void Swap_from_market_data_is_its_floating_leg_less_its_fixed_leg()
        {
            MoveEvaluationDate();
            // On one flat curve the floating leg is worth DF(start) - DF(maturity); the fixed leg pays 1% Act/360 a year.
            DateTime start = Valuation.AddDays(2);
            // The annuity sums each yearly period's Act/360 accrual times the USD discount factor
            // at its end. A period holding a leap day accrues 366/360.
            double annuity = Enumerable.Range(1, 5).Sum(y => (start.AddYears(y) - start.AddYears(y - 1)).Days / 360.0 * Df(Usd, start.AddYears(y)));
            double npv = Check.Number(ExcelFuncs.PriceIrSwapFromMktData(Day, "US", Swap(0.01)));
            // The tolerance is 100 on a 1e6 notional.
            Assert.Equal(1e6 * (Df(Usd, start) - Df(Usd, Valuation.AddYears(5)) - 0.01 * annuity), npv, 100.0);
        }

        [Fact]
        public void Swap_one_row_layout_scenario_and_IR_delta()
        {
            MoveEvaluationDate();
            object[,] block = Swap(0.015);
            // Flattens the block into one Excel row of seventeen cells: column 0's nine cells,
            // then column 1's rows 1 to 8. Cell [0,1] is left out.
            object[] row = Enumerable.Range(0, 9).Select(i => block[i, 0]).Concat(Enumerable.Range(1, 8).Select(i => block[i, 1])).ToArray();
            double npv = Check.Number(ExcelFuncs.PriceIrSwapFromMktData(Day, "US", block));
            Assert.Equal(npv, Check.Number(ExcelFuncs.PriceIrSwapFromMktDataExcel(Day, "US", row)), 6);
            // The scenario returns the NPV after a 0.0001 shift, not the change in NPV.
            double bumped = Check.Number(ExcelFuncs.GetIrSwapScenarioPVFromMktDataExcel(Day, "US", row, 0.0001));
            Assert.True(bumped > npv + 100, "a payer gains when rates rise");
            // The Bump1bp files are the Base curves one basis point up, the same move as the 0.0001 scenario.
            Assert.Equal(bumped - npv, Check.Number(ExcelFuncs.GetIrDeltaForIrSwapFromMktData(Day, "US", block)), 4);
        }

        [Fact]
        public void Time_series_skips_the_weekend()
        {
            MoveEvaluationDate();
            // Asks for a Friday through the following Tuesday. The file holds weekdays only, so
            // the weekend days are absent.
            object[,] series = Check.Block(ExcelFuncs.GetTimeSeries(new DateTime(2020, 1, 17), new DateTime(2020, 1, 21), "Equity", "ACME"));
            // Column 0 holds OLE serial dates, turned back into dates with FromOADate.
            Assert.Equal(new[] { 17, 20, 21 }, Enumerable.Range(0, series.GetLength(0)).Select(i => DateTime.FromOADate((double)series[i, 0]).Day));
            // The file's value on each day is the day of the month.
            Assert.Equal(new object[] { 17.0, 20.0, 21.0 }, Enumerable.Range(0, series.GetLength(0)).Select(i => series[i, 1]));
        }

        [Fact]
        public void Error_paths_return_their_text()
        {
            MoveEvaluationDate();
            // No files exist for Day + 1, so loading fails and the exception text comes back as a
            // string.
            Assert.Contains("FileNotFoundException", (string)ExcelFuncs.GetEquityOptionPriceFromMarketData("ACME", 100, "call", ExpiryDay, Day + 1));
            Assert.Contains("Isin not found", (string)ExcelFuncs.GetBondPVFromMarketData(Day, "XX0000", 1));
            Assert.Contains("not found for underlying", (string)ExcelFuncs.getCashEquityPVFromMktData(1, "NOPE", "2020-01-15", "USD"));
            // An unrecognised call/put flag is rejected with its own message rather than priced.
            Assert.Contains("Call Put flag not specified correctly", (string)ExcelFuncs.GetEquityOptionPriceFromMarketData("ACME", 100, "straddle", ExpiryDay, Day));
        }
    }
}

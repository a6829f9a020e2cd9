using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QLNet;
using Xunit;

namespace RenroBex.Tests
{
    [CollectionDefinition("MarketData")]
    public class MarketDataCollection : ICollectionFixture<MarketData> { }

    /// <summary>
    /// Writes the market-data files, under exactly the names the loaders build, into a temp folder
    /// and makes it the working directory: on Linux the loaders' Windows paths are plain file names there.
    /// Curves are flat continuous rates: USD 2%, EUR 1%; the Bump1bp files are one basis point higher.
    /// </summary>
    public class MarketData : IDisposable
    {
        public static readonly DateTime Valuation = new DateTime(2020, 1, 15), Expiry = new DateTime(2021, 1, 15);
        public static readonly int Day = (int)Valuation.ToOADate(), ExpiryDay = (int)Expiry.ToOADate();
        public const double Usd = 0.02, Eur = 0.01, FxSpot = 1.11, EquityForward = 101;
        // The zero-coupon bond's price puts it 1% (continuous) over the USD curve for five years from settlement.
        public static readonly double ZeroBondPrice = 100 * Df(Usd, new DateTime(2025, 1, 15)) / Df(Usd, Valuation.AddDays(2)) * Math.Exp(-0.01 * 5.0);

        readonly string folder, previous;

        public MarketData()
        {
            previous = Directory.GetCurrentDirectory();
            folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RenroBex." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);

            string d = Valuation.ToString("ddMMMyyyy");
            var pillars = new[] { 0, 3, 6 }.Select(m => Valuation.AddMonths(m)).Concat(Enumerable.Range(1, 10).Select(y => Valuation.AddYears(y)));
            foreach (var (ccy, rate) in new[] { ("USD", Usd), ("EUR", Eur) })
                foreach (string term in new[] { "OIS", "3m", "6m", "OISFX" })
                {
                    Write($@"c:\temp\PricingData\Rates\{ccy}_{term}_{d}_Base.txt", pillars.Select(p => Iso(p) + "\t" + Df(rate, p)));
                    Write($@"c:\temp\PricingData\Rates\{ccy}_{term}_{d}_Bump1bp.txt", pillars.Select(p => Iso(p) + "\t" + Df(rate + 0.0001, p)));
                }
            Write($@"c:\temp\PricingData\Credit\HazardRates_ACME_{d}.txt", "0\t0.01", "3\t0.015", "10\t0.02");
            Write($@"c:\temp\PricingData\Equity\EquitySpot_{d}.txt", "ACME\t100");
            Write($@"c:\temp\PricingData\Equity\ACME_EquityForward_{d}.txt", "2020-07-15\t100.5", Iso(Expiry) + "\t" + EquityForward);
            Write($@"c:\temp\PricingData\Equity\ACME_VolSurface_{d}.txt", "Expiry\t80\t90\t100\t110\t120",
                "2020-07-15\t0.26\t0.23\t0.21\t0.2\t0.2", Iso(Expiry) + "\t0.25\t0.22\t0.2\t0.19\t0.19");
            Write($@"c:\temp\PricingData\FX\FXSpot_{d}.txt", "EURUSD\t" + FxSpot);
            Write($@"c:\temp\PricingData\FX\EURUSDFXVol_{d}_expiry{Expiry.ToString("ddMMMyyyy")}.txt", "1.05\t0.075", "1.1\t0.07", "1.15\t0.068", "1.2\t0.07");
            Write($@"c:\temp\PricingData\Rates\BondPrices_{d}.txt", "ZC2025\t" + ZeroBondPrice);
            Write(@"c:\temp\PricingData\Rates\BondStaticData.txt", "ZC2025\t2018-01-15\t2025-01-15\tAnnual\t0\tModifiedFollowing\tUSD");
            Write(@"c:\temp\TimeSeriesData\Equity\ACME\ACME_Jan_2020.txt",
                Enumerable.Range(13, 15).Select(day => new DateTime(2020, 1, day)).Where(t => t.DayOfWeek != DayOfWeek.Saturday && t.DayOfWeek != DayOfWeek.Sunday)
                    .Select(t => Iso(t) + "\t" + t.Day));
            WriteVolData("ACME", Valuation, 0);
            WriteVolData("ACME", Valuation.AddDays(1), 0.01);
            WriteVolData("BETA", Valuation, -0.03);
            WriteVolData("BETA", Valuation.AddDays(1), -0.02);
        }

        // Vol-data quotes: expiries 3m, 6m and 1y out with their forwards, nine strikes each; BETA's vols
        // sit 3% under ACME's, and the second day's 1% over the first's.
        public static readonly DateTime[] VolExpiries = { new DateTime(2020, 4, 15), new DateTime(2020, 7, 15), Expiry };
        public static readonly double[] VolForwards = { 100.5, 101, 102 }, VolStrikes = { 70, 80, 90, 95, 100, 105, 110, 120, 130 };

        public static double QuotedVol(int expiry, double strike, double shift = 0) =>
            0.22 - 0.01 * expiry + shift - 0.1 * Math.Log(strike / VolForwards[expiry]) + 0.3 * Math.Pow(Math.Log(strike / VolForwards[expiry]), 2);

        static void WriteVolData(string underlying, DateTime day, double shift) =>
            Write($@"C:\Users\fenravel\Desktop\AnalyticsProjects\RenroBex\Data\{underlying}_VOL_{day.ToString("yyyyMMMdd")}.txt",
                new[] { "Expiry,Forward,Strike,Vol" }.Concat(Enumerable.Range(0, 3).SelectMany(e => VolStrikes.Select(k =>
                    $"{Iso(VolExpiries[e])},{VolForwards[e]},{k},{QuotedVol(e, k, shift)}"))));

        public static double Df(double rate, DateTime date) => Math.Exp(-rate * (date - Valuation).Days / 365.0);

        /// <summary>QLNet's evaluation date is global (per thread): each test moves it first, so none leans on another having set it.</summary>
        public static void MoveEvaluationDate() => Settings.setEvaluationDate(new Date(1, Month.June, 2023));

        public static string Iso(DateTime date) => date.ToString("yyyy-MM-dd");

        public static void Write(string name, IEnumerable<string> lines) => File.WriteAllLines(name, lines);

        public static void Write(string name, params string[] lines) => File.WriteAllLines(name, lines);

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }
    }
}

/*
 * Prices European equity options with a Black formula on forwards, using market data read from
 * tab-separated text files keyed by underlying and valuation date, plus a USD OIS discount curve.
 * The file loaders return a spot, a forward for one expiry, or a whole strike-by-expiry vol grid.
 * The market-data entry points turn these into time, rate, forward and vol, then either price
 * through BlackFormula or pass a price to an implied-vol solver that calls BlackFormula back. CND
 * supplies the normal distribution that BlackFormula uses.
 */
using QLNet;
using System;
using System.IO;

namespace RenroBex
{
    public class ClosedFormFormulas
    {
        /// <summary>
        /// Scans the daily spot file for the first row whose first column equals the underlying and
        /// returns its second column. With a base currency given, the spot is divided by the FX
        /// spot for the base-plus-quote pair, so 150 with an FX spot of 1.25 returns 120. Throws
        /// ArgumentException when no row matches.
        /// </summary>
        public static double LoadEquitySpot(string underlyingName, Date valuationdate, string currency, string basecurrency)
        {
            string mdir = @"c:\temp\PricingData\Equity\";
            // The file name embeds the valuation date as day, abbreviated month and four-digit
            // year, formatted with the current culture.
            string mfile = "EquitySpot_" + ((DateTime)valuationdate).ToString("ddMMMyyyy") + ".txt";
            string filetoRead = mdir + mfile;

            using (StreamReader sr = new StreamReader(filetoRead))
            {

                while (!sr.EndOfStream)
                {
                    var fileLine = sr.ReadLine();
                    var words = fileLine.Split('\t');
                    if (words[0] == underlyingName)
                    {
                        if (string.IsNullOrEmpty(basecurrency)) return Convert.ToDouble(words[1]);
                        else
                        {
                            double fxspot = FXOptionBlackScholes.LoadFXSpot(basecurrency + currency, valuationdate);
                            return (Convert.ToDouble(words[1]) / fxspot);
                        }
                    }
                }
            }
            throw new ArgumentException("EquityForward not found for underlying" + underlyingName);

        }

        public static double LoadEquityForward(string underlyingName, Date valuationdate, Date expiryDate)
        {

            string mdir = @"c:\temp\PricingData\Equity\";
            string mfile = underlyingName + "_EquityForward_" + ((DateTime)valuationdate).ToString("ddMMMyyyy") + ".txt";
            string filetoRead = mdir + mfile;

            using (StreamReader sr = new StreamReader(filetoRead))
            {

                while (!sr.EndOfStream)
                {
                    var fileLine = sr.ReadLine();
                    var words = fileLine.Split('\t');
                    // A row matches only when its parsed date equals the expiry exactly, time of
                    // day included; the first match wins, and if none matches the method throws.
                    if (Convert.ToDateTime(words[0]) == (DateTime)expiryDate)
                    {
                        return Convert.ToDouble(words[1]);
                    }

                }


            }
            throw new ArgumentException("EquityForward not found for underlying" + underlyingName);

        }

        /// <summary>
        /// Reads the file twice: the first pass counts lines and takes the strike count from the
        /// header, and the second fills the arrays. Header cells after the first are strikes, and
        /// each later line is an expiry date followed by one vol per strike. A four-cell header and
        /// five lines in total give three strikes, four expiries and a 4 by 3 vol grid.
        /// </summary>
        public static void LoadVolSurface(string underlyingName, Date valuationdate, out object[] expiries, out object[] Strikes, out object[,] volMatrix)
        {

            string mdir = @"c:\temp\PricingData\Equity\";
            string mfile = underlyingName + "_VolSurface_" + ((DateTime)valuationdate).ToString("ddMMMyyyy") + ".txt";
            string filetoRead = mdir + mfile;
            int nrLines = 0; int nrColumns = 0; int numberExpiries; 
            using (StreamReader sr = new StreamReader(filetoRead))
            {

                while (!sr.EndOfStream)
                {
                    var fileLine = sr.ReadLine();
                    if(nrLines==0)
                    {
                        var words = fileLine.Split('\t');
                        nrColumns = words.Length - 1;
                    }
                    nrLines++;
                }
            }
            numberExpiries = nrLines - 1; 
            expiries = new object[numberExpiries];
            volMatrix = new object[numberExpiries, nrColumns];
            Strikes = new object[nrColumns];

            nrLines = 0;
            using (StreamReader sr = new StreamReader(filetoRead))
            {

                while (!sr.EndOfStream)
                {
                    var fileLine = sr.ReadLine();
                    var words = fileLine.Split('\t');
                    if (nrLines==0)
                    {
                        for (int col = 0; col < words.Length-1; col++) Strikes[col] = Convert.ToDouble(words[col+1]);
                    }
                    else
                    {
                        expiries[nrLines-1] = Convert.ToDateTime(words[0]);
                        for (int col = 0; col < words.Length-1; col++) volMatrix[nrLines-1, col] = Convert.ToDouble(words[col + 1]);

                    }

                    nrLines++;
                }
            }
        }

        /// <summary>
        /// Dates are spreadsheet-style serial day numbers, and the expiry must be after the
        /// valuation date because T is the day gap over 365 and the rate divides by it. The rate is
        /// the continuously compounded zero rate from the curve's discount factor, so df 0.98 at T
        /// = 1 gives about 0.0202. irShift and volShift are added, while fwdShift scales the
        /// forward, so 0.01 raises it by one percent.
        /// </summary>
        public static double BlackFormulaFromMarketData(string underlying, double Strike, int expiry, string callput, int valuationDate, double fwdShift = 0, double irShift = 0, double volShift = 0)
        {
            double t_T = (expiry - valuationDate) / 365.0;

            Handle<YieldTermStructure> zcCurve = MultiCurveBootstrapper.LoadCurve("OIS", "USD", DateTime.FromOADate(valuationDate), "Base", 0);
            double df = zcCurve.link.discount(t_T, false);
            double t_r = -Math.Log(df) / t_T;

            t_r = irShift + t_r;

            string callPutFlag = "";

            // Matching is case-insensitive; any other text leaves the flag empty, which
            // BlackFormula rejects.
            if (callput.ToLower() == "call" || callput.ToLower() == "c") callPutFlag = "c";
            if (callput.ToLower() == "put" || callput.ToLower() == "p") callPutFlag = "p";

            DateTime exp = System.DateTime.FromOADate(expiry);

            DateTime val = DateTime.FromOADate(valuationDate);

            //Forward
            double S_t0 = LoadEquityForward(underlying, val, exp);
            S_t0 *= (1.0 + fwdShift);

            //Volatility surface
            object[] expiries; object[] Strikes; object[,] volMatrix;
            LoadVolSurface(underlying, val, out expiries, out Strikes, out volMatrix);
            double sigma = EquityCallOption.getInterpolatedVol(Strike, exp, val, expiries, Strikes, volMatrix);
            sigma += volShift;

            return BlackFormula(callPutFlag, S_t0, Strike, t_T, t_r, sigma);

        }

        /// <summary>
        /// Applies the Black formula to a forward and discounts the result at exp(-rT). With F = X
        /// = 100, sigma 0.2, T = 1 and r = 0, d_p = 0.1 and d_n = -0.1, giving a call of about
        /// 7.97. A non-empty flag other than "c" or "p" returns 0.
        /// </summary>
        public static double BlackFormula(string CallPutFlag, double Fwd, double X, double T, double r, double sigma)
        {

            if (CallPutFlag == "") throw new ArgumentException("Call Put flag not specified correctly");
            double d_p = 0;
            double d_n = 0;
            double price = 0;

            d_p = ((Math.Log(Fwd / X)) + (sigma * sigma / 2) * T) / (sigma * Math.Sqrt(T));
            d_n = d_p - sigma * Math.Sqrt(T);

            if (CallPutFlag == "c")
            { price = (Fwd * CND(d_p) - X * CND(d_n)); }

            else if (CallPutFlag == "p")
            {
                price = (X * CND(-d_n) - Fwd * CND(-d_p));
            }

            price *= Math.Exp(-r * T);
            return price;
        }

        /// <summary>
        /// Uses the same date, rate and forward setup as BlackFormulaFromMarketData, then solves
        /// for the Black vol that reproduces targetPrice.
        /// </summary>
        public static double BlackFormulaInvertFromMarketData(string underlying, double strike, int expiry, string callput, int valuationDate, double targetPrice, double fwdShift = 0, double irShift = 0, double volShift = 0)
        {
            double t_T = (expiry - valuationDate) / 365.0;

            Handle<YieldTermStructure> zcCurve = MultiCurveBootstrapper.LoadCurve("OIS", "USD", DateTime.FromOADate(valuationDate), "Base", 0);
            double df = zcCurve.link.discount(t_T, false);
            double t_r = -Math.Log(df) / t_T;

            t_r = irShift + t_r;

            string callPutFlag = "";
            if (callput.ToLower() == "call" || callput.ToLower() == "c") callPutFlag = "c";
            if (callput.ToLower() == "put" || callput.ToLower() == "p") callPutFlag = "p";

            DateTime exp = System.DateTime.FromOADate(expiry);

            DateTime val = DateTime.FromOADate(valuationDate);

            //Forward
            double S_t0 = LoadEquityForward(underlying, val, exp);
            S_t0 *= (1.0 + fwdShift);

            double bsVol = EquityImpliedVolFromPrice.CalibrateImpliedVol(callPutFlag, S_t0, strike, t_T, t_r, targetPrice);
              
            return bsVol;

        }

        /// <summary>
        /// Gives the standard normal cumulative distribution from a polynomial approximation
        /// evaluated at |X&gt;, reflected for negative X using N(-x) = 1 - N(x). At X = 0 the
        /// polynomial sums to about 1.2533, which times the density factor 0.3989 gives 0.5.
        /// </summary>
        public  static double CND(double X)
        {
            double L = 0;
            double K = 0;
            double CND = 0;

            L = Math.Abs(X);
            K = 1.0 / (1 + 0.2316419 * L);
            CND = 1.0 - 1.0 / Math.Sqrt(2 * Math.PI) * Math.Exp(-L * L / 2) * (0.31938153 * K + -0.356563782 * K * K + 1.781477937 * Math.Pow(K, 3) + -1.821255978 * Math.Pow(K, 4) + 1.330274429 * Math.Pow(K, 5));

            if (X < 0)
            {
                return 1.0 - CND;
            }
            else
            {
                return CND;
            }
        }
    }

}

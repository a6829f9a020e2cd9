/*
 * Prices a European FX option under Black-Scholes using market data read from tab-separated text
 * files. getFXBSPrice drives the flow: it loads the spot through LoadFXSpot, the foreign and
 * domestic discount factors through getInterpolatedDf, and the expiry's strike/vol pairs through
 * LoadFXVol, then interpolates a vol in getInterpolatedFXVol and calls QLNet's Black formula on
 * the forward. The optional shifts for spot, each rate and vol are added on top of the loaded
 * data, so one call can produce a bumped price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QLNet;
using System.IO;



namespace RenroBex
{
    public class FXOptionBlackScholes
    {
        /// <summary>
        /// Scans the spot file for the valuation date and returns column two of the first row whose
        /// column one equals underlyingName, parsed with the current culture; if no row matches, it
        /// throws ArgumentException.
        /// </summary>
        public static double LoadFXSpot(string underlyingName, Date valuationdate)
        {

            string datadirectory = @"c:\temp\PricingData\FX\";
            string datafilename = "FXSpot_" + valuationdate.ToString("ddMMMyyyy") + ".txt";
            string totalfilename = datadirectory + datafilename;

            using (var reader = new StreamReader(totalfilename))
            {

                while (!reader.EndOfStream)
                {

                    string line = reader.ReadLine();

                    string[] lineitems = line.Split('\t');

                    if (lineitems[0] == underlyingName)
                    {
                        return Convert.ToDouble(lineitems[1]);
                    }

                }
            }

            throw new System.ArgumentException("FXSpot not found for underlying" + underlyingName);

        }

        /// <summary>
        /// Fills Strikes and Vols as parallel lists, one entry per line, kept in file order.
        /// </summary>
        public static void LoadFXVol(string underlyingName, Date valuationdate, Date expiry, out List<double> Strikes, out List<double> Vols)
        {

            string datadirectory = @"c:\temp\PricingData\FX\";
            string datafilename = underlyingName + "FXVol_" + valuationdate.ToString("ddMMMyyyy") + "_expiry" + expiry.ToString("ddMMMyyyy") + ".txt";

            string totalfilename = datadirectory + datafilename;

            Strikes = new List<double>();
            Vols = new List<double>();


            using (var reader = new StreamReader(totalfilename))
            {

                while (!reader.EndOfStream)
                {

                    string line = reader.ReadLine();

                    string[] lineitems = line.Split('\t');

                    Strikes.Add(Convert.ToDouble(lineitems[0]));
                    Vols.Add(Convert.ToDouble(lineitems[1]));




                }

            }

        }


        /// <summary>
        /// Converts each row's column-one date to years (days from valuationdate over 365) and
        /// linearly interpolates the column-two quotes at discfactDate, extrapolating past either
        /// end. Rows are expected in ascending date order. Example: rows at 0.5y = 0.99 and 1.0y =
        /// 0.98 give 0.985 at 0.75y.
        /// </summary>
        public static double getInterpolatedDf(string term, string currency, Date valuationdate, string curvebumptype, Date discfactDate)
        {

            string datadirectory = @"c:\temp\PricingData\Rates\";
            string datafilename = currency + "_" + term + "_" + valuationdate.ToString("ddMMMyyyy") + "_" + curvebumptype + ".txt";
            string totalfilename = datadirectory + datafilename;

            List<double> terms = new List<double>();
            List<double> quotes = new List<double>();

            using (var reader = new StreamReader(totalfilename))
            {

                while (!reader.EndOfStream)
                {

                    string line = reader.ReadLine();

                    string[] lineitems = line.Split('\t');

                    double term1 = (Date.daysBetween(valuationdate, Convert.ToDateTime(lineitems[0])) / 365.0);
                    terms.Add(term1);
                    quotes.Add(Convert.ToDouble(lineitems[1]));

                }

            }

            LinearInterpolation interp = new LinearInterpolation(terms, quotes.Count, quotes);
            interp.update();
            interp.enableExtrapolation(true);

            double dftime = (Date.daysBetween(valuationdate, discfactDate) / 365.0);


            double output = interp.value(dftime);

            return output;

        }

        /// <summary>
        /// Any type other than "put" or "Put" prices a call. The first three letters of
        /// currencyPair name the foreign currency and the next three the domestic one, e.g. EURUSD.
        /// Expiry must be after evaluationDate, because the rates are divided by the time between
        /// them.
        /// </summary>
        public static double getFXBSPrice(DateTime evaluationDate, string currencyPair, string type, double strike, DateTime expiry, double spotshift = 0.0, double domIRShift = 0.0, double forIRShift = 0.0, double volshift = 0.0)
        {

            Option.Type putCallAbbreviated = Option.Type.Call;

            if (type.Equals("put") || type.Equals("Put")) putCallAbbreviated = Option.Type.Put;


            Date evaluationDateBBG = new Date(evaluationDate);
            DayCounter dc = new Actual365Fixed();

            double assetSpot = FXOptionBlackScholes.LoadFXSpot(currencyPair, evaluationDate);


            assetSpot += spotshift;
            double timeBetweenEvalAndExpiry = Date.daysBetween(evaluationDate, expiry) / 365.0;

            double forDF = getInterpolatedDf("OISFX", currencyPair.Substring(0, 3), evaluationDate, "Base", expiry);
            // Each discount factor becomes a continuously compounded rate so that the shift can be
            // added as a rate bump: 0.98 over 0.5 years gives -ln(0.98)/0.5 = 0.0404.
            double forIR = -System.Math.Log(forDF) / timeBetweenEvalAndExpiry;

            double domesticDF = getInterpolatedDf("OISFX", currencyPair.Substring(3, 3), evaluationDate, "Base", expiry);
            double domesticIR = -System.Math.Log(domesticDF) / timeBetweenEvalAndExpiry;

            domesticIR = domesticIR + domIRShift;
            forIR = forIR + forIRShift;

            // Actual365Fixed counts the same days over 365 as above, so with zero shifts dfDom and
            // dfFor reproduce the loaded factors.
            double timeTillExpiry = dc.yearFraction(evaluationDateBBG, expiry);

            double dfDom = System.Math.Exp(-domesticIR * timeTillExpiry);
            double dfFor = System.Math.Exp(-forIR * timeTillExpiry);



            List<double> strikelist;
            List<double> volatilities;

            FXOptionBlackScholes.LoadFXVol(currencyPair, evaluationDate, expiry, out strikelist, out volatilities);

            double impliedVol = getInterpolatedFXVol(expiry, strike, evaluationDate, strikelist, volatilities);

            impliedVol = impliedVol + volshift;

            // The forward is spot × dfFor / dfDom, e.g. 1.10 × 0.99 / 0.98 = 1.1112. The standard
            // deviation is vol × √T, and dfDom discounts the payoff.
            double price = Utils.blackFormula(putCallAbbreviated, strike, (assetSpot * dfFor / dfDom), (impliedVol) * System.Math.Sqrt(timeTillExpiry), dfDom, 0.0);//Using black formula in QLNET to price the option

            return price;

        }

        /// <summary>
        /// Builds a single-expiry BlackVarianceSurface with strikes as rows and vols in one column,
        /// then reads the vol at the strike with extrapolation allowed. Strikes and vols must have
        /// equal length.
        /// </summary>
        private static double getInterpolatedFXVol(DateTime expiry, double strike, DateTime valuationDate, List<double> strikes, List<double> vols)
        {

            Calendar cal = new QLNet.TARGET();
            DayCounter dc = new ActualActual();
            List<Date> dates = new List<Date>();

            dates.Add(expiry);

            //Input vols
            int numvols = vols.Count;

            Matrix volmatrix = new Matrix(numvols, 1);
            for (int i = 0; i < numvols; i++)
                volmatrix[i, 0] = vols.ElementAt(i);


            BlackVarianceSurface volsurface = new BlackVarianceSurface(valuationDate, cal, dates, strikes, volmatrix, dc);

            double vol = volsurface.blackVol(expiry, strike, true);

            return vol;

        }
    }
}

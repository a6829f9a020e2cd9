/*
 * Reads an underlying's vol quotes for a valuation date from a comma-separated file into four
 * parallel arrays of expiry, forward, strike and vol, one entry per data row in file order. The
 * arrays have the same shape that MarketVolCalibrationInput.Init takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using QLNet;

namespace RenroBex
{
    public  static class VolData
    {

        public static void LoadVolData(string underlying, DateTime valuationDate, out DateTime[] inputExpiries, out double[] strikes, out double[] impliedVol, out double[] RefForwards)
        {

            // The file name embeds the valuation date as the year, the month abbreviation and the
            // day.
            string valdate = valuationDate.ToString("yyyyMMMdd");

            string filename = @"C:\Users\fenravel\Desktop\AnalyticsProjects\RenroBex\Data\"+underlying+ "_VOL_" + valdate + ".txt";

            using (var reader = new StreamReader(filename))
            {


                List<DateTime> Expiries = new List<DateTime>();
                List<double> Fwds = new List<double>();
                List<double> Strikes = new List<double>();
                List<double> Vols = new List<double>();
                

                while (!reader.EndOfStream)
                {
                    

                    string line = reader.ReadLine();
                    // Any line exactly equal to this header is skipped wherever it appears. Every
                    // other line needs at least four fields in formats the current culture can
                    // parse, or reading it throws.
                    if (line != "Expiry,Forward,Strike,Vol")
                    {

                        string[] lineitem = line.Split(',');

                        Expiries.Add(Convert.ToDateTime(lineitem[0]));
                        Fwds.Add(Convert.ToDouble(lineitem[1]));
                        Strikes.Add(Convert.ToDouble(lineitem[2]));
                        Vols.Add(Convert.ToDouble(lineitem[3]));
                    }
                }

                inputExpiries = Expiries.ToArray();
                RefForwards = Fwds.ToArray();
                strikes = Strikes.ToArray();
                impliedVol = Vols.ToArray();
            }

        }





    }
}

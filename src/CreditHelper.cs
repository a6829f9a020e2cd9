/*
 * Reads a credit name's hazard-rate term structure for a valuation date from a tab-separated file
 * whose lines hold an integer maturity in years and a rate. The two out lists stay aligned and in
 * file order, and hazardRateShift is added to every rate as a parallel bump.
 */
using QLNet;
using System;
using System.Collections.Generic;
using System.IO;

namespace RenroBex
{
    public class CreditHelper
    {
        public static void LoadCreditHazardCurve(string creditName, Date valuationdate, out List<int> maturityYears, out List<double> hazardRates, double hazardRateShift = 0)
        {

            string mdir = @"c:\temp\PricingData\Credit\";

            string mfile = "HazardRates_" + creditName + "_" + ((DateTime)valuationdate).ToString("ddMMMyyyy") + ".txt";
            string filetoRead = mdir + mfile;


            maturityYears = new List<int>();
            hazardRates = new List<double>();

            using (StreamReader sr = new StreamReader(filetoRead))
            {

                while (!sr.EndOfStream)
                {
                    var fileLine = sr.ReadLine();
                    var words = fileLine.Split('\t');
                    maturityYears.Add(Convert.ToInt32(words[0]));
                    hazardRates.Add(Convert.ToDouble(words[1]) + hazardRateShift);
                }
            }
        }
    }
}

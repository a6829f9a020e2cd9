/*
 * Reshapes a flat list of option quotes into per-expiry groups for calibration. Init sorts the
 * distinct expiries, gives each one its Act/365 year fraction and market forward, and puts every
 * strike and vol under its expiry's index. As a result, StrikebyMat[i] and VolbyMat[i] line up
 * with StandardExpiries[i].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QLNet;

namespace RenroBex
{
public class MarketVolCalibrationInput
    {

        public DateTime ValuationDate;
        public int NumberExpiries;
        public DateTime[] StandardExpiries;
        public double[] StandardExpiryTimes;
        public double[] MarketForwards;
        public int NumInputOptions;
        public DateTime[] InputExpiries;//Length NumInputOptions
        public double[] Strikes;//Length NumInputOptions
        public double[] ImpliedVol;//Length NumInputOptions
        public List<List<double>> StrikebyMat;
        public List<List<double>> VolbyMat;

        /// <summary>
        /// inputExpiries, strikes, impliedVol and RefForwards must be parallel, with one entry per
        /// option.
        /// </summary>
        public void Init(DateTime valuationDate, DateTime[] inputExpiries, double[] strikes, double[] impliedVol, double[] RefForwards)
        {
            ValuationDate = valuationDate;

            NumInputOptions = inputExpiries.Length;

            // These assignments keep the caller's arrays.
            InputExpiries = inputExpiries;
            Strikes = strikes;
            ImpliedVol = impliedVol;

            NumberExpiries = inputExpiries.Distinct().Count();

            MarketForwards = new double[NumberExpiries];
            StandardExpiryTimes = new double[NumberExpiries];

            StandardExpiries = inputExpiries.Distinct().ToArray();
            Array.Sort(StandardExpiries);

            Date valuationDateInQL = new Date(ValuationDate);
            DayCounter dc = new Actual365Fixed();

            StrikebyMat = new List<List<double>>(NumberExpiries);
            VolbyMat = new List<List<double>>(NumberExpiries);

            for (int i = 0; i < NumberExpiries; i++)
            {
                Date expiryInQL = new Date(StandardExpiries[i]);
                StandardExpiryTimes[i] = dc.yearFraction(valuationDateInQL, expiryInQL);


                // The forward comes from the first input row with this expiry; forwards on later
                // rows for the same expiry are ignored.
                int indexInInputDates = Array.IndexOf(inputExpiries, StandardExpiries[i]);
                MarketForwards[i] = RefForwards[indexInInputDates];

                //This sets the 2 dimensional K / Vol array
                StrikebyMat.Add(new List<double>());
                VolbyMat.Add(new List<double>());


            }

            // Example: with E1 before E2, expiries [E2, E1, E2] give StandardExpiries [E1, E2].
            // StrikebyMat[0] holds row 1's strike, and StrikebyMat[1] holds rows 0 and 2 in input
            // order.
            for (int i = 0; i < NumInputOptions; i++)
            {
                DateTime expiryToLook = inputExpiries[i];

                int indexToUse = Array.IndexOf(StandardExpiries, expiryToLook);

                StrikebyMat[indexToUse].Add(strikes[i]);
                VolbyMat[indexToUse].Add(impliedVol[i]);

            }//end of k / Vol array


        }//end of init function


    }


}

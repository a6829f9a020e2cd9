/*
 * Converts an FX option delta into the strike that gives it, using QLNet's BlackDeltaCalculator
 * under the spot-delta convention, with domestic and foreign discount factors read from OIS curves
 * at the option's time to maturity.
 */
using System;
using QLNet;

namespace RenroBex
{
    public static class FXVolHelpers
    {

        public static double GetStrikeFromDeltaFX(string optionType, double delta, double spot, string domCurr, string forCurr, int valuationDate, int expiry, double vol)
        {

            // Case is ignored, and a type other than c, call, p or put leaves the option a call.
            string optionTypeToUse = optionType.ToLower();

            bool isCall = true;
            if (optionTypeToUse == "c" || optionTypeToUse == "call")
                isCall = true;
            else if (optionTypeToUse == "p" || optionTypeToUse == "put")
                isCall = false;


            // Both dates are OLE Automation day serials, so two dates 91 days apart give 91/365 =
            // 0.2493 years.
            double ttm = (expiry - valuationDate) / 365.0;

            Handle<YieldTermStructure> domCurve = MultiCurveBootstrapper.LoadCurve("OIS", domCurr, DateTime.FromOADate(valuationDate), "Base", 0.0);

            double domDF = domCurve.link.discount(ttm,false);

            Handle<YieldTermStructure> forCurve = MultiCurveBootstrapper.LoadCurve("OIS", forCurr, DateTime.FromOADate(valuationDate), "Base", 0.0);
            double forDF = forCurve.link.discount(ttm,false);

            double stdDev = vol * System.Math.Sqrt(ttm);

            QLNet.Option.Type optType = isCall ? Option.Type.Call : Option.Type.Put;

            var calc = new QLNet.BlackDeltaCalculator(optType, DeltaVolQuote.DeltaType.Spot, spot, domDF, forDF, stdDev);

            double strikeCorrespondingToDelta = calc.strikeFromDelta(delta);

            return strikeCorrespondingToDelta;


        }

    }

}

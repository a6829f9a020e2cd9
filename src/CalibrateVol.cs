/*
 * Builds a daily volatility object by fitting one parametric smile per standard expiry and storing
 * each fit's eight parameters in the matching slice. The forwards, strike lists, vol lists and
 * expiry times in the input are all read at the same index i.
 */
using RenroBex;
using System.Linq;

namespace RenroBex
{
    public class CalibrateVol
    {
        public DailyFullFactorVol CalibrateDayVol(MarketVolCalibrationInput input)
        {

            DailyFullFactorVol volMatrix = new DailyFullFactorVol();
            volMatrix.Init(input.ValuationDate, input.StandardExpiries, input.MarketForwards,input.StandardExpiryTimes);

            for (int i = 0; i < input.NumberExpiries; i++)
            {
                // Each fit uses only slice i's forward, strikes, vols and time, so slices are
                // independent and their order follows the input arrays.
                FullFactorParametricVolFittingResult FitResult = FullFactorParametricVolCalib.CalibrateFullFactorParameticVol(input.MarketForwards[i], input.StrikebyMat[i].ToArray(), input.VolbyMat[i].ToArray(), input.StandardExpiryTimes[i]);
                volMatrix.SliceVols[i].atmv = FitResult.atmV;
                volMatrix.SliceVols[i].skew = FitResult.skew;
                volMatrix.SliceVols[i].smile = FitResult.smile;
                volMatrix.SliceVols[i].p1 = FitResult.p1;
                volMatrix.SliceVols[i].p2 = FitResult.p2;
                volMatrix.SliceVols[i].c1 = FitResult.c1;
                volMatrix.SliceVols[i].c2 = FitResult.c2;
                volMatrix.SliceVols[i].c3 = FitResult.c3;

            }

            return volMatrix;
        }



    }
}

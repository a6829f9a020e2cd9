/*
 * Evaluates a three-parameter smile, vol = atmv·sqrt(1 + skew·z + smile·z²/2). It can use either
 * the instance's properties or explicit arguments.
 */
using MathNet.Numerics;
using System;

namespace RenroBex
{
   public class BasicParametricVol
    {
        public double atmv { get; set; }
        public double skew { get; set; }
        public double smile { get; set; }

        public BasicParametricVol()
        {

        }

        public BasicParametricVol(double ATMV, double SKEW, double SMILE)
        {
            this.atmv = ATMV;
            this.skew = SKEW;
            this.smile = SMILE;
        }
        public double GetVolFromNormalilzedStrike(double z)
        {
            double vol = 0;
            
            // At z = 0 this returns atmv. With atmv 0.2, skew 0.1, smile 0.2 and z = 1, the root
            // is sqrt(1.2) and vol ≈ 0.219. A negative radicand gives NaN.
            vol=atmv*Math.Sqrt(1+z*skew+smile*z*z/2);

            return vol;
        }
        public static double GetVolFromNormalilzedStrike(double z, double Atmv, double Skew, double Smile)
        {
            double vol = 0;

            vol = Atmv * Math.Sqrt(1 + z * Skew + Smile * z * z / 2);

            return vol;
        }
    }
}

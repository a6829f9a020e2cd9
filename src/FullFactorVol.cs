/*
 * Models an implied-volatility surface as a strip of expiry slices, each a FullFactorVol parameter
 * set mapping a normalized strike to a volatility. After Init, callers fill SliceVols.
 * GetVolFromStrike then blends every parameter and the reference forward between the slices that
 * bracket a query expiry, at its Actual/365 year fraction. It normalizes the strike and evaluates
 * a temporary FullFactorVol. GetSkewFromStrike differences two such lookups, and the Excel methods
 * flatten results into object grids.
 */
using System;

namespace RenroBex
{
	public class FullFactorParametricVolFittingResult
	{		
		public double atmV {get; set;}
		public double skew {get; set;}
		public double smile {get; set;}		
		public double p1 {get; set;}
		public double p2 {get; set;}
		public double c1 {get; set;}
		public double c2 {get; set;}
        public double c3 {get; set;}
        public double callwingcutoff { get; set; }
        public double putwingcutoff {get; set;}
        public double numPointsFit { get; set; }
        public double fitError { get; set; }



        /// <summary>
        /// Returns ten label/value rows, with labels in column 0 and values in column 1; the two
        /// wing cutoff properties are not included.
        /// </summary>
        public object[,] GenerateExcelOutput()
        {
            object[,] resultArray = new object[10,2];

            resultArray[0, 0] = "ATMVol";
            resultArray[1, 0] = "Skew";
            resultArray[2, 0] = "Smile";
            resultArray[3, 0] = "p1";
            resultArray[4, 0] = "p2";
            resultArray[5, 0] = "c1";
            resultArray[6, 0] = "c2";
            resultArray[7, 0] = "c3";
            resultArray[8, 0] = "NumPointsFit";
            resultArray[9, 0] = "FitError";

            resultArray[0, 1] = atmV;
            resultArray[1, 1] = skew;
            resultArray[2, 1] = smile;
            resultArray[3, 1] = p1;
            resultArray[4, 1] = p2;
            resultArray[5, 1] = c1;
            resultArray[6, 1] = c2;
            resultArray[7, 1] = c3;
            resultArray[8, 1] = numPointsFit;
            resultArray[9, 1] = fitError;

            return resultArray;

        }
        
	}

    public class DailyFullFactorVol
	{
        public DateTime ValuationDate;
		public DateTime[] ExpiryDates;
		public double[] ExpiryTimes;
        public double[] RefForward;
		public FullFactorVol[] SliceVols;

		public void Init(DateTime valuationDate, DateTime[] expiryDates, double[] refForward, double[] expiryTimes)
		{
			ValuationDate = valuationDate;
			// This object shares the caller's arrays, so later changes on either side are seen by
			// both.
			ExpiryDates = expiryDates;
			RefForward = refForward;
			ExpiryTimes = expiryTimes;
			// The slice count follows expiryDates, so refForward and expiryTimes need at least as
			// many entries; each slice starts with every parameter zero.
			SliceVols = new FullFactorVol[expiryDates.Length]; 
			for(int i=0;i<expiryDates.Length;i++)
				SliceVols[i] = new FullFactorVol(0,0,0,0,0,0,0,0);

		}

		/// <summary>
		/// Returns the negative strike derivative of vol by central difference: at strike 100, eps
		/// is 0.1, and vols 0.202 at 99.9 and 0.200 at 100.1 give 0.002 / 0.2 = 0.01.
		/// </summary>
		public double GetSkewFromStrike(double strike, DateTime expiry)
		{
			double refForward,vol;
			// The step scales with strike, so a zero strike gives eps 0 and a 0/0 NaN result.
			double eps = strike/1000;
			
			vol   = GetVolFromStrike(strike + eps,expiry, out refForward);
			double volBwd = GetVolFromStrike(strike - eps,expiry,out refForward);

			double skew = (volBwd - vol)/(2.0*eps);

			return skew;

		}
		public double GetVolFromStrike(double strike, DateTime expiry, out double forward)
		{
            double vol = -1;
			double LastRefForward,AtmVol,Skew,Smile,P1,P2,C1,C2,C3;
			
			//Get the index of the first later expiry. If the set contains no 
			//later expiry, then -1 will be returned
			int indx_exp = Array.FindIndex(ExpiryDates,(DateTime x)=>x > expiry);

			//Convert the expiry of the option for which we are finding the vol 
			//in terms of year fractions, to query the different vol slice objects.
			QLNet.Date valuationDateQL = new QLNet.Date(ValuationDate);
			QLNet.DayCounter dc = new QLNet.Actual365Fixed();
			// T is measured Actual/365 from ValuationDate, so ExpiryTimes must use the same
			// convention for T to fall in the right place between slices.
			double T = dc.yearFraction(valuationDateQL, expiry);


			// On or past the last expiry, the last slice and forward are used unchanged, so the
			// surface is flat in time there.
			if(indx_exp==-1 && expiry >= ExpiryDates[ExpiryDates.Length-1])
			{
				LastRefForward = RefForward[RefForward.Length-1];
				AtmVol = SliceVols[SliceVols.Length-1].atmv;
				Skew   = SliceVols[SliceVols.Length-1].skew;
			    Smile  = SliceVols[SliceVols.Length-1].smile;
				P1     = SliceVols[SliceVols.Length-1].p1;
				P2     = SliceVols[SliceVols.Length-1].p2;
				C1     = SliceVols[SliceVols.Length-1].c1;
				C2     = SliceVols[SliceVols.Length-1].c2;
				C3     = SliceVols[SliceVols.Length-1].c3;
			}
			else
			{
				// Slices indx_exp-1 and indx_exp bracket the expiry, which needs ExpiryDates
				// ascending. An expiry on a listed date picks the next date as indx_exp. An expiry
				// before ExpiryDates[0] gives index 0, so reading index -1 throws.
				LastRefForward = CommonFunctions.LinInterpolate(ExpiryTimes[indx_exp-1], ExpiryTimes[indx_exp], RefForward[indx_exp-1], RefForward[indx_exp], T);
				AtmVol = CommonFunctions.LinInterpolate(ExpiryTimes[indx_exp-1], ExpiryTimes[indx_exp], SliceVols[indx_exp-1].atmv, SliceVols[indx_exp].atmv, T);
				Skew   = CommonFunctions.LinInterpolate(ExpiryTimes[indx_exp-1], ExpiryTimes[indx_exp], SliceVols[indx_exp-1].skew, SliceVols[indx_exp].skew, T);
				Smile  = CommonFunctions.LinInterpolate(ExpiryTimes[indx_exp-1], ExpiryTimes[indx_exp], SliceVols[indx_exp-1].smile, SliceVols[indx_exp].smile, T);
				P1     = CommonFunctions.LinInterpolate(ExpiryTimes[indx_exp-1], ExpiryTimes[indx_exp], SliceVols[indx_exp-1].p1, SliceVols[indx_exp].p1, T);
				P2     = CommonFunctions.LinInterpolate(ExpiryTimes[indx_exp-1], ExpiryTimes[indx_exp], SliceVols[indx_exp-1].p2, SliceVols[indx_exp].p2, T);
				C1     = CommonFunctions.LinInterpolate(ExpiryTimes[indx_exp-1], ExpiryTimes[indx_exp], SliceVols[indx_exp-1].c1, SliceVols[indx_exp].c1, T);
				C2     = CommonFunctions.LinInterpolate(ExpiryTimes[indx_exp-1], ExpiryTimes[indx_exp], SliceVols[indx_exp-1].c2, SliceVols[indx_exp].c2, T);
				C3     = CommonFunctions.LinInterpolate(ExpiryTimes[indx_exp-1], ExpiryTimes[indx_exp], SliceVols[indx_exp-1].c3, SliceVols[indx_exp].c3, T);
			}



			double Z = CommonFunctions.NormalizeStrike(strike,LastRefForward,AtmVol, T);
			
			FullFactorVol fullFactorVolOverDate = new FullFactorVol(AtmVol,Skew,Smile,P1,P2,C1,C2,C3);
			vol = fullFactorVolOverDate.GetVolFromNormalilzedStrike(Z);
			forward =LastRefForward;
			return vol;

		}

        /// <summary>
        /// Row 0 holds headers and row i+1 holds expiry i with its forward and slice parameters.
        /// </summary>
        public object ToExcelOutput()
        {
            object[,] outputArray = new object[ExpiryDates.Length + 1, 10];

            outputArray[0, 0] = "Dates";
            outputArray[0, 1] = "RefForward";
            outputArray[0, 2] = "ATMV";
            outputArray[0, 3] = "Skew";
            outputArray[0, 4] = "Smile";
            outputArray[0, 5] = "P1";
            outputArray[0, 6] = "P2";
            outputArray[0, 7] = "C1";
            outputArray[0, 8] = "C2";
            outputArray[0, 9] = "C3";


            for (int i = 0; i < ExpiryDates.Length; i++)
            {
                outputArray[i + 1, 0] = ExpiryDates[i];
                outputArray[i + 1, 1] = RefForward[i];
                outputArray[i + 1, 2] = SliceVols[i].atmv;
                outputArray[i + 1, 3] = SliceVols[i].skew;
                outputArray[i + 1, 4] = SliceVols[i].smile;
                outputArray[i + 1, 5] = SliceVols[i].p1;
                outputArray[i + 1, 6] = SliceVols[i].p2;
                outputArray[i + 1, 7] = SliceVols[i].c1;
                outputArray[i + 1, 8] = SliceVols[i].c2;
                outputArray[i + 1, 9] = SliceVols[i].c3;
            }
            return outputArray;
        }

    }


	/// <summary>
	/// One expiry's parameter set: atmv scales the curve, skew and smile set slope and curvature at
	/// z = 0, p1 and p2 shape the put side, c1, c2 and c3 the call side.
	/// </summary>
	public class FullFactorVol
	{
		public double atmv {get; set;}
		public double skew {get; set;}
		public double smile {get; set;}
		public double p1 {get; set;}
		public double p2 {get; set;}
		public double c1 {get; set;}
		public double c2 {get; set;}
		public double c3 {get; set;}
		public int numcalibExpiries {get; set;}

		
		public FullFactorVol(double ATMV,
							 double SKEW,
							 double SMILE,
							 double P1,
							 double P2,
							 double C1,
							 double C2,
						 	 double C3)
		{
			atmv = ATMV;
			skew = SKEW;
			smile = SMILE;
			p1   = P1;
			p2   = P2;
			c1   = C1;
			c2   = C2;
			c3   = C3;
			
		}
		
		public double GetVolFromNormalilzedStrike(double z)
		{
			double vol;
			double eps = 1e-08;
			double wingCutoff = 0.9;
			double maxWingSlop = 2;

			double p = p1;
			p = Math.Max(p,eps);

			double rho_low_wing = 1;
			double p_wingSlop = Math.Max(p2,eps);

			double c = Math.Max(c1,eps);
			double c_wingSlop =	Math.Max(c2,eps);
			double c_rho_low_wing = Math.Max(c3,eps);

			// Both logs are always negative because the argument lies in [1e-8, 0.9]: p1 = 0.5
			// gives Vc = ln 0.5 ≈ -0.693, and any p1 of 0.9 or more gives ln 0.1 ≈ -2.303.
			double Vc = Math.Log(1 - Math.Min(p,wingCutoff));
			double cVp = Math.Log(1 - Math.Min(c,wingCutoff));

			    double model_rho_low_wing =  - rho_low_wing/(2) / skew;
			    double c_model_rho_low_wing =  - c_wingSlop/(2) /skew;

		        // The local smile is a linear wing slope, nonzero only when p1 or c1 exceeds 0.9
		        // and capped at 2; the curvature term below reads the property through this.smile.
		        double smile;
		        double denominatorTerm;
		        double w;
		        if(z<0)
				{
						smile =  - Math.Min(Math.Max(p-wingCutoff,0),maxWingSlop);
						denominatorTerm = skew > 0 ? model_rho_low_wing : Vc;
						w = Vc;
						// Tanh squashing keeps put-side z within (-1/p2, 0), bounding the wing; on
						// each side z and w share sign, so z / w is never negative.
						z = Math.Tanh(z*p_wingSlop)/p_wingSlop;
				}
				else
				{
					smile = Math.Min(Math.Max(c-wingCutoff,0),maxWingSlop);
						denominatorTerm = skew > 0 ? cVp : c_model_rho_low_wing;
					w = -cVp;
					z = Math.Tanh(z * c_rho_low_wing) / c_rho_low_wing;
					
				}                
		        // Near z = 0, Dampen(x,2) ≈ x and Dampen(x,1) ≈ x*x/2, so spotVar ≈ 1 + skew*z +
		        // smile*z*z/2, and vol at z = 0 is exactly atmv.
		        double spotVar  = (1 + smile * z + (skew - smile) * denominatorTerm * Dampen(z / denominatorTerm, 2) + this.smile * w * w * Dampen(z / w, 1));
							   
		        
		        // The floor keeps the square root real when wing terms push the variance to zero
		        // or below.
		        spotVar = Math.Max(spotVar, eps);
		      
		        vol = atmv * Math.Sqrt(spotVar);

            return vol;
		}
		
		/// <summary>
		/// Dampen is 0 at x = 0 with slope n - 1 there and tends to n as x grows, so n = 2 starts
		/// linear and n = 1 starts quadratic.
		/// </summary>
		public double Dampen(double x, int n)
		{
			double y = n - (n + x) * Math.Exp(-x);
		
			return y;
		}		

	
	}
}

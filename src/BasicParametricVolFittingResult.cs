/*
 * Holds the outcome of a smile calibration and lays it out as a five-row, two-column grid of label
 * and value. The rows are, in order, ATM vol, skew, smile, point count and fit error.
 */
namespace RenroBex
{
    public class BasicParametricVolFittingResult
    {
        public double atmV { get; set; }
        public double skew { get; set; }
        public double smile { get; set; }
        /// <summary>
        /// numPointsFit is the number of quotes the fit used, stored as a double.
        /// </summary>
        public double numPointsFit { get; set; }
        public double fitError { get; set; }

        public object[,] GenerateExcelOutput()
        {
            object[,] result = new object[5, 2]
            {
                {
                    "ATMVol", atmV
                }
                            ,
                {
                    "Skew", skew
                }
                            ,
                {
                    "Smile", smile
                },
                {
                    "NumPointsFit", numPointsFit
                }
                            ,
                {
                    "FitError", fitError
                }
            };

            return result;

        }
    } 
}

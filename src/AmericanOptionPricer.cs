/*
 * Prices a vanilla option that can be exercised between startExerciseDate and maturity, using the
 * Bjerksund–Stensland approximation engine from QLNet. Callers set the public fields (type,
 * underlying, strike, dates, dayCounter) first. GetBJSAmericanOptionPrice then builds flat rate,
 * dividend and volatility curves from its arguments and wires them into a Black–Scholes–Merton
 * process. It returns the NPV as a one-row label/value grid.
 */
using System;
using QLNet;
namespace RenroBex
{
    public class AmericanOptionPricer
    {
        public QLNet.Option.Type type;               // call/put        
        public double underlying;       // underlying value 
        public double strike;             // strike 
        public Date maturity;      // maturity date
        public Date startExerciseDate;              // exercise startdate
        public DayCounter dayCounter;
        public string model;
        public object[,] GetBJSAmericanOptionPrice(DateTime settlementDate,   // settlement date
                                                    double riskFreeRate,        // risk free rate
                                                    double dividendYield,       // dividend yield
                                                    double volatility)         // volatility

        {

            // Instrument

            StrikedTypePayoff payoff = new PlainVanillaPayoff(type, strike);
            // Sets QLNet's global evaluation date, which the engine reads when pricing. This is
            // shared static state, so it stays changed after this method returns.
            Settings.setEvaluationDate(settlementDate);

            Exercise americanExercise = new AmericanExercise(startExerciseDate, maturity);
            Exercise euroopeanExercise = new EuropeanExercise(maturity);

            Calendar calendar = new TARGET();

            VanillaOption americanOption = new VanillaOption(payoff, americanExercise);
            VanillaOption europeanOption = new VanillaOption(payoff, euroopeanExercise);

            // Process
            var riskFreeRateTermStructure = new Handle<YieldTermStructure>
                        (new FlatForward(settlementDate, riskFreeRate, dayCounter));
            var dividendTermStructure = new Handle<YieldTermStructure>
                        (new FlatForward(settlementDate, dividendYield, dayCounter));
            var volatilityTermStructure = new Handle<BlackVolTermStructure>
                        (new BlackConstantVol(settlementDate, calendar, volatility, dayCounter));

            var inputQuote = new Handle<Quote>(new SimpleQuote(underlying));

            // The process takes the dividend curve before the risk-free curve. Swapping the two
            // handles would price with the rates exchanged. All three curves are flat from
            // settlementDate and use the same dayCounter.
            var gbsm = new BlackScholesMertonProcess(inputQuote, dividendTermStructure,
                                                                riskFreeRateTermStructure, volatilityTermStructure);

            americanOption.setPricingEngine(new BjerksundStenslandApproximationEngine(gbsm));

            // Calling NPV runs the Bjerksund–Stensland engine attached just above on the American
            // option, and the result is the only figure this method reports.
            double npv = americanOption.NPV();

            // Row 0 holds the label in column 0 and the value in column 1.
            object[,] results = new object[1, 2] ;
            results[0, 0] = "NPV";
            results[0, 1] = npv;

            return results;
        }
    }
}

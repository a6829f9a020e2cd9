using System;
using System.Collections;

namespace RenroBex
{
   //Class represents a node in a thee
    public class BinomialTreeNode
    {                
        public double stockPrice = 0.0;
        public int _timeIndex = 0;
        public int _timeSliceIndex = 0;
        private double _optionValue = -1.0;
        
        public double OptionValue
        {
            get { return _optionValue; }
        }

        //Base Constructor
        public BinomialTreeNode(int timeIndex, int timeSliceindex)
        {           
            _timeIndex = timeIndex;
            _timeSliceIndex = timeSliceindex;
        }

        //Compute price of the underlying at a node taking into account the dividends
        public bool AddDividendPresentValues(double deltaT, double riskfreeRate, 
            double dividend1, double dividend1date,  double dividend2, double dividend2date, 
            double dividend3, double dividend3date,  double dividend4, double dividend4date)
        {          
            // Dividends dated at or before this node's time add nothing, so the price becomes
            // cum-dividend for remaining dividends only.
            stockPrice += DividendPresentValue(dividend1, dividend1date, riskfreeRate, deltaT);
            stockPrice += DividendPresentValue(dividend2, dividend2date, riskfreeRate, deltaT);
            stockPrice += DividendPresentValue(dividend3, dividend3date, riskfreeRate, deltaT);
            stockPrice += DividendPresentValue(dividend4, dividend4date, riskfreeRate, deltaT);
            return true;
        }            
        
        //Setting the value of the option at a certain node using the values of the child nodes
        public bool SetCalculatedOptionValue(double p, double optionValUpChild, 
                                            double _optionValueDownChild, double strike, double discountFactor)
        {
            double disRsksNtrlValue = (p * optionValUpChild + (1 - p) * _optionValueDownChild) * discountFactor;
            // Early exercise: the node keeps the larger of exercise value and continuation value.
            // Payoff is always a put.
            _optionValue = Math.Max(SimplePut(stockPrice, strike), disRsksNtrlValue);
            return true;
        }

        //computing the value of an option at maturity
        //this function is used at matunirity nodes
        public bool SetSimple_optionValue(double strike)
        {
            _optionValue = Simple_optionValue(stockPrice, strike);
            return true;
        }

        //From a node we can compute a non-arbitrage value of a put (assuming no dividends)
        static double Simple_optionValue(double price, double strike)
        {
            return SimplePut(price, strike);
        }

        //Logic for call
        static double SimpleCall(double price, double strike)
        {
            return Math.Max(0.0, price - strike);
        }

        //Logic for put
        static double SimplePut(double price, double strike)
        {
            return Math.Max(0.0, strike - price);
        }

        //Computing the discounted dividend from the current node to its corresponding future moment of time
        double DividendPresentValue(double dividendAmount, double dividendDate, double rate, double deltaT)
        {
            double DPV = 0.0;
            // Example: dividend at 0.5, deltaT 0.1, node time 3 gives remaining time 0.2.
            double remainingTime = dividendDate - _timeIndex * deltaT; // remaining time after payment
            if (remainingTime > 0.0)
            {
                DPV = PresentValue(dividendAmount, remainingTime, rate);
            }
            return DPV;
        }

        //Present value of a future amount
        double PresentValue(double value, double time, double riskFreeRate)
        {            
            return value * Math.Exp(-1 * riskFreeRate * time);
        }
    }


    //class represents a factory a creating binomial model node
    public class TreeNodeFactory
    {
        #region local variables

        ArrayList allNodesList = null;
        #endregion


        #region constructor
        //Constructo
        public TreeNodeFactory()
        {
            allNodesList = new ArrayList();
        }
        #endregion


        #region class's methods
        //Method tin charge of creating Binomial tree nodes
        public BinomialTreeNode createNode(int timeIndex, int timeSliceIndex, double u, 
                                            double d, double Szero, double deltaT)
        {
            BinomialTreeNode node_create = new BinomialTreeNode(timeIndex, timeSliceIndex);
            // Node price is Szero*u^j*d^(i-j), with j counting up moves.
            node_create.stockPrice = Szero * Math.Pow(u, timeSliceIndex) * Math.Pow(d, (timeIndex - timeSliceIndex));

            allNodesList.Add(node_create);
            return node_create;
        }

        //get node from the factory
        public BinomialTreeNode getNode(int timeIndex, int timeSliceIndex)
        {
            BinomialTreeNode node_return = null;
            BinomialTreeNode node = null;
            // Linear scan with no early exit; when keys repeat the last match wins and a missing
            // node returns null.
            foreach (Object aObj in allNodesList)
            {
                node = (BinomialTreeNode)aObj;
                if (node._timeIndex == timeIndex && node._timeSliceIndex == timeSliceIndex)
                    node_return = node;
            }
            return node_return;
        }

        //Remove all nodes, obtain
        public bool ResetNodes()
        {
            allNodesList = new ArrayList();
            return true;
        }

        //delete a node
        private bool deleteNode(int timeIndex, int timeSliceIndex)
        {
            BinomialTreeNode node = null; // temp node            
            bool node_deleted = false;    // flag if the node is deleted
            foreach (Object aObj in allNodesList)
            {
                node = (BinomialTreeNode)aObj;
                if (node._timeIndex == timeIndex && node._timeSliceIndex == timeSliceIndex)
                {
                    allNodesList.Remove(aObj);
                    node_deleted = true;
                }
            }
            return node_deleted;
        }
        #endregion 
    }

    // This class is the driver of the Binomial method.
    public class BinomialTree
    {
        #region variable section

        double u;   //up move;        
        double p;   //risk neutral probability       
        double d;   //down Move       
        double a;   //assumetion helpful for the risk neutral probability  
        double _df; //discount factor

        double _stockPrice = 0.0; //stockprice at time 0     
        double _strike = 0.0;
        double _maturity = 0.0;
        double _sigma = 0.0;
        double _r = 0.0;
        int _NtimeIndexs = 0;
        double _deltaT = 0.0;
        double _dividend1 = 0.0;
        double _dividend1Date = 0.0;
        double _dividend2 = 0.0;
        double _dividend2Date = 0.0;
        double _dividend3 = 0.0;
        double _dividend3Date = 0.0;
        double _dividend4 = 0.0;
        double _dividend4Date = 0.0;
        TreeNodeFactory _myFactory = null;
        #endregion
 
        #region Constructor
        //Constructor
        public BinomialTree(double stockPrice, double strike, double timeToExpiration, 
                            double volatility, double riskFreeRate, int timeIndexs,
                double dividend1, double dividend1Date, double dividend2, double dividend2Date, 
                double dividend3, double dividend3Date, double dividend4, double dividend4Date)
        {
            _stockPrice = stockPrice;
            _strike = strike;
            _maturity = timeToExpiration;
            _sigma = volatility;
            _r = riskFreeRate;
            _NtimeIndexs = timeIndexs;
            _dividend1 = dividend1;
            _dividend1Date = dividend1Date;
            _dividend2 = dividend2;
            _dividend2Date = dividend2Date;
            _dividend3 = dividend3;
            _dividend3Date = dividend3Date;
            _dividend4 = dividend4;
            _dividend4Date = dividend4Date;
            // timeIndexs must be positive; zero makes deltaT infinite.
            _deltaT = timeToExpiration / timeIndexs;  
          
            ComputeVariables();
            CreateStockPriceTree();
        }
        #endregion


        #region Class's methods

        private bool CreateStockPriceTree()
        {
            // The tree is built on the price net of all dividends' present values, which are added
            // back node by node.
            _stockPrice = GetDividendAdjustedUnderlying();    
            _myFactory = new TreeNodeFactory();
            // Tree holds (N+1)(N+2)/2 nodes, and each lookup scans them all.
            _myFactory.ResetNodes();

            //Creating the two-dimountional binomial tree object. 
            for (int i = 0; i <= _NtimeIndexs; i++)
            {
                for (int j = 0; j <= i; j++)
                {                    
                    _myFactory.createNode(i, j, u, d, _stockPrice, _deltaT);
                }
            }

            //Adding back the present value of the remaining dividends at each node
            for (int i = 0; i <= _NtimeIndexs; i++)
            {
                for (int j = 0; j <= i; j++)
                {
                    _myFactory.getNode(i, j).AddDividendPresentValues(_deltaT, _r,
                        _dividend1, _dividend1Date, _dividend2, _dividend2Date, 
                        _dividend3, _dividend3Date, _dividend4, _dividend4Date);
                }
            }

            return true;          
        }
        
        //OPtion value computing function
        public double ComputeOptionValues()
        {
            //Assinging values of options at maturity to all the nodes at the last time index 
            int lastTimeIndex = _NtimeIndexs;
            
            // The last time slice has N+1 nodes, j from 0 to N.
            for (int j = 0; j <= _NtimeIndexs; j++)
            {
                _myFactory.getNode(lastTimeIndex, j).SetSimple_optionValue(_strike);
            }

            //assigning the rest of the entries using the values from the later indexes 
            if (_NtimeIndexs > 0)
            {
                // Backward induction: each node needs both children at i+1 already valued.
                for (int i = _NtimeIndexs - 1; i >= 0; i--)
                {
                    for (int j = 0; j <= i; j++)
                    {
                        double optionValU, optionValD;
                        optionValU = _myFactory.getNode(i + 1, j + 1).OptionValue;
                        optionValD = _myFactory.getNode(i + 1, j).OptionValue;
                        _myFactory.getNode(i, j).SetCalculatedOptionValue(p, optionValU, optionValD, _strike, _df);
                    }
                }
            }

            return _myFactory.getNode(0, 0).OptionValue;
        }

        //name says it all
        private double GetDividendAdjustedUnderlying()
        {
            return _stockPrice - PresentValue(_dividend1, _dividend1Date) - PresentValue(_dividend2, _dividend2Date) 
                - PresentValue(_dividend3, _dividend3Date) - PresentValue(_dividend4, _dividend4Date);
        }
        
        //Name Says it all
        void ComputeVariables()
        {         
            _df = Math.Exp(-1 * _r * _deltaT);
            u=OptionUp();
            d=OptionDown();
            a=Calculatea();
            // Risk-neutral probability; it lies in [0,1] only while d <= a <= u, which small
            // deltaT keeps.
            p = (a - d) / (u - d);
        }

        
        
        /// <summary>
        /// Propagating Function, allows you to build option price of stock price movements in forward basis
        /// Movement Function for stock
        /// U=Exp(sigma*sqrt(T/N)) 
        /// N=number of time moevements
        /// </summary>
        double OptionUp()
        {
            // Cox-Ross-Rubinstein moves with d = 1/u, so the tree recombines.
            return Math.Exp(_sigma * Math.Sqrt(_deltaT));
        }

        //Same as uip but for downpart 
        double OptionDown()
        {
            return Math.Exp(-_sigma * Math.Sqrt(_deltaT));
        }

        /// <summary>
        /// Propagating function is this one
        /// </summary>
        double Calculatea()
        {
            return Math.Exp(_r * (_deltaT));
        }

        double PresentValue(double value, double time)
        {
            return  value * Math.Exp(-_r * time);
        }
        #endregion
    }
}

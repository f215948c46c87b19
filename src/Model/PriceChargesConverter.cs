/*
 * Builds a per-level table of prices and charges from a binomial tree and answers probability,
 * annuity-sum, cloud-saving and discounted-annuity queries over it. The constructor walks down
 * from a top node and fills entries keyed by signed level, from +Range down to -Range. The query
 * methods read entries through the indexer, so a level outside the range throws
 * IndexOutOfRangeException; the probability helper is static and does not use the table.
 */
using System;
using System.Runtime.Serialization;

namespace RealOptionsTool.Model
{
    [DataContract]
    class PriceToCharges
    {
        public PriceToCharges(int lvl, double price, double cloud, double annuity)
        {
            Level = lvl;
            Price = price;
            Cloud = cloud;
            Annuity = annuity;
        }

        [DataMember]
        public int Level { get; set; }
        [DataMember]
        public double Price { get; set; }
        [DataMember]
        public double Cloud { get; set; }
        [DataMember]
        public double Annuity { get; set; }
    }

    [DataContract]
    class PriceToChargesConverter
    {
        [DataMember]
        PriceToCharges[] ConvertTable { get; set; }

        [DataMember]
        public int Range { get; private set; }

        /// <summary>
        /// Level i gets the price of the node reached after Range - i steps that alternate
        /// LowerPred, LowerSucc, LowerPred and so on. Cloud and annuity stay 0.0 for every entry
        /// here, so any charge has to be set afterwards through the indexer or the entry's setters.
        /// </summary>
        public PriceToChargesConverter(int len, Node topNode)
        {
            ConvertTable = new PriceToCharges[len];
            Range = len / 2;

            Node ACNode = topNode.LowerPred; //first cutoff node
            bool isACNext = false;

            double cloudCharge = 0.0;
            double annuityCharge = 0.0;

            for (int i = Range; i >= -Range; i--)
            {
                this[i] = new PriceToCharges(i, topNode.PriceValue, cloudCharge, annuityCharge);

                if (isACNext)
                {
                    topNode = ACNode;
                    // The ?. lets the walk step past the end of the tree after the last entry is
                    // written without throwing.
                    ACNode = topNode?.LowerPred;
                    isACNext = false;
                }
                else
                {
                    topNode = ACNode;
                    ACNode = topNode?.LowerSucc;
                    isACNext = true;
                }
            }
        }

        public PriceToCharges this[int key]
        {
            get
            {
                if (Math.Abs(key) > Range)
                    throw new IndexOutOfRangeException();
                // With len 7 and Range 3, keys 0..3 use slots 0..3 and keys -1..-3 fold into slots
                // 4..6.
                return (key >= 0) ? ConvertTable[key] : ConvertTable[Range + Math.Abs(key)];
            }
            set
            {
                if (Math.Abs(key) > Range)
                    throw new IndexOutOfRangeException();
                if (key >= 0)
                    ConvertTable[key] = value;
                else ConvertTable[Range + Math.Abs(key)] = value;
            }
        }

        /// <summary>
        /// Gives the probability of one path to the node and does not count the paths: level 2 and
        /// period 4 give downSteps 1, so the result is p^3·(1-p).
        /// </summary>
        public static double GetProbabilityForLevelAndPeriod(int level, int period, double upProb) //period 0<=i<=n
        {
            //how many down-steps do we need when we want to get to node <level, period>
            int downSteps = (period - Math.Abs(level)) / 2;
            double downProb = 1 - upProb;

            if (level > 0)
            {
                //the number of upMultips in path to <level, period> is downSteps + level
                //the number of downMultips is downSteps
                return Math.Pow(upProb, downSteps + level) * Math.Pow(downProb, downSteps);
            }
            else if (level < 0)
            {
                //the number of upMultips is downSteps
                //the number of downMultips is downSteps + abs(level)
                return Math.Pow(upProb, downSteps) * Math.Pow(downProb, downSteps + Math.Abs(level));
            }
            else
            {
                //the number of upMultips == the number of downMultips == downSteps == (period - 0) / 2
                return Math.Pow(upProb, downSteps) * Math.Pow(downProb, downSteps);
            }
        }

        /// <summary>
        /// Sums Annuity over levels level down to 1; a level of 0 or below gives 0.
        /// </summary>
        public double GetAnnuitySumForLevel(int level)
        {
            double annSum = 0;
            for (int i = level; i > 0; i--)
                annSum += this[i].Annuity;
            return annSum;
        }
        /// <summary>
        /// Sums levels from paidLvl down to just above max(currLvl, 0): paid 4 and current 2 add
        /// levels 4 and 3, while current -1 adds levels 4 to 1.
        /// </summary>
        public double GetAnnuitySumFromPaidLevelToCurrent(int paidLvl, int currLvl)
        {
            double annSum = 0;
            int low = currLvl > 0 ? currLvl : 0;
            for (int i = paidLvl; i > low; i--)
                annSum += this[i].Annuity;
            return annSum;
        }

        /// <summary>
        /// For lvl &gt;= 0 this reads lvl + 1, so lvl equal to Range throws.
        /// </summary>
        public double GetCloudSavingsForDecreasedLevel(int lvl)
        {
            return (lvl >= 0) ? this[lvl + 1].Cloud - this[lvl].Cloud : this[0].Cloud - this[lvl].Cloud;
        }

        /// <summary>
        /// Adds the level's annuity once per step i, discounted by e^(-r·T·(N-i)/N): with T 1, N 4
        /// and period 2 the factors are e^(-r) and e^(-0.75r).
        /// </summary>
        public double GetDiscountedSumOfResidualAnnuits(RealOptionParameters parameters, int level, int period)
        {
            double discSum = 0;
            for (int i = 0; i < period; i++)
                discSum += this[level].Annuity * Math.Pow(Math.E, (-parameters.RiskFreeRateR) * (parameters.LifetimeT * (parameters.NumberOfPeriodsN - i) / parameters.NumberOfPeriodsN));

            return discSum;
        }
    }
}

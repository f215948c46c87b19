/*
 * Holds the inputs of a binomial option model and the up factor, down factor and risk-neutral
 * probability that RecountValues derives from them. Every constructor except the parameterless one
 * ends with RecountValues. The derived values have private setters, so after a settable input
 * changes, RecountValues must be called or u, d and p stay stale.
 */
using System;
using System.Runtime.Serialization;

namespace RealOptionsTool.Model
{
    [DataContract]
    class RealOptionParameters
    {
        public RealOptionParameters() { }

        public RealOptionParameters(double S, double X, double T, double r, double o2, int n, OptionTypes type)
        {
            StartPriceS = S;
            InvestmentPriceX = X;
            LifetimeT = T;
            RiskFreeRateR = r;
            SquareVolatilityO2 = o2;
            NumberOfPeriodsN = n;
            OptionType = type;

            RecountValues();
        }

        /// <summary>
        /// Copies every input from rop but swaps in a new start price.
        /// </summary>
        public RealOptionParameters(double S, RealOptionParameters rop)
        {
            StartPriceS = S;
            InvestmentPriceX = rop.InvestmentPriceX;
            LifetimeT = rop.LifetimeT;
            NumberOfPeriodsN = rop.NumberOfPeriodsN;
            RiskFreeRateR = rop.RiskFreeRateR;
            SquareVolatilityO2 = rop.SquareVolatilityO2;
            OptionType = rop.OptionType;

            RecountValues();
        }

        public RealOptionParameters(RealOptionParameters rop)
        {
            StartPriceS = rop.StartPriceS;
            InvestmentPriceX = rop.InvestmentPriceX;
            LifetimeT = rop.LifetimeT;
            NumberOfPeriodsN = rop.NumberOfPeriodsN;
            RiskFreeRateR = rop.RiskFreeRateR;
            SquareVolatilityO2 = rop.SquareVolatilityO2;
            OptionType = rop.OptionType;

            RecountValues();
        }

        [DataMember]
        public double StartPriceS { get; set; }
        [DataMember]
        public double InvestmentPriceX { get; set; }
        [DataMember]
        public double LifetimeT { get; set; }
        [DataMember]
        public int NumberOfPeriodsN { get; set; }
        [DataMember]
        public double RiskFreeRateR { get; set; }
        [DataMember]
        public double SquareVolatilityO2 { get; set; }

        [DataMember]
        public double UpperMultipU { get; private set; }
        [DataMember]
        public double LowerMultipD { get; private set; }
        [DataMember]
        public double ProbabilityP { get; private set; }

        [DataMember]
        public OptionTypes OptionType { get; set; }

        /// <summary>
        /// With N of 0 nothing is recomputed, so u, d and p keep their previous values, which are 0
        /// on a fresh object. Example: σ² 0.04, T 1 and N 4 give u = e^0.1 ≈ 1.1052 and d ≈ 0.9048;
        /// with r 0.05, (1.05)^0.25 ≈ 1.0123, so p ≈ 0.1074 / 0.2003 ≈ 0.536.
        /// </summary>
        public void RecountValues()
        {
            if (NumberOfPeriodsN != 0)
            {
                UpperMultipU = Math.Pow(Math.E, Math.Sqrt(SquareVolatilityO2) * Math.Sqrt(LifetimeT / NumberOfPeriodsN));
                LowerMultipD = Math.Pow(Math.E, -Math.Sqrt(SquareVolatilityO2) * Math.Sqrt(LifetimeT / NumberOfPeriodsN));
                ProbabilityP = (Math.Pow(1.0 + RiskFreeRateR, LifetimeT / NumberOfPeriodsN) - LowerMultipD) / (UpperMultipU - LowerMultipD);
            }
        }
    }
}

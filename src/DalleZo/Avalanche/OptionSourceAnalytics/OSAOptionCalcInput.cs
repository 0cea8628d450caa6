/*
 * Holds the inputs for one option valuation and supports the change detection in OSAOptionCalc.
 * IsEqualTo compares all sixteen fields, matching integers, booleans and the underlier type
 * exactly and the doubles, prices and volatility through SoftEquals. AssignFrom copies the same
 * sixteen fields, and Clone builds on it.
 */
using DalleZo.Utility;
using DalleZo.Avalanche.BlackScholes;

namespace DalleZo.Avalanche.OptionSourceAnalytics
{
    public class OSAOptionCalcInput
    {
        public double InterestRate;
        public double DividendRate;
        public EUnderlierInstrumentType UnderlierType;
        public Price UnderlierValue;

        public bool IsPutOption;
        public Price StrikePrice;
        /// <summary>
        /// DTE and DPY pass unchanged into the Black-Scholes record;
        /// BaseOSACalculator.ExtractDteDpy produces them as a pair, trading days with 252 or
        /// calendar days with 365.
        /// </summary>
        public int DTE;
        public int DPY;


        /// <summary>
        /// True means Volatility drives the calculation and the premium is computed; false means
        /// Value is taken as the premium and the volatility is implied from it.
        /// </summary>
        public bool IsFromVolatility;
        public TVolatility Volatility;
        public Price Value;

        public int PositionQty;
        public Price PositionPrice;

        public double CurrencyFactor;

        public double ThetaMultiplier;
        public double GammaMultiplierExp;


        /// <summary>
        /// Volatility and Value are both compared whichever one drives the calculation, so a change
        /// to the unused one still counts as changed input and triggers a recalculation.
        /// </summary>
        public bool IsEqualTo(OSAOptionCalcInput other)
        {
            bool b =
            BaseOSACalculator.SoftEquals(this.InterestRate, other.InterestRate) &&
            BaseOSACalculator.SoftEquals(this.DividendRate, other.DividendRate) &&
            this.UnderlierType == other.UnderlierType &&
            BaseOSACalculator.SoftEquals(this.UnderlierValue, other.UnderlierValue) &&
            this.IsPutOption == other.IsPutOption &&
            BaseOSACalculator.SoftEquals(this.StrikePrice, other.StrikePrice) &&
            this.DTE == other.DTE &&
            this.DPY == other.DPY &&
            this.IsFromVolatility == other.IsFromVolatility &&
            BaseOSACalculator.SoftEquals(this.Volatility, other.Volatility) &&
            BaseOSACalculator.SoftEquals(this.Value, other.Value) &&
            this.PositionQty == other.PositionQty &&
            BaseOSACalculator.SoftEquals(this.PositionPrice, other.PositionPrice) &&
            BaseOSACalculator.SoftEquals(this.CurrencyFactor, other.CurrencyFactor) &&
            BaseOSACalculator.SoftEquals(this.ThetaMultiplier, other.ThetaMultiplier) &&
            BaseOSACalculator.SoftEquals(this.GammaMultiplierExp, other.GammaMultiplierExp);

            return b;
        }

        public void AssignFrom(OSAOptionCalcInput other)
        {
            this.InterestRate = other.InterestRate;
            this.DividendRate = other.DividendRate;
            this.UnderlierType = other.UnderlierType;
            this.UnderlierValue = other.UnderlierValue;

            this.IsPutOption = other.IsPutOption;
            this.StrikePrice = other.StrikePrice;
            this.DTE = other.DTE;
            this.DPY = other.DPY;


            this.IsFromVolatility = other.IsFromVolatility;
            this.Volatility = other.Volatility;
            this.Value = other.Value;

            this.PositionQty = other.PositionQty;
            this.PositionPrice = other.PositionPrice;

            this.CurrencyFactor = other.CurrencyFactor;

            this.ThetaMultiplier = other.ThetaMultiplier;
            this.GammaMultiplierExp = other.GammaMultiplierExp;
        }

        public OSAOptionCalcInput Clone()
        {
            OSAOptionCalcInput ret = new OSAOptionCalcInput();
            ret.AssignFrom(this);
            return ret;
        }
    }
}

/*
 * Holds the output of one valuation, which BaseOSACalculator.Calculate fills field by field for
 * both futures and options. IsEqualTo compares two results field by field within tolerance through
 * BaseOSACalculator.SoftEquals, and Clone builds a copy by running AssignFrom on a new instance.
 */
using DalleZo.Utility;
using DalleZo.Avalanche.BlackScholes;

namespace DalleZo.Avalanche.OptionSourceAnalytics
{
    /// <summary>
    /// Output of one valuation: volatility, value, Greeks, profit and loss, and their currency
    /// forms.
    /// </summary>
    public class OSACalcResult
    {
        /// <summary>
        /// Undefined for futures; for options it is either the input volatility or the implied
        /// volatility solved from the premium.
        /// </summary>
        public TVolatility Volatility;
        /// <summary>
        /// For options this is the computed premium, even when the premium was the input.
        /// </summary>
        public Price Value;
        /// <summary>
        /// Delta is 1 for a futures contract with a defined value, while Gamma through Rho stay
        /// undefined for futures.
        /// </summary>
        public TGreek Delta;
        public TGreek Gamma;
        public TGreek Theta;
        public TGreek Vega;
        public TGreek Rho;

        /// <summary>
        /// SinglePL uses only the sign of the quantity, while TotalPL scales by the whole quantity.
        /// Example: theoretical 12.5, position price 10 and quantity -3 give -2.5 and -7.5.
        /// </summary>
        public Price SinglePL;
        public Price TotalPL;

        /// <summary>
        /// Each currency field is its matching value times the currency factor. USD_Price converts
        /// the position price, not Value.
        /// </summary>
        public TCurrency USD_Price;
        public TCurrency USD_Value;
        public TCurrency USD_SinglePL;
        public TCurrency USD_TotalPL;
        public TCurrency USD_Theta;
        public TCurrency USD_Vega;
        public TCurrency USD_Delta;



        /// <summary>
        /// Soft comparison on every field.
        /// </summary>
        public bool IsEqualTo(OSACalcResult other)
        {
            // Stops at the first field outside tolerance, and other must not be null.
            bool b = BaseOSACalculator.SoftEquals(this.Volatility, other.Volatility) &&
            BaseOSACalculator.SoftEquals(this.Value, other.Value) &&
            BaseOSACalculator.SoftEquals(this.Delta, other.Delta) &&
            BaseOSACalculator.SoftEquals(this.Gamma, other.Gamma) &&
            BaseOSACalculator.SoftEquals(this.Theta, other.Theta) &&
            BaseOSACalculator.SoftEquals(this.Vega, other.Vega) &&
            BaseOSACalculator.SoftEquals(this.Rho, other.Rho) &&
            BaseOSACalculator.SoftEquals(this.SinglePL, other.SinglePL) &&
            BaseOSACalculator.SoftEquals(this.TotalPL, other.TotalPL) &&

            BaseOSACalculator.SoftEquals(this.USD_Price, other.USD_Price) &&
            BaseOSACalculator.SoftEquals(this.USD_Value, other.USD_Value) &&
            BaseOSACalculator.SoftEquals(this.USD_SinglePL, other.USD_SinglePL) &&
            BaseOSACalculator.SoftEquals(this.USD_TotalPL, other.USD_TotalPL) &&
            BaseOSACalculator.SoftEquals(this.USD_Theta, other.USD_Theta) &&
            BaseOSACalculator.SoftEquals(this.USD_Vega, other.USD_Vega) &&
            BaseOSACalculator.SoftEquals(this.USD_Delta, other.USD_Delta);

            return b;
        }

        /// <summary>
        /// Copies each field. Clone relies on this, so a new field must be added here and to
        /// IsEqualTo.
        /// </summary>
        public void AssignFrom(OSACalcResult other)
        {
			this.Volatility = other.Volatility;
			this.Value = other.Value;
			this.Delta = other.Delta;
			this.Gamma = other.Gamma;
			this.Theta = other.Theta;
			this.Vega = other.Vega;
			this.Rho = other.Rho;
			this.SinglePL = other.SinglePL;
			this.TotalPL = other.TotalPL;
			this.USD_Price = other.USD_Price;
			this.USD_Value = other.USD_Value;
			this.USD_SinglePL = other.USD_SinglePL;
			this.USD_TotalPL = other.USD_TotalPL;
			this.USD_Theta = other.USD_Theta;
			this.USD_Vega = other.USD_Vega;
			this.USD_Delta = other.USD_Delta;
        }

        public OSACalcResult Clone()
        {
            OSACalcResult ret = new OSACalcResult();
            ret.AssignFrom(this);
            return ret;
        }

    }
}

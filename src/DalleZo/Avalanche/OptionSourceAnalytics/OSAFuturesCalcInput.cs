/*
 * Holds the inputs for a futures valuation; IsEqualTo matches quantity exactly and price, value
 * and currency factor through SoftEquals, and AssignFrom copies all four fields, which
 * OSAFuturesCalc uses to keep its last-calculated snapshot.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSourceAnalytics
{
    public class OSAFuturesCalcInput
    {
        public int PositionQty;
        public Price PositionPrice;

        public Price Value;
        public double CurrencyFactor;


        public bool IsEqualTo(OSAFuturesCalcInput other)
        {
            bool b =
                this.PositionQty == other.PositionQty &&
                BaseOSACalculator.SoftEquals(this.PositionPrice, other.PositionPrice) &&
                BaseOSACalculator.SoftEquals(this.Value, other.Value) &&
                BaseOSACalculator.SoftEquals(this.CurrencyFactor, other.CurrencyFactor);
            return b;
        }

        public void AssignFrom(OSAFuturesCalcInput other)
        {
			this.PositionQty = other.PositionQty;
			this.PositionPrice = other.PositionPrice;
			this.Value = other.Value;
			this.CurrencyFactor = other.CurrencyFactor;
        }

        /// <summary>
        /// Returns a new instance filled through AssignFrom.
        /// </summary>
        public OSAFuturesCalcInput Clone()
        {
            OSAFuturesCalcInput ret = new OSAFuturesCalcInput();
            ret.AssignFrom(this);
            return ret;
        }
    }
}

/*
 * Computes option and futures analytics and display values for instruments. Both Calculate
 * overloads fill an OSACalcResult from an input snapshot. The futures path passes its value
 * through. The option path drives a BSCalculatorRecord either from volatility or from premium.
 * Both paths then derive per-unit and total P/L and multiply price, value, P/L, theta, vega and
 * delta by the input's CurrencyFactor. The other helpers read instrument fields to build
 * days-to-expiry inputs, bid/ask strings and currency-converted change and last, and
 * ReadCalculatedFieldValue dispatches four OSFields to them.
 */
using System;

using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Utility;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.RecordSuite;


namespace DalleZo.Avalanche.OptionSourceAnalytics
{
	public class BaseOSACalculator
    {
		/// <summary>
		/// Only the sign of the quantity is used, so the gap between theoretical and position price
		/// counts for a long position and against a short one, rounded to 10 decimals. Example:
		/// theoretical 5.25, position 5.00, quantity -3 gives -1 * 0.25 = -0.25, and quantity 0
		/// gives 0.
		/// </summary>
		public static Price SingleProfit(Price theoreticalPrice, Price positionPrice, int positionQty)
        {
            double v = Math.Round(Math.Sign(positionQty) * (theoreticalPrice.AsDouble - positionPrice.AsDouble), 10);
            return new Price(v);
        }

		/// <summary>
		/// Same difference scaled by the full signed quantity: with the numbers above, -3 * 0.25 =
		/// -0.75.
		/// </summary>
		public static Price TotalProfit(Price theoreticalPrice, Price positionPrice, int positionQty)
        {
            double v = Math.Round(positionQty * (theoreticalPrice.AsDouble - positionPrice.AsDouble), 10);
            return new Price(v);
        }

		/// <summary>
		/// The factor is the one GetCurrencyFactor reads from POINT_VALUE; a price of 2.5 with
		/// factor 50 gives 125.
		/// </summary>
		public static TCurrency CalcInCurrency(Price p, double currencyFactor)
        {
            double v = currencyFactor * p.AsDouble;
            return new TCurrency(v);
        }

		public static TCurrency CalcInCurrency(TGreek g, double currencyFactor)
        {
            double v = currencyFactor * g.DoubleValue;
            return new TCurrency(v);
        }

		/// <summary>
		/// Each overload is true when Value.SoftCompare reports 0; the TCurrency overload compares
		/// the underlying doubles.
		/// </summary>
		public static bool SoftEquals(double d1, double d2)
        {
            return Value.SoftCompare(d1, d2) == 0;
        }
        public static bool SoftEquals(Price p1, Price p2)
        {
            return Value.SoftCompare(p1, p2) == 0;
        }
        public static bool SoftEquals(TVolatility v1, TVolatility v2)
        {
            return Value.SoftCompare(v1, v2) == 0;
        }

        public static bool SoftEquals(TGreek g1, TGreek g2)
        {
            return Value.SoftCompare(g1, g2) == 0;
        }

        public static bool SoftEquals(TCurrency c1, TCurrency c2)
        {
            return Value.SoftCompare(c1.DoubleValue, c2.DoubleValue) == 0;
        }

		/// <summary>
		/// A future is valued at its own input value: there is no volatility, delta is a fixed 1
		/// whenever that value is defined, and the other greeks stay undefined.
		/// </summary>
		public static void Calculate(OSAFuturesCalcInput fut, OSACalcResult r)
        {
            r.Volatility = TVolatility.UNDEFINED;
            r.Value = fut.Value;
            r.Delta = fut.Value.IsDefined() ? new TGreek(1) : TGreek.UNDEFINED;
            r.Gamma = TGreek.UNDEFINED;
            r.Theta = TGreek.UNDEFINED;
            r.Vega = TGreek.UNDEFINED;
            r.Rho = TGreek.UNDEFINED;

            r.SinglePL = SingleProfit(r.Value, fut.PositionPrice, fut.PositionQty);
            r.TotalPL = TotalProfit(r.Value, fut.PositionPrice, fut.PositionQty);

            // USD_Price converts the position price, not the value; USD_Value uses the input
            // value, which equals r.Value on this path.
            r.USD_Price = CalcInCurrency(fut.PositionPrice, fut.CurrencyFactor);
            r.USD_Value = CalcInCurrency(fut.Value, fut.CurrencyFactor);
            r.USD_SinglePL = CalcInCurrency(r.SinglePL, fut.CurrencyFactor);
            r.USD_TotalPL = CalcInCurrency(r.TotalPL, fut.CurrencyFactor);
            r.USD_Theta = CalcInCurrency(r.Theta, fut.CurrencyFactor);
            r.USD_Vega = CalcInCurrency(r.Vega, fut.CurrencyFactor);
            r.USD_Delta = CalcInCurrency(r.Delta, fut.CurrencyFactor);
        }

		/// <summary>
		/// Copies the contract terms into a fresh BSCalculatorRecord, then solves in the direction
		/// IsFromVolatility selects; in both branches PrepareCalculation runs after every input is
		/// set and CalcGreeks runs last, once volatility and premium are both in the record.
		/// </summary>
		public static void Calculate(OSAOptionCalcInput opt, OSACalcResult r)
        {
            BSCalculatorRecord bs = new BSCalculatorRecord();
            bs.UnderlierType = opt.UnderlierType;
            bs.DTE = opt.DTE;
            bs.DPY = opt.DPY;
            bs.ThetaMultiplier = opt.ThetaMultiplier;
            bs.UnderlierPrice = opt.UnderlierValue.AsDouble;
            bs.StrikePrice = opt.StrikePrice.AsDouble;
            bs.InterestRate = opt.InterestRate;
            bs.DividendRate = opt.DividendRate;
            bs.IsPutOption = opt.IsPutOption;
            bs.GammaMultiplierExp = opt.GammaMultiplierExp;

            // Given a volatility, the premium is computed from it; otherwise the input Value is
            // taken as the premium and the implied volatility is solved for.
            if (opt.IsFromVolatility)
            {
                bs.Volatility = opt.Volatility.DoubleValue;
                bs.PrepareCalculation();
                bs.CalcPremium();
                bs.CalcGreeks();
            }
            else
            {
                bs.Premium = opt.Value.AsDouble;
                bs.PrepareCalculation();
                bs.CalcVolatility();
                bs.CalcGreeks();
            }
            // Results are read back from the record in both branches, so r.Value is the computed
            // premium in the volatility branch and the premium the record holds after
            // CalcVolatility otherwise.
            r.Volatility = new TVolatility(bs.Volatility);
            r.Value = new Price(bs.Premium);
            r.Delta = new TGreek(bs.Delta);
            r.Gamma = new TGreek(bs.Gamma);
            r.Theta = new TGreek(bs.Theta);
            r.Vega = new TGreek(bs.Vega, true);
            r.Rho = new TGreek(bs.Rho, true);

            r.SinglePL = SingleProfit(r.Value, opt.PositionPrice, opt.PositionQty);
            r.TotalPL = TotalProfit(r.Value, opt.PositionPrice, opt.PositionQty);

            r.USD_Price = CalcInCurrency(opt.PositionPrice, opt.CurrencyFactor);
            r.USD_Value = CalcInCurrency(r.Value, opt.CurrencyFactor);
            r.USD_SinglePL = CalcInCurrency(r.SinglePL, opt.CurrencyFactor);
            r.USD_TotalPL = CalcInCurrency(r.TotalPL, opt.CurrencyFactor);
            r.USD_Theta = CalcInCurrency(r.Theta, opt.CurrencyFactor);
            r.USD_Vega = CalcInCurrency(r.Vega, opt.CurrencyFactor);
            r.USD_Delta = CalcInCurrency(r.Delta, opt.CurrencyFactor);
        }


        /// <summary>
        /// The IS_DTE_USES_TRDAYS flag picks the day-count basis: trading days give 252 days per
        /// year and DTE from DTE_TD, calendar days give 365 and DTE from DTE. The casts unbox, so
        /// each field must hold a boxed bool or int or an exception is thrown.
        /// </summary>
        public static void ExtractDteDpy(Instrument instrument, out bool isDteTd, out int dte, out int dpy)
        {
            isDteTd = (bool) instrument.ReadFieldValue(StandardRecordFields.IS_DTE_USES_TRDAYS);
            dpy = (isDteTd ? 252 : 365);
            dte = (int) instrument.ReadFieldValue(isDteTd ? StandardRecordFields.DTE_TD : StandardRecordFields.DTE);
        }

        /// <summary>
        /// Shifts the stored DTE by the span from valuationDate to today, counted through the
        /// instrument's WorkdayChecker on the trading-day basis or as a plain date difference
        /// otherwise. DTE is left unchanged when it or the valuation date is undefined. Calendar
        /// example: DTE 30 with a valuation date 3 days before today gives 30 + 3 = 33.
        /// </summary>
        public static void ExtractDteDpy(Instrument instrument, Date valuationDate, out bool isDteTd, out int dte, out int dpy)
        {
            ExtractDteDpy(instrument, out isDteTd, out dte, out dpy);
			
			if (Value.IsDefined(dte) && Value.IsDefined(valuationDate))
			{
				Date dateSettle = valuationDate;
				Date dateCurrent = Date.Today;

				if (isDteTd)
				{
                    int days = instrument.WorkdayChecker.NumberOfWorkingDaysBetween(dateSettle, dateCurrent);
                    dte += days;
				}
				else
				{
                    int days = dateCurrent - dateSettle;
                    dte += days;
				}
			}
        }

        /// <summary>
        /// Null or empty values become "-" so each joined string keeps both sides, e.g. bid "12.5"
        /// with an empty ask gives "12.5/-".
        /// </summary>
        private static string adjustStrValue(string s)
        {
            if (s == null || s.Length == 0) 
                return "-";
            return s;
        }
        public static string CalcBidAskSizeString(Instrument instrument)
        {
            string bidSize = adjustStrValue(instrument.ReadFormattedFieldValue(StandardRecordFields.BID_SIZE));
            string askSize = adjustStrValue(instrument.ReadFormattedFieldValue(StandardRecordFields.ASK_SIZE));
            return bidSize + " X " + askSize;
        }
        public static string CalcBidAskString(Instrument instrument)
        {
            string bid = adjustStrValue(instrument.ReadFormattedFieldValue(StandardRecordFields.BID));
            string ask = adjustStrValue(instrument.ReadFormattedFieldValue(StandardRecordFields.ASK));
            return bid + "/" + ask;
        }

        public static double GetCurrencyFactor(Instrument instrument)
        {
            return (double) instrument.ReadFieldValue(StandardRecordFields.POINT_VALUE);
        }

        /// <summary>
        /// Net change times point value: a change of 0.5 with point value 50 gives 25.
        /// </summary>
        public static TCurrency CalcUSD_Change(Instrument instrument)
        {
            Price chg = (Price) instrument.ReadFieldValue(StandardRecordFields.NET_CHANGE);
            double v = GetCurrencyFactor(instrument);
            return CalcInCurrency(chg, v);
        }

        public static TCurrency CalcUSD_Last(Instrument instrument)
        {
            TCurrency v = CalcInCurrency(
                (Price) instrument.ReadFieldValue(StandardRecordFields.LAST),
                GetCurrencyFactor(instrument));
            return v;
        }


        /// <summary>
        /// True for the four fields ReadCalculatedFieldValue computes; keep the two in step, since
        /// any field it does not match yields null.
        /// </summary>
        public static bool IsOSCalculatedField(RecordField fld)
        {
            return 
                fld == OSFields.BidAskSize || fld == OSFields.BidAsk ||
                fld == OSFields.USD_Change || fld == OSFields.USD_Last;
        }

        public static Object ReadCalculatedFieldValue(Instrument instrument, RecordField fld)
        {
            Object v = null;
            if (fld == OSFields.BidAskSize)
            {
                v = CalcBidAskSizeString(instrument);
            }
            else
            if (fld == OSFields.BidAsk)
            {
                v = CalcBidAskString(instrument);
            }
            else
            if (fld == OSFields.USD_Change)
            {
                v = CalcUSD_Change(instrument);
            }
            else
            if (fld == OSFields.USD_Last)
            {
                v = CalcUSD_Last(instrument);
            }
            return v;
        }
    }

}

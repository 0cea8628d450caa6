/*
 * Values a short call on a future with BaseOSACalculator in both directions and then a futures
 * position. From a volatility of 25% it computes the premium, P/L and delta. From that premium it
 * recovers the volatility. For futures, P/L and delta follow the price directly.
 */
using DalleZo.Avalanche;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.OptionSourceAnalytics;
using Xunit;

namespace Avalanche.Tests
{
	public class OptionSourceAnalyticsTests
	{
		/// <summary>
		/// A short position of 3 calls: F = 100, K = 105, 90 days of 365 a year, 5% interest,
		/// bought at 2, currency factor 50.
		/// </summary>
		private static OSAOptionCalcInput NewShortCallPosition()
		{
			OSAOptionCalcInput input = new OSAOptionCalcInput();
			input.UnderlierType = EUnderlierInstrumentType.EquityOrFutureOption;
			input.UnderlierValue = new Price(100);
			input.StrikePrice = new Price(105);
			input.IsPutOption = false;
			input.DTE = 90;
			input.DPY = 365;
			input.InterestRate = 0.05;
			input.ThetaMultiplier = 1;
			input.GammaMultiplierExp = 0;
			input.PositionQty = -3;
			input.PositionPrice = new Price(2);
			input.CurrencyFactor = 50;
			return input;
		}

		[Fact]
		public void OptionPositionIsValuedFromVolatilityOrFromItsPremium()
		{
			OSAOptionCalcInput input = NewShortCallPosition();
			input.IsFromVolatility = true;
			input.Volatility = new TVolatility(0.25);
			OSACalcResult result = new OSACalcResult();
			BaseOSACalculator.Calculate(input, result);

			// Futures option: F = 100, K = 105, 25%, 90 days, 5%.
			Assert.Equal(2.9230, result.Value.AsDouble, 3);
			// Short 3 calls bought at 2: the per-contract P/L keeps only the sign of the quantity.
			Assert.Equal(-3 * (result.Value.AsDouble - 2), result.TotalPL.AsDouble, 6);
			Assert.Equal(-(result.Value.AsDouble - 2), result.SinglePL.AsDouble, 6);
			Assert.Equal(50 * result.TotalPL.AsDouble, result.USD_TotalPL.DoubleValue, 6);
			Assert.Equal(100, result.USD_Price.DoubleValue, 6);
			Assert.InRange(result.Delta.DoubleValue, 0.3, 0.5);

			// The other direction: the premium gives back the volatility.
			OSAOptionCalcInput fromPremium = NewShortCallPosition();
			fromPremium.IsFromVolatility = false;
			// The premium found above is fed back as the input value, so the implied volatility
			// should come back as 0.25 and the delta should match.
			fromPremium.Value = result.Value;
			OSACalcResult implied = new OSACalcResult();
			BaseOSACalculator.Calculate(fromPremium, implied);
			Assert.Equal(0.25, implied.Volatility.DoubleValue, 3);
			Assert.Equal(result.Delta.DoubleValue, implied.Delta.DoubleValue, 3);

			// A futures position moves one for one and has no volatility.
			OSAFuturesCalcInput futures = new OSAFuturesCalcInput();
			futures.Value = new Price(101.5);
			futures.PositionPrice = new Price(100);
			futures.PositionQty = 2;
			futures.CurrencyFactor = 10;
			OSACalcResult futuresResult = new OSACalcResult();
			BaseOSACalculator.Calculate(futures, futuresResult);
			Assert.Equal(1, futuresResult.Delta.DoubleValue);
			// (101.5 - 100) × 2 = 3, and 3 × a currency factor of 10 gives 30.
			Assert.Equal(3, futuresResult.TotalPL.AsDouble, 6);
			Assert.Equal(30, futuresResult.USD_TotalPL.DoubleValue, 6);
			Assert.True(futuresResult.Volatility.IsUndefined());
		}
	}
}

using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.BlackScholes;
using Xunit;

namespace Avalanche.Tests
{
	public class BlackScholesTests
	{
		[Fact]
		public void PricesAndGreeksMatchTheTextbookCase()
		{
			// S = K = 100, r = 5%, no dividend, volatility 20%, one year.
			double call = BaseBSCalculator.TheoreticalValue(100, 100, 0.2, 1, 0.05, 0, false);
			double put = BaseBSCalculator.TheoreticalValue(100, 100, 0.2, 1, 0.05, 0, true);
			Assert.Equal(10.4506, call, 3);
			Assert.Equal(5.5735, put, 3);
			// Put-call parity: C - P = S e^-qT - K e^-rT.
			Assert.Equal(100 - 100 * Math.Exp(-0.05), call - put, 4);

			Assert.Equal(0.6368, BaseBSCalculator.Delta(100, 100, 0.2, 1, 0.05, 0, false), 4);
			Assert.Equal(-0.3632, BaseBSCalculator.Delta(100, 100, 0.2, 1, 0.05, 0, true), 4);
			Assert.Equal(0.018762, BaseBSCalculator.Gamma(100, 100, 0.2, 1, 0.05, 0, 0), 5);
			// Gamma shown with an exponent of 2 is scaled by 100.
			Assert.Equal(1.8762, BaseBSCalculator.Gamma(100, 100, 0.2, 1, 0.05, 0, 2), 3);
			// Vega and rho per percentage point, theta per day as a positive decay.
			Assert.Equal(0.37524, BaseBSCalculator.Vega(100, 100, 0.2, 1, 0.05, 0), 4);
			Assert.Equal(0.017573, BaseBSCalculator.Theta(100, 100, 0.2, 1, 0.05, 0, false, 1), 5);
			Assert.Equal(0.53232, BaseBSCalculator.Rho(100, 100, 0.2, 1, 0.05, 0, false), 4);
			Assert.Equal(-0.41890, BaseBSCalculator.Rho(100, 100, 0.2, 1, 0.05, 0, true), 4);

			// At expiry the price is the intrinsic value and the greeks are undefined.
			Assert.Equal(7, BaseBSCalculator.TheoreticalValue(107, 100, 0.2, 0, 0.05, 0, false));
			Assert.Equal(0, BaseBSCalculator.TheoreticalValue(107, 100, 0.2, 0, 0.05, 0, true));
			Assert.Equal(1, BaseBSCalculator.Delta(107, 100, 0.2, 0, 0.05, 0, false));
			Assert.True(double.IsNaN(BaseBSCalculator.Vega(107, 100, 0.2, 0, 0.05, 0)));
		}

		[Fact]
		public void ThetaWithADividendDiscountsEachTermOnce()
		{
			// S = K = 100, r = 5%, a 3% dividend, volatility 20%, one year: the daily decay.
			Assert.Equal(0.0122918, BaseBSCalculator.Theta(100, 100, 0.2, 1, 0.05, 0.03, false, 1), 6);
			Assert.Equal(0.0072375, BaseBSCalculator.Theta(100, 100, 0.2, 1, 0.05, 0.03, true, 1), 6);
		}

		[Fact]
		public void ImpliedVolatilitySolvesBackToItsInput()
		{
			foreach (bool put in new[] { false, true })
			{
				foreach (double vol in new[] { 0.15, 0.45, 1.2 })
				{
					double premium = BaseBSCalculator.TheoreticalValue(50, 55, vol, 0.5, 0.03, 0.01, put);
					Assert.Equal(vol, BaseBSCalculator.ImpliedVolatility(50, 55, 0.5, 0.03, 0.01, put, premium, 0), 3);
				}
			}
			// A premium below the intrinsic value has no volatility.
			Assert.True(double.IsNaN(BaseBSCalculator.ImpliedVolatility(50, 55, 0.5, 0.03, 0.01, true, 4, 0)));
			Assert.True(double.IsNaN(BaseBSCalculator.ImpliedVolatility(double.NaN, 55, 0.5, 0.03, 0.01, true, 6, 0)));
		}

		[Fact]
		public void CalculatorPricesFuturesAndYieldBasedOptions()
		{
			// A futures option is priced with the carry cancelled (the dividend follows the
			// interest rate): F = 100, K = 105, 25%, 90 days, 5% gives 2.9230.
			BlackScholesCalculator calculator = new BlackScholesCalculator();
			BlackScholesInput input = calculator.Input;
			input.Option.InstrumentType.Value = InstrumentType.FUTUREOPTION;
			input.Option.IsYieldBased.Value = false;
			input.Option.IsPut.Value = false;
			input.Option.DTEUsesTradingDays.Value = false;
			input.Option.Strike.Value = 105;
			input.Option.DTE.Value = 90;
			input.Option.Premium.Value = 2.92305;
			input.Underlying.Price.Value = 100;
			input.Underlying.ImpVolPrice.Value = 100;
			input.InterestRate.Option.Value = 0.05;
			input.InterestRate.Dividend.Value = 0;
			Assert.True(calculator.Execute());
			Assert.Equal(0.25, calculator.Output.ImpVol.Value, 3);
			Assert.Equal(90, calculator.Output.DTEUsed);
			Assert.Equal(365, calculator.Output.DaysPerYearUsed);
			// Nothing changed: no second calculation.
			Assert.False(calculator.Execute());

			// Trading days count on a 252-day year.
			input.Option.DTEUsesTradingDays.Value = true;
			input.Option.DTE_TD.Value = 63;
			calculator.Execute();
			Assert.Equal(63, calculator.Output.DTEUsed);
			Assert.Equal(252, calculator.Output.DaysPerYearUsed);

			// A call on a yield-based future (price 95, strike 96) is a put on the yield (5, 4).
			BSCalculatorRecord record = new BSCalculatorRecord();
			record.UnderlierType = EUnderlierInstrumentType.YieldBasedFutures;
			record.UnderlierPrice = 95;
			record.StrikePrice = 96;
			record.IsPutOption = false;
			record.InterestRate = 0.05;
			record.Volatility = 0.25;
			record.DTE = 90;
			record.DPY = 365;
			record.PrepareCalculation();
			record.CalcPremium();
			Assert.Equal(0.0078661, record.Premium, 6);
		}
	}
}

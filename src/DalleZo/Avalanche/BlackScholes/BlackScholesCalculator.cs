/*
 * Runs an options pricing pass: it copies the current inputs into one BSCalculatorRecord, reuses
 * that record for several solves, and writes the results into Output. Implied volatility is solved
 * at ImpVolPrice, the greeks are then taken at Price, bid and ask volatilities follow, and a final
 * solve on the OldSet values gives the volatility behind the theoretical price and its Th greeks.
 * Execute skips the pass when no input changed since the last one, while ForcedExecute always runs
 * it, and both clear the input change flag first. Output events are blocked for the whole pass,
 * and the result reports whether any output changed.
 */
using System;


namespace DalleZo.Avalanche.BlackScholes
{
	public class BlackScholesCalculator
	{
		public readonly BlackScholesInput Input = new BlackScholesInput();
		public readonly BlackScholesOutput Output = new BlackScholesOutput();
	
		/// <summary>
		/// Number of passes run so far; while it is zero, Execute calculates even though no input
		/// has changed.
		/// </summary>
		private int	myCalculateCount;
	
		private void Dbg( string s )
		{
		}

		public bool Execute()
		{
			// The first call always calculates because the count is still zero; after that, a pass
			// runs only when some input has changed.
			if ( !Input.IsValueChanged && myCalculateCount > 0 )
				return false;

			Input.ClearValueChangedFlag();
			return Calculate();
		}

		public bool ForcedExecute()
		{
			Input.ClearValueChangedFlag();
			return Calculate();
		}
		
		public int CalculateCount
		{
			get
			{
				return myCalculateCount;
			}
		}
	
		private bool Calculate()
		{
			myCalculateCount++;

			BSCalculatorRecord rec = new BSCalculatorRecord();

			Output.BlockEvent();
			rec.InterestRate = Input.InterestRate.Option.SafeValue;
			rec.DividendRate = Input.InterestRate.Dividend.SafeValue;
			rec.GammaMultiplierExp = Input.Underlying.GammaMultiplierExp.SafeValue;
			rec.IsPutOption = Input.Option.IsPut.SafeValue;
			rec.Premium = Input.Option.Premium.SafeValue;
			rec.StrikePrice = Input.Option.Strike.SafeValue;
			// Trading days are used only when the option asks for them and non-trading days are
			// not forced in. For example, DTE_TD 20.4 gives DTE 20 with 252 days a year; otherwise
			// calendar DTE is used with 365.
			bool UseTradingDays = Input.Option.DTEUsesTradingDays.SafeValue && ! Input.CalculationFlags.IncludeNonTradingDays.SafeValue;
			if ( UseTradingDays )
			{
				rec.DTE = (int)System.Math.Round( Input.Option.DTE_TD.SafeValue );
				rec.DPY = 252;
			}
			else
			{
				rec.DTE = (int)System.Math.Round( Input.Option.DTE.SafeValue );
				rec.DPY = 365;
			}
			// Equity options are given the Futures underlier kind, the same as non-yield-based
			// future options.
			if ( Input.Option.InstrumentType.Value == InstrumentType.FUTUREOPTION )
				rec.UnderlierType = Input.Option.IsYieldBased.SafeValue ? EUnderlierInstrumentType.YieldBasedFutures : EUnderlierInstrumentType.Futures;
			else if ( Input.Option.InstrumentType.Value == InstrumentType.INDEXOPTION )
				rec.UnderlierType = EUnderlierInstrumentType.Index;
			else if ( Input.Option.InstrumentType.Value == InstrumentType.EQUITYOPTION )
				rec.UnderlierType = EUnderlierInstrumentType.Futures;
			else
				rec.UnderlierType = EUnderlierInstrumentType.Undefined;
			// calc underlying price
			rec.UnderlierPrice = Input.Underlying.ImpVolPrice.SafeValue;

			// Implied volatility is solved against ImpVolPrice. PrepareCalculation is called after
			// each change of fields and before every Calc step.
			rec.PrepareCalculation();
			rec.CalcVolatility();

			// The greeks use the real underlying Price rather than the price the volatility was
			// solved at.
			rec.UnderlierPrice = Input.Underlying.Price.SafeValue;

			rec.PrepareCalculation();
			rec.CalcGreeks();

			Output.DaysPerYearUsed = rec.DPY;
			Output.DTEUsed = rec.DTE;
			Output.ImpVol.Value = rec.Volatility;
			Output.Delta.Value = rec.Delta;
			Output.Gamma.Value = rec.Gamma;
			Output.Rho.Value = rec.Rho;
			Output.Theta.Value = rec.Theta;
			Output.Vega.Value = rec.Vega;

			// Bid and ask volatilities reuse the record as left by the greeks step, with the same
			// DTE and Price, so only Premium changes.
			rec.Premium = Input.Option.Bid.SafeValue;
			rec.PrepareCalculation();
			rec.CalcVolatility();
			Output.BidImpVol.Value = rec.Volatility;

			rec.Premium = Input.Option.Ask.SafeValue;
			rec.PrepareCalculation();
			rec.CalcVolatility();
			Output.AskImpVol.Value = rec.Volatility;

			// The OldSet DTE is truncated by the cast, not rounded as at the top, so 10.7 gives
			// 10. This solve supplies the volatility that OldSetIV reports.
			rec.DTE = UseTradingDays ? (int)Input.Option.OldSet_DTE_TD.SafeValue : (int)Input.Option.OldSet_DTE.SafeValue;
			rec.UnderlierPrice = Input.Underlying.OldSet.SafeValue;
			rec.Premium = Input.Option.OldSet.SafeValue;
			rec.PrepareCalculation();
			rec.CalcVolatility();

			// Current DTE, price and premium are restored so that CalcPremium and CalcGreeks run
			// at today's values with the OldSet volatility.
			rec.DTE = UseTradingDays ? (int)System.Math.Round( Input.Option.DTE_TD.SafeValue ) : (int)System.Math.Round( Input.Option.DTE.SafeValue );
			rec.UnderlierPrice = Input.Underlying.Price.SafeValue;
			rec.Premium = Input.Option.Premium.SafeValue;
			rec.PrepareCalculation();
			rec.CalcPremium();

			rec.CalcGreeks();
			
			Output.OldSetIV.Value = rec.Volatility;
			Output.TheoreticalPrice.Value = rec.Premium;
			// A zero theoretical price is reported as NaN, not as a price of zero.
			if ( Output.TheoreticalPrice.Value == 0.0 )
				Output.TheoreticalPrice.Value = double.NaN;
			Output.ThDelta.Value = rec.Delta;
			Output.ThGamma.Value = rec.Gamma;
			Output.ThRho.Value = rec.Rho;
			Output.ThTheta.Value = rec.Theta;
			Output.ThVega.Value = rec.Vega;

			// Released only after every output has been written.
			Output.UnblockEvent();
			
			return Output.IsValueChanged;
		}
	}

}

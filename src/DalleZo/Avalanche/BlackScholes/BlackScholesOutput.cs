/*
 * Holds the calculation results as change-tracked values filled by BlackScholesCalculator. These
 * are the implied volatility and greeks at the entered premium, the bid and ask volatilities, the
 * OldSet volatility, and the theoretical price with its Th greeks. DaysPerYearUsed and DTEUsed are
 * plain int fields that are left out of AddValues.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.BlackScholes
{
	public class BlackScholesOutput : ValueEventComposer
	{
		public readonly DoubleWithEvent ImpVol;
		public readonly DoubleWithEvent Delta;
		public readonly DoubleWithEvent Gamma;
		public readonly DoubleWithEvent Rho;
		public readonly DoubleWithEvent Theta;
		public readonly DoubleWithEvent Vega;
		/// <summary>
		/// The volatility solved from the OldSet values; the theoretical price and the Th greeks
		/// are computed with it.
		/// </summary>
		public readonly DoubleWithEvent OldSetIV;
		public readonly DoubleWithEvent TheoreticalPrice;
		public readonly DoubleWithEvent ThDelta;
		public readonly DoubleWithEvent ThGamma;
		public readonly DoubleWithEvent ThRho;
		public readonly DoubleWithEvent ThTheta;
		public readonly DoubleWithEvent ThVega;
		public readonly DoubleWithEvent BidImpVol;
		public readonly DoubleWithEvent AskImpVol;
		/// <summary>
		/// Either 252 (trading days) or 365, as chosen in Calculate.
		/// </summary>
		public int DaysPerYearUsed;
		public int DTEUsed;

		public BlackScholesOutput()
		{
			ImpVol = new DoubleWithEvent();
			Delta = new DoubleWithEvent();
			Gamma = new DoubleWithEvent();
			Rho = new DoubleWithEvent();
			Theta = new DoubleWithEvent();
			Vega = new DoubleWithEvent();
			OldSetIV = new DoubleWithEvent();
			TheoreticalPrice = new DoubleWithEvent();
			ThDelta = new DoubleWithEvent();
			ThGamma = new DoubleWithEvent();
			ThRho = new DoubleWithEvent();
			ThTheta = new DoubleWithEvent();
			ThVega = new DoubleWithEvent();
			BidImpVol = new DoubleWithEvent();
			AskImpVol = new DoubleWithEvent();

			AddValues( ImpVol, Delta, Gamma, Rho, Theta, Vega, OldSetIV, TheoreticalPrice, ThDelta, ThGamma, ThRho, ThTheta, ThVega, BidImpVol, AskImpVol );
		}
	}
}

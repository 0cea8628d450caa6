
/*
 * Holds an underlying price, one call and one put with strike and close, a validity flag and two
 * volatility figures.
 */
namespace DalleZo.Avalanche.OptionSource {
	public class CalculationPointData {
		public double			BasePrice;
		public string			CallOption,PutOption;
		public double?			CallStrike	= null,CallClose	= null;
		public double?			PutStrike	= null,PutClose		= null;
		public bool				Valid;
		public double?			HistoricalImpliedVolatility	= null,HistoricalVolatility	= null;
		/// <summary>
		/// An option side counts as complete only with a non-empty name and both its strike and
		/// close set.
		/// </summary>
		public bool HasCompleteCall() {
			return CallOption != null && CallOption.Length > 0 && CallStrike.HasValue && CallClose.HasValue;
		}
		public bool HasCompletePut() {
			return PutOption != null && PutOption.Length > 0 && PutStrike.HasValue && PutClose.HasValue;
		}
		public bool IsComplete() {
			return HasCompleteCall() && HasCompletePut();
		}
	}
}

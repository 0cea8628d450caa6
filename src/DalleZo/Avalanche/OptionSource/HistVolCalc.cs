/*
 * Turns a price series into annualized rolling volatility: PriceChgFactorCalc converts prices into
 * log changes against the last earlier non-NaN price, and StdDevCalc takes a trailing standard
 * deviation of those changes over a window of valid values, scaled by the square root of 252. Both
 * structs compute their whole-list result lazily on the first read of Result, cache it, and drop
 * it when their input is replaced, so Init or SetPrices must run before Result is read. NaN marks
 * missing data throughout and carries through to the output positions it affects.
 */
using System;
using System.Collections.Generic;


namespace DalleZo.Avalanche.OptionSource {
	internal class HistVolCalc {
		/// <summary>
		/// Annualizing factor for daily values, about 15.87; every deviation is multiplied by it.
		/// </summary>
		static readonly double STD_DEV_MULTIPLIER	= Math.Sqrt(252);
		public static IList<double> CalcList(IList<double> prices, int lookBackCount, bool isCentered, bool includeIncomplete) {
			PriceChgFactorCalc diffCalc;
			diffCalc	= new PriceChgFactorCalc();
			diffCalc.SetPrices(prices);
			IList<double> diffResult	= diffCalc.Result;
			StdDevCalc stdDevCalc;
			stdDevCalc	= new StdDevCalc();
			// A centered request uses the sample deviation around the window mean; otherwise the
			// population branch takes the root mean square of the log changes without subtracting
			// a mean.
			stdDevCalc.Init(diffResult, lookBackCount, !isCentered, includeIncomplete, STD_DEV_MULTIPLIER);

			IList<double> result	= stdDevCalc.Result;

			return result;
		}

		public struct PriceChgFactorCalc {
			IList<double>						myInPrices;
			private List<double>				myResult;

			private PriceChgFactorCalc(IList<double> prices) {
				myInPrices	= prices;
				myResult	= null;
			}
			public int Count {
				get {
					if (myInPrices == null) {
						return 0;
					}
					return myInPrices.Count;
				}
			}
			public bool IsEmpty {
				get { return Count == 0; }
			}
			public void SetPrices(IList<double> prices) {
				myInPrices = prices;
				myResult	= null;
			}
			/// <summary>
			/// Overwrites the last price in the caller's list and, if the result is cached,
			/// recomputes only its last entry; returns true when that entry changed or nothing was
			/// cached yet, and false when the list is empty or the new price is soft-equal to the
			/// old one.
			/// </summary>
			public bool ChangeLastPrice(double updatedPrice) {
				int idx	= Count - 1;
				if (idx < 0) return false;

				if (Value.IsSoftEqual(myInPrices[idx],updatedPrice)) return false;

				myInPrices[idx]	= updatedPrice;
				if(myResult!=null) {
					double prev		= myResult[idx];
					myResult[idx]	= calculateAt(idx);
					return !Value.IsSoftEqual(myResult[idx],prev);
				}else {
					return true;
				}
			}

			public IList<double> Prices {
				get { return myInPrices; }
				set { SetPrices(value); }
			}
			public IList<double> Result {
				get {
					if (myResult == null) {
						calculate();
					}
					return myResult;
				}
			}
			public double ResultAt(int index) {
				// Index 0 has no earlier price, so it is always NaN, matching the first entry of
				// the full list.
				if (index <= 0 || index >= Count) {
					return Double.NaN;
				}
				if (myResult != null) {
					return myResult[index];
				}
				return CalcSingle(myInPrices[index], findPrevFor(index));				
			}
			private double findPrevFor(int index) {
				for (int ix = index - 1; ix >= 0; ix--) {
					double val	= myInPrices[ix];
					if(!Double.IsNaN(val)) return val;
				}
				return Double.NaN;
			}
			private double calculateAt(int index) {
				if (index <= 0 || index >= Count) {
					return Double.NaN;
				}
				return CalcSingle(myInPrices[index], findPrevFor(index));
			}

			private void calculate() {
				if (myResult == null) {
					myResult = new List<double>(Count);
				} else {
					myResult.Clear();
					if (Count > 0) {
						myResult.Capacity	= Count;
					}
				}

				if (myInPrices == null || myInPrices.Count == 0) {
					return;
				}
				// Example: prices 100, NaN, 110 give NaN, NaN, ln(110/100) ≈ 0.0953, because a NaN
				// price is never used as the predecessor.
				double prev	= Double.NaN;
				foreach (double val in myInPrices) {
					myResult.Add(CalcSingle(val, prev));
					if (!Double.IsNaN(val)) {
						prev	= val;
					}
				}
			}

			static public double CalcSingle(double curPrice, double prevPrice) {
				if (double.IsNaN(curPrice) || double.IsNaN(prevPrice)) return double.NaN;

				return Math.Log(curPrice/prevPrice);
			}
			static public IList<double> CalcList(IList<double> prices) {
				PriceChgFactorCalc calc	= new PriceChgFactorCalc(prices);
				return calc.Result;
			}
			static public double CalcAt(IList<double> prices, int index) {
				PriceChgFactorCalc calc	= new PriceChgFactorCalc(prices);
				return calc.ResultAt(index);
			}
		}
		public struct StdDevCalc {
			IList<double>						myInVals;
			private List<double>				myResult;
			double								myMultiplier;
			int									myMACount;
			bool								myIsFullPopulation;
			bool								myIncludeIncomplete;
			public void Init(IList<double> vals, int maCount, bool isFullPopulation, bool includeIncomplete, double multiplier) {
				myInVals			= vals;
				myMultiplier		= multiplier;
				myMACount			= maCount;
				myIsFullPopulation	= isFullPopulation;
				myIncludeIncomplete	= includeIncomplete;
				myResult			= null;
			}

			public int Count {
				get {
					if (myInVals == null) {
						return 0;
					}
					return myInVals.Count;
				}
			}
			public IList<double> InValues {
				get { return myInVals; }
				set {
					myInVals = value;
					myResult = null;
				}
			}
			public IList<double> Result {
				get {
					if (myResult == null) {
						calculate();
					}
					return myResult;
				}
			}
			public double ResultAt(int index) {
				if (index < 0 || index >= Count) {
					return Double.NaN;
				}
				if (myResult != null) {
					return myResult[index];
				}
				if (myIsFullPopulation) {
					return calcPopulationStdDevAt(index);
				}
				return calcSampleStdDevAt(index);
			}

			/// <summary>
			/// Averages the last myMACount non-NaN values at or before index, so NaNs in between
			/// stretch the window over more positions; yields NaN when no such values exist, or
			/// when fewer than myMACount exist and incomplete windows are excluded.
			/// </summary>
			private double calcBackAvgAt(int index) {
				double	sum	= 0;
				int		cnt	= 0;
				for (int ix = index; ix >= 0; ix--) {
					double val	= myInVals[ix];
					if(!Double.IsNaN(val)) {
						sum						+= val;
						cnt++;
						if (cnt >= myMACount) {
							break;
						}
					}
				}
				if (cnt == 0) {
					return Double.NaN;
				}
				if (cnt < myMACount) {
					if (!myIncludeIncomplete) {
						return Double.NaN;
					}
				}
				return sum/cnt;
			}
			private double calcSampleStdDevAt(int index) {
				double	val	= myInVals[index];
				// invalid
				if (Double.IsNaN(val)) {
					return Double.NaN;
				}
				// The window completeness rule for the sample path is applied here through
				// calcBackAvgAt; the loop below then walks the same values again.
				double avg	= calcBackAvgAt(index);
				// invalid
				if (Double.IsNaN(avg)) {
					return Double.NaN;
				}

				double sum	= 0;
				int count	= 0;
				for (int ix = index; ix >= 0; ix--) {
					if (count >= myMACount) {
						break;
					}
					val	= myInVals[ix];
					if(!Double.IsNaN(val)) {
						count++;

						double diff = val - avg;
						sum			+= diff*diff;
					}
				}
				// A single value has no spread, so this returns 0 unscaled rather than dividing by
				// zero.
				if (count == 1) {
					return 0;
				}
				// Example with myMACount 2 and values 0.01, 0.03: mean 0.02, squared deviations
				// sum to 0.0002, sqrt(0.0002/1) ≈ 0.01414, times 15.87 ≈ 0.2245.
				return Math.Sqrt(sum/(count-1))*myMultiplier;
			}
			/// <summary>
			/// Root mean square of the window values with no mean subtracted; for 0.01 and 0.03 it
			/// is sqrt(0.001/2) ≈ 0.02236, times 15.87 ≈ 0.355.
			/// </summary>
			private double calcPopulationStdDevAt(int index) {
				double val	= myInVals[index];
				// invalid
				if (Double.IsNaN(val)) {
					return Double.NaN;
				}

				double sum	= 0;
				int count	= 0;
				for (int ix = index; ix >= 0; ix--) {
					if (count >= myMACount) {
						break;
					}
					val	= myInVals[ix];
					if(!Double.IsNaN(val)) {
						count++;

						sum			+= val*val;
					}
				}
				if (count < myMACount) {
					if (!myIncludeIncomplete) {
						return Double.NaN;
					}
				}
				return Math.Sqrt(sum/count)*myMultiplier;
			}
			private void calcSampleStdDevList() {
				for (int ix = 0; ix < myInVals.Count; ix++) {
					double val	= calcSampleStdDevAt(ix);
					myResult.Add(val);
				}
			}
			private void calcPopulationStdDevList() {
				for (int ix = 0; ix < myInVals.Count; ix++) {
					double val	= calcPopulationStdDevAt(ix);
					myResult.Add(val);
				}
			}
			/// <summary>
			/// Each position rescans its own window backwards, so building the list repeats work
			/// roughly Count times the window length.
			/// </summary>
			private void calculate() {
				if (myResult == null) {
					myResult = new List<double>(Count);
				} else {
					myResult.Clear();
					myResult.Capacity	= Count;
				}
				if (Count == 0) {
					return;
				}
				if (myIsFullPopulation) {
					calcPopulationStdDevList();
				}else {
					calcSampleStdDevList();
				}
			}
			/// <summary>
			/// One-shot helpers that build a temporary calculator; CalcAt skips the cached list and
			/// computes only valIndex.
			/// </summary>
			static public IList<double> CalcList(IList<double> vals, int movAvgCount, bool isFullPopulation, bool includeIncomplete, double multiplier) {
				StdDevCalc calc	= new StdDevCalc();
				calc.Init(vals, movAvgCount, isFullPopulation, includeIncomplete, multiplier);
				return calc.Result;
			}
			static public double CalcAt(int valIndex, IList<double> vals, int movAvgCount, bool isFullPopulation, bool includeIncomplete, double multiplier) {
				StdDevCalc calc	= new StdDevCalc();
				calc.Init(vals, movAvgCount, isFullPopulation, includeIncomplete, multiplier);
				return calc.ResultAt(valIndex);
			}
		}
	}
}

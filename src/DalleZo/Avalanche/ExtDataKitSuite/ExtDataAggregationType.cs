/*
 * Defines a closed set of three aggregation kinds, each pairing a display name with a time-series
 * AggregationType and the ExtDataColumnSet expected for that kind of data. Callers look up a kind
 * by its stored name string through Find. The parser uses the Is* flags to choose the record class
 * and the collection flags.
 */
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Changes the appropriate strictness in validating columns according to the aggregation type of incoming data.
	/// </summary>
	public class ExtDataAggregationType
	{
		public static readonly ExtDataAggregationType Tick = new ExtDataAggregationType("Tick", AggregationType.Tick, ExtDataColumn.AllTick);
		public static readonly ExtDataAggregationType Intraday = new ExtDataAggregationType("Intraday", AggregationType.Intraday, ExtDataColumn.AllIntraday);
		public static readonly ExtDataAggregationType DailyOrGreater = new ExtDataAggregationType("Daily or Greater", AggregationType.Daily, ExtDataColumn.AllDWM);

		/// <summary>
		/// The order here fixes both the order of AllNames and the search order of Find.
		/// </summary>
		public static readonly ExtDataAggregationType[] All = new ExtDataAggregationType[] {
			Tick, Intraday, DailyOrGreater
		};

		public static ExtDataAggregationType Default { get { return DailyOrGreater; } }

		public static string[] AllNames {
			get {
				string[] ret = new string[All.Length];
				for(int i = 0; i < ret.Length; i++)
					ret[i] = All[i].Name;
				return ret;
			}
		}

		public static string DefaultName { get { return Default.Name; } }

		private string myName;
		private AggregationType myAggregationType;
		private ExtDataColumnSet myColumnSet;

		/// <summary>
		/// The constructor is private, so the three static instances are the only values and
		/// reference comparison between them is enough.
		/// </summary>
		private ExtDataAggregationType(string name, AggregationType aggType, ExtDataColumnSet colSet)
		{
			myName = name;
			myAggregationType = aggType;
			myColumnSet = colSet;
		}

		public string Name { get { return myName; } }
		public AggregationType AggregationType { get { return myAggregationType; } }
		public ExtDataColumnSet ColumnSet { get { return myColumnSet; } }
		public bool IsTick { get { return myAggregationType == AggregationType.Tick; } }
		public bool IsIntraday { get { return myAggregationType == AggregationType.Intraday; } }
		/// <summary>
		/// True for any kind that is neither Tick nor Intraday, which among the three instances
		/// means only DailyOrGreater.
		/// </summary>
		public bool IsDailyOrGreater { get { return !(IsTick || IsIntraday); } }

		/// <summary>
		/// Matches Name exactly and case-sensitively, so "daily or greater" finds nothing and
		/// yields defaultValue, which is null if the caller passes null.
		/// </summary>
		public static ExtDataAggregationType Find(string name, ExtDataAggregationType defaultValue)
		{
			foreach (var item in All)
				if (item.Name == name)
					return item;
			return defaultValue;
		}
	}
}

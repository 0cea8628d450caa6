using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Names a series of historical data and the aggregation it is kept in: ticks or daily bars.
	/// </summary>
	public class HistoricalTimeSeries
	{
		private HistoricalTimeSeries(string name, AggregationType aggregationType)
		{
			myName = name;
			myAggregationType = aggregationType;
		}

		public static HistoricalTimeSeries NewTickTick(string name)
		{
			return new HistoricalTimeSeries(name, AggregationType.Tick);
		}

		public static HistoricalTimeSeries NewDailyBars(string name)
		{
			return new HistoricalTimeSeries(name, AggregationType.Daily);
		}

		public string Name { get { return myName; } }
		public AggregationType AggregationType { get { return myAggregationType; } }

		private string myName;
		private AggregationType myAggregationType;
	}
}

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using System.Threading;
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Tests
{
	public class DataTest
	{
		public delegate bool Flag();

		protected string DefaultSymbol = "CL 1!";
		Kit myKit;
		TimeSeries myDefaultSeries;

		public Kit Kit
		{
			get { return myKit; }
			set { myKit = value; }
		}
		protected TimeSeries DefaultSeries
		{
			get
			{
				// Created on first use, so Kit must be set beforehand.
				if (myDefaultSeries == null) {
					myDefaultSeries = CreateTimeSeries(DefaultSymbol);
				}
				return myDefaultSeries;
			}
		}

		/// <summary>
		/// Create a time series for symbol given. It doesnt add the timeseries to the chart, 
		/// use TestUtility.CreateTimeSeries() for that.
		/// </summary>
		protected virtual TimeSeries CreateTimeSeries(string symbol, TimeSeriesProperties props)
		{
			// Kit must implement TimeSeriesFacet; otherwise the cast gives null and the call
			// throws.
			return (Kit as TimeSeriesFacet).GetTimeSeriesFor(new SymbolName(symbol), props);
		}

		/// <summary>
		/// Create a time series for symbol given. It doesnt add the timeseries to the chart, 
		/// use TestUtility.CreateTimeSeries() for that.
		/// </summary>
		protected virtual TimeSeries CreateTimeSeries(string symbol)
		{
			return CreateTimeSeries(symbol, new SimpleTimeSeriesProperties(Aggregation.Daily));
		}

		/// <summary>
		/// Polls every 100 ms and gives up silently, so callers must check the condition again. The
		/// limit is tested only after a sleep: a 250 ms limit returns after about 300 ms.
		/// </summary>
		protected void WaitUntil(Flag flag, int expiryInMs)
		{
			int ms = 0, sleepInMs = 100;

			while (!flag()) {
				if (ms > expiryInMs) {
					return;
				}
				

				// process pending events is needed for os to be able to process
				// posting and other events
				Application.DoEvents();
				Thread.Sleep(sleepInMs);

				ms += sleepInMs;
			}
		}
	}
}

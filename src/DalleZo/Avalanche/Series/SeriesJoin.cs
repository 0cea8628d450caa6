/*
 * Walks two time series side by side in time order, calling an overridable per-bar hook at each
 * merged time step. The hook does nothing by default, so a subclass supplies the per-bar work.
 * Private static helpers exercise series iterators, fields and composite series against a kit.
 * UnitTest runs only one of those helpers.
 */
using System;
using System.Windows.Forms;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Series
{
	using DalleZo.Avalanche.TimeSeriesSuite.Utilities;

	#region SeriesRecord
	public class SeriesRecord
	{
	}
	#endregion

	#region SeriesJoin
	public class SeriesJoin
	{
		/// <summary>
		/// The two series are stored as given; Iterate reads them on each call.
		/// </summary>
		public SeriesJoin(TimeSeries ts1, TimeSeries ts2)
		{
			myTs1=ts1;
			myTs2=ts2;
		}
		/// <summary>
		/// Returns how many times procBar ran. Both iterators start at the last point at or before
		/// dtFrom. Each step advances whichever iterator is behind, or both when their times are
		/// equal, so the walk moves forward in merged time order. For example, it1 at 10:00 and it2
		/// at 10:10 advance only it1. The walk stops at dtTo or when either series runs out of
		/// points.
		/// </summary>
		public int Iterate(DateTime dtFrom, DateTime dtTo)
		{
			int	cnt=0;

			DateTime	dt1first=myTs1.FirstTime;
			DateTime	dt1last=myTs1.LastTime;

			DateTime	dt2first=myTs2.FirstTime;
			DateTime	dt2last=myTs2.LastTime;

			TimeSeriesIterator	it1=myTs1.GetSmallerOrEqualIterator(dtFrom);
			TimeSeriesIterator	it2=myTs2.GetSmallerOrEqualIterator(dtFrom);

			for(DateTime	dt=dtFrom; dt<dtTo;)
			{
				DateTime	dt1=it1.Time;
				DateTime	dt2=it2.Time;
				// The first call gets dtFrom itself, while later calls get the later of the two
				// iterator times.
				procBar(dt, it1, it2);
				cnt++;
				if(dt1<=dt2 && !it1.Increment()) break;
				if(dt2<=dt1 && !it2.Increment()) break;
				// The next bar time is the later of the two positions, so a series that lags
				// repeats its older point.
				dt=it1.Time<it2.Time ? it2.Time : it1.Time;
			}

			return cnt;
		}
		/// <summary>
		/// Per-bar hook for subclasses. dtBarTime may be later than the point an iterator currently
		/// sits on.
		/// </summary>
		protected virtual void procBar(DateTime dtBarTime, TimeSeriesIterator it1, TimeSeriesIterator it2)
		{
		}

		/// <summary>
		/// Advances a single iterator from dtFrom until cnt is exceeded or the series ends.
		/// </summary>
		private static void iterate(TimeSeries ts, DateTime dtFrom, int cnt)
		{
			TimeSeriesIterator	it=ts.GetSmallerOrEqualIterator(dtFrom);

			int	idx=0;
			while(it.Increment())
			{
				if(++idx>cnt) break;
			}
		}

		private static void iterate3(
			TimeSeries ts1, TimeSeries ts2, TimeSeries ts3,
			DateTime dtFrom, int cnt)
		{
			TimeSeriesIterator	it1=ts1.GetSmallerOrEqualIterator(dtFrom);
			TimeSeriesIterator	it2=ts2.GetSmallerOrEqualIterator(dtFrom);
			TimeSeriesIterator	it3=ts3.GetSmallerOrEqualIterator(dtFrom);

			int	idx=0;
			// The && short-circuits, so once one iterator fails, the ones after it are not
			// advanced.
			while(it1.Increment() && it2.Increment() && it3.Increment())
			{
				if(++idx>cnt) break;
				string	s1=it1.Time.ToShortTimeString()+"\t|"+
					it2.Time.ToShortTimeString()+"\t|"+
					it3.Time.ToShortTimeString();
			}
		}

		private static void iterateFields(TimeSeries ts, string name)
		{
			FieldCollection	fieldCollection=ts;
			foreach(TimeSeriesField field in fieldCollection.Fields)
			{
			}
		}

		/// <summary>
		/// Loads two 10-minute series, combines them into a composite, and walks all three from ten
		/// days back. The reference counts are then released in reverse order of acquisition.
		/// </summary>
		private static void testTS1(Kit kit)
		{
			SymbolName	sn1=new SymbolName("NG F3");
			SymbolName	sn2=new SymbolName("NG F3P3700");
			TimeSeriesFacet	tsKit=kit as TimeSeriesFacet;
			SimpleTimeSeriesProperties	timeSeriesProperties=
				new SimpleTimeSeriesProperties(Aggregation.Intraday10min);

			TimeSeries	ts1=tsKit.GetTimeSeriesFor(sn1, timeSeriesProperties);
			TimeSeries	ts2=tsKit.GetTimeSeriesFor(sn2, timeSeriesProperties);
			CompositeSeries	comp=new CompositeSeries(ts2, ts1);

			DateTime	dt=DateTime.Now.AddDays(-10);
			iterateFields(ts1, sn1.ToString());
			iterateFields(ts2, sn2.ToString());
			iterateFields(comp, "Composite");
			iterate3(ts1, ts2, comp, dt, 100);

			comp.DecrementRefCount();
			ts2.DecrementRefCount();
			ts1.DecrementRefCount();
		}
		/// <summary>
		/// Asks for a symbol, shows its time range, then walks its series from one day back.
		/// </summary>
		private static void testTS(Kit kit)
		{
			string	symTxt="NG F3";
			InputBox.Execute("SeriesJoin test", "Symbol", ref symTxt);

			SymbolName	symName=new SymbolName(symTxt);
			TimeSeriesFacet	tsKit=kit as TimeSeriesFacet;
			SimpleTimeSeriesProperties	timeSeriesProperties=
				new SimpleTimeSeriesProperties(Aggregation.Intraday10min);
			TimeSeries	ts=tsKit.GetTimeSeriesFor(symName, timeSeriesProperties);

			DateTime	dt1=ts.FirstTime;
			DateTime	dt2=ts.LastTime;

			string	s=symName.ToString()+" time range: "+
				dt1.ToString()+" - "+dt2.ToString();
			MessageBox.Show(s, "testTS");

			iterate(ts, DateTime.Now.AddDays(-1), 100);

			ts.DecrementRefCount();
		}
		public static void UnitTest(Kit kit)
		{
			testTS1(kit);
		}

		private	TimeSeries myTs1;
		private	TimeSeries myTs2;
	}
	#endregion
}

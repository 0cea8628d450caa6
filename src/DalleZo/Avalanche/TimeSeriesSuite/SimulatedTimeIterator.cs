using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// A time iterator over times made up by a TimeTraverser rather than read from stored bars,
	/// for timelines that have no data of their own. When an IteratorVersion is given, the
	/// iterator may only be used while the version it started with is current.
	/// </summary>
	public class SimulatedTimeIterator : TimeIterator
	{
		private readonly TimeTraverser myTraverser;
		private readonly IteratorVersion myIteratorVersion;
		private readonly int myVersion;
		private DateTime myTime;
		private int myCookie;

		public SimulatedTimeIterator(DateTime t, TimeTraverser traverser)
			: this(t, traverser, null)
		{
		}

		/// <summary>
		/// Starts at the latest time of the traverser at or before t.
		/// </summary>
		public SimulatedTimeIterator(DateTime t, TimeTraverser traverser, IteratorVersion iteratorVersion)
		{
			Param.check(traverser != null);
			myTraverser = traverser;
			myIteratorVersion = iteratorVersion;
			myVersion = iteratorVersion != null ? iteratorVersion.Version : 0;
			myCookie = traverser.SetToSmallerOrEqualTime(out myTime, t);
		}

		private SimulatedTimeIterator(SimulatedTimeIterator other)
		{
			myTraverser = other.myTraverser;
			myIteratorVersion = other.myIteratorVersion;
			myVersion = other.myVersion;
			myTime = other.myTime;
			myCookie = other.myCookie;
		}

		public void Increment()
		{
			CheckVersion();
			myTraverser.Increment(ref myTime, ref myCookie);
		}

		public void Decrement()
		{
			CheckVersion();
			myTraverser.Decrement(ref myTime, ref myCookie);
		}

		public DateTime Time
		{
			get { return myTime; }
		}

		public TimeIterator MakeCopy()
		{
			return new SimulatedTimeIterator(this);
		}

		private void CheckVersion()
		{
			if (myIteratorVersion != null)
				Param.check(myIteratorVersion.Version == myVersion);
		}

		/// <summary>
		/// The sessions assumed for a timeline that has none: each whole day of the week.
		/// </summary>
		public static CanonicalSession[] GetDefaultSessions()
		{
			return CanonicalSession.DEFAULT_TRADING_SESSIONS;
		}

		/// <summary>
		/// An iterator over the bar times of the aggregation without any data: whole minutes for
		/// tick series, intraday bars over the default sessions, weekdays for daily bars, Fridays
		/// for weekly bars and first days of months for longer bars.
		/// </summary>
		public static SimulatedTimeIterator NewDefaultIteratorForAggregation(DateTime d, Aggregation ag)
		{
			TimeTraverser traverser;
			switch (ag.AggregationType)
			{
				case AggregationType.Intraday:
					traverser = new IntradayTraverser(ag.IntradayMinutes, GetDefaultSessions(), null, new TimeSpan(0));
					break;
				case AggregationType.Daily:
					traverser = new DayTraverser(DayOfWeek.Monday, DayOfWeek.Friday);
					break;
				case AggregationType.Weekly:
					traverser = new DayTraverser(DayOfWeek.Friday, DayOfWeek.Friday);
					break;
				case AggregationType.Monthly:
					traverser = new MonthTraverser(1);
					break;
				case AggregationType.Quarterly:
					traverser = new MonthTraverser(3);
					break;
				case AggregationType.Semiannually:
					traverser = new MonthTraverser(6);
					break;
				case AggregationType.Annually:
					traverser = new MonthTraverser(12);
					break;
				default:
					traverser = new TickTraverser(new NoTicks());
					break;
			}
			return new SimulatedTimeIterator(d, traverser);
		}

		/// <summary>
		/// Without ticks the tick traverser steps whole minutes.
		/// </summary>
		private class NoTicks : TickTraverserDataSupplier
		{
			public int GetBarCount()
			{
				return 0;
			}

			public DateTime GetDateTimeOf(int bar)
			{
				throw new ArgumentOutOfRangeException("bar");
			}
		}
	}
}

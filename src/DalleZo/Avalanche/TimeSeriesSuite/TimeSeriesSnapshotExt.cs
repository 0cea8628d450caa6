/*
 * Wraps a time series snapshot so its window can be widened while the data already loaded stays in
 * use: a tail snapshot grows by count, a range snapshot by moving its start earlier. Widening
 * requests a second snapshot from the facet and keeps serving data from the current one. When the
 * pending snapshot raises a status change, the handler disposes the current one and promotes the
 * pending one. Status reads prefer the pending snapshot while it is downloading, and every
 * forwarded event names this wrapper as its source.
 */
using System;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	public class TimeSeriesSnapshotExt : TimeSeriesSnapshot
	{
		/// <summary>
		/// Subscribers are held here rather than on the wrapped snapshots, so they stay attached
		/// across swaps.
		/// </summary>
		private StatusChanged myStatusChanged;
		private TimeSeriesSnapshotFacet myFacet;
		private TimeSeriesSnapshot mySnapshot;
		private TimeSeriesSnapshot myNextSnapshot;
		private DateTime myFrom = DateTime.MinValue;
		private DateTime myTo = DateTime.MinValue;
		private bool myIsTail;
		private int myCount;

		public TimeSeriesSnapshotExt(TimeSeriesSnapshotFacet tssFacet, SymbolName symbol, Aggregation aggregation,
			int count)
		{
			myFacet = tssFacet;
			myIsTail = true;
			myCount = count;
			mySnapshot = myFacet.GetTail(symbol, aggregation, count);
			mySnapshot.StatusChangedEvent += OnStatusChangedEvent;
		}

		public TimeSeriesSnapshotExt(TimeSeriesSnapshotFacet tssFacet, SymbolName symbol, Aggregation aggregation,
			DateTime from, DateTime to)
		{
			myFacet = tssFacet;
			myIsTail = false;
			myFrom = from;
			myTo = to;
			mySnapshot = myFacet.GetRange(symbol, aggregation, from, to);
			mySnapshot.StatusChangedEvent += OnStatusChangedEvent;
		}

		public void Dispose()
		{
			if (mySnapshot != null)
			{
				mySnapshot.StatusChangedEvent -= OnStatusChangedEvent;
				mySnapshot.Dispose();
				mySnapshot = null;

			}
			if (myNextSnapshot != null)
			{
				myNextSnapshot.StatusChangedEvent -= OnStatusChangedEvent;
				myNextSnapshot.Dispose();
				myNextSnapshot = null;
			}
		}

		/// <summary>
		/// Acts only on tail wrappers. Example: created with count 100, ExtendCount(50) requests a
		/// tail of 150; calling ExtendCount(50) again before that arrives disposes the pending
		/// request and asks for 200.
		/// </summary>
		public void ExtendCount(int addToCount)
		{
			if (!myIsTail)
				return;

			myCount += addToCount;

			if (myNextSnapshot != null)
			{
				myNextSnapshot.StatusChangedEvent -= OnStatusChangedEvent;
				myNextSnapshot.Dispose();
				myNextSnapshot = null;
			}
			else
			{
				// With no request pending, the current snapshot stops forwarding events here, so
				// only the new snapshot's events reach subscribers until the swap.
				mySnapshot.StatusChangedEvent -= OnStatusChangedEvent;
			}
			myNextSnapshot = myFacet.GetTail(mySnapshot.SymbolName, mySnapshot.Aggregation, myCount);
			myNextSnapshot.StatusChangedEvent += OnStatusChangedEvent;
			// Subscribers are notified now; the current snapshot stays in use until the new one
			// raises its own status change.
			OnStatusChangedEvent(mySnapshot);
		}

		public void ExtendFrom(int dayCount)
		{
			if (myIsTail)
				return;

			// Acts only on range wrappers: a dayCount of 30 moves the start 30 days earlier while
			// the end stays fixed, and a negative count moves it later.
			myFrom = myFrom.AddDays(-dayCount);

			if (myNextSnapshot != null)
			{
				myNextSnapshot.StatusChangedEvent -= OnStatusChangedEvent;
				myNextSnapshot.Dispose();
				myNextSnapshot = null;
			}
			else
			{
				mySnapshot.StatusChangedEvent -= OnStatusChangedEvent;
			}
			myNextSnapshot = myFacet.GetRange(mySnapshot.SymbolName, mySnapshot.Aggregation, myFrom, myTo);
			myNextSnapshot.StatusChangedEvent += OnStatusChangedEvent;
			OnStatusChangedEvent(mySnapshot);
		}
		#region TimeSeriesSnapshot Member

		public SymbolName SymbolName
		{
			get { return mySnapshot.SymbolName; }
		}

		public Aggregation Aggregation
		{
			get { return mySnapshot.Aggregation; }
		}

		public TimeSeriesField[] Fields
		{
			get { return mySnapshot.Fields; }
		}

		public int Count
		{
			get { return mySnapshot.Count; }
		}

		public object ReadField(int index, TimeSeriesField field)
		{
			return mySnapshot.ReadField(index, field);
		}

		public FormatDefinition FormatDefinition
		{
			get { return mySnapshot.FormatDefinition; }
		}

		public TimeSpan GetOffsetFromUTC(DateTime t)
		{
			return mySnapshot.GetOffsetFromUTC(t);
		}
		#endregion
		#region StatusSource Member

		public StatusCode StatusCode
		{
			get
			{
				// Data members keep reading mySnapshot, so during a download the status reflects
				// the pending request while Count and ReadField still describe the old window.
				StatusSource src = (myNextSnapshot != null && myNextSnapshot.StatusCode == StatusCode.Downloading)
					? myNextSnapshot : mySnapshot;
				return src.StatusCode;
			}
		}

		public StatusDescription StatusDescription
		{
			get
			{
				StatusSource src = (myNextSnapshot != null && myNextSnapshot.StatusCode == StatusCode.Downloading)
					? myNextSnapshot : mySnapshot;
				return src.StatusDescription;
			}
		}

		public event StatusChanged StatusChangedEvent
		{
			add { myStatusChanged += value; }
			remove { myStatusChanged -= value; }
		}
		#endregion
		#region Event handler

		private void OnStatusChangedEvent(StatusSource source)
		{
			// A change raised by the current snapshot, including the direct calls from the extend
			// methods, only notifies subscribers and never swaps.
			if (myNextSnapshot != null && ReferenceEquals(source, myNextSnapshot))
			{
				mySnapshot.Dispose();
				mySnapshot = myNextSnapshot;
				myNextSnapshot = null;
			}

			if (myStatusChanged != null)
				myStatusChanged(this);
		}

		#endregion
	}
}

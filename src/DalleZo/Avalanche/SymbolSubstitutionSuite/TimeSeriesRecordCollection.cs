/*
 * Keeps one TimeSeriesRecord per TimeSeriesProperties for a single expression, creating it on
 * first request and adding a count to its series on repeats. Rebuild and RebuildError retarget
 * every stored record at a new expression or an error. When a stored series is disposed, its
 * record is removed and disposed, and ZeroCount fires once the table is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.SymbolSubstitutionSuite
{
	// an internal class
	//
	internal class TimeSeriesRecordCollection
	{
		/// <summary>
		/// Lookup uses the Hashtable's hashing of TimeSeriesProperties, so two property objects
		/// share a series only if they compare equal.
		/// </summary>
		public TimeSeries Get(TimeSeriesProperties tsProps, Kit kit, string expr)
		{
			TimeSeriesRecord tsRecord = Find(tsProps);
			if (tsRecord == null)
				tsRecord = Add(tsProps, kit, expr);
			else
				tsRecord.TimeSeries.IncrementRefCount();

			return (tsRecord == null) ? null : tsRecord.TimeSeries;
		}

		public TimeSeries GetError(TimeSeriesProperties tsProps, string expr, string errDesc)
		{
			TimeSeriesRecord tsRecord = Find(tsProps);
			if (tsRecord == null)
				tsRecord = AddError(tsProps, expr, errDesc);
			else
				tsRecord.TimeSeries.IncrementRefCount();

			return (tsRecord == null) ? null : tsRecord.TimeSeries;
		}

		public void Rebuild(Kit kit, string expr)
		{
			foreach (TimeSeriesRecord tsRecord in myRecords.Values)
				tsRecord.SetExpression(kit, expr);
		}

		public void RebuildError(string expr, string errDesc)
		{
			foreach (TimeSeriesRecord tsRecord in myRecords.Values)
				tsRecord.SetError(expr, errDesc);
		}

		public bool Contains(TimeSeriesProperties tsProps)
		{
			return myRecords.Contains(tsProps);
		}

		public int Count
		{
			get { return myRecords.Count; }
		}

		TimeSeriesRecord Add(TimeSeriesProperties tsProps, Kit kit, string expr)
		{
			TimeSeriesRecord tsRecord = new TimeSeriesRecord(tsProps, kit, expr);
			tsRecord.TimeSeries.Disposed += new RefCountedDisposed(TimeSeries_Disposed);
			myRecords.Add(tsProps, tsRecord);

			return tsRecord;
		}

		TimeSeriesRecord AddError(TimeSeriesProperties tsProps, string expr, string errDesc)
		{
			TimeSeriesRecord tsRecord = new TimeSeriesRecord(tsProps, expr, errDesc);
			tsRecord.TimeSeries.Disposed += new RefCountedDisposed(TimeSeries_Disposed);
			myRecords.Add(tsProps, tsRecord);
			return tsRecord;
		}

		TimeSeriesRecord Find(TimeSeriesProperties tsProps)
		{
			return myRecords[tsProps] as TimeSeriesRecord;
		}

		/// <summary>
		/// Linear scan comparing with Equals, used because the disposal callback only has the
		/// series, not its key.
		/// </summary>
		TimeSeriesRecord Find(TimeSeries ts)
		{
			foreach (TimeSeriesRecord tsRecord in myRecords.Values)
				if (tsRecord.TimeSeries.Equals(ts))
					return tsRecord;

			return null;
		}

		private void TimeSeries_Disposed(RefCounted obj)
		{
			TimeSeries ts = obj as TimeSeries;
			TimeSeriesRecord foundRecord = Find(ts);
			myRecords.Remove(foundRecord.TimeSeriesProperties);
			foundRecord.Dispose();

			// SSInfoRecord listens for this to drop the collection and re-check its own count.
			if (Count == 0 && ZeroCount != null)
				ZeroCount(this);
		}

		internal event TimeSeriesRecordCollectionEvent ZeroCount;
		private Hashtable myRecords = new Hashtable();
	}
}

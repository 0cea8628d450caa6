/*
 * Stores time-series bars ordered by their date, one bar per date, and passes change brackets and
 * field renames on to every bar. Lookups find the bar at or before a given time, and indexing and
 * enumeration follow ascending date order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ZEDataTimeSeriesBarsCollection : IEnumerable<ZEDataTimeSeriesBar>
	{
		public ZEDataTimeSeriesBarsCollection()
		{
			myRecords = new SortedList<DateTime, ZEDataTimeSeriesBar>();
		}

		private SortedList<DateTime, ZEDataTimeSeriesBar> myRecords { get; set; }

		public void StartChange()
		{
			foreach(ZEDataTimeSeriesBar bar in myRecords.Values)
				bar.StartChange();
		}

		public void EndChange()
		{
			foreach(ZEDataTimeSeriesBar bar in myRecords.Values)
				bar.EndChange();
		}

		/// <summary>
		/// Stops at the first bar that rejects the change and returns false, leaving bars earlier
		/// in date order already changed.
		/// </summary>
		public bool ChangeField(TimeSeriesField newField, TimeSeriesField oldField)
		{
			foreach(ZEDataTimeSeriesBar bar in myRecords.Values)
				if(!bar.ChangeField(newField, oldField))
					return false;

			return true;
		}

		/// <summary>
		/// An exact date returns its own index; otherwise the latest earlier date is used. For
		/// example, with dates 1, 3 and 5, a query for 4 gives index 1, and a query for 0 also
		/// gives 0, the first bar.
		/// </summary>
		public int GetIndexForEqualOrLesserDate(DateTime dateTime)
		{
			int index = myRecords.IndexOfKey(dateTime);
			if(index == -1)
			{
				index = SearchIndex(dateTime);
			}

			return index;
		}

		private int SearchIndex(DateTime dateTime)
		{
			var dates = from d in myRecords.Keys where(d <= dateTime) select d;
			List<DateTime> lessDates=dates.ToList();
			if(lessDates.Count==0)
			{
				return 0;
			}
			DateTime maxDate = lessDates.Max();
			int maxIndex = myRecords.IndexOfKey(maxDate);

			return maxIndex;
		}
		/// <summary>
		/// A bar whose date is already present is not stored, and false is returned.
		/// </summary>
		public bool Add(ZEDataTimeSeriesBar record)
		{
			DateTime key = record.GetDateTime();
			if(!myRecords.ContainsKey(key))
			{
				myRecords.Add(key, record);
				return true;
			}
			
			return false;
		}

		public ZEDataTimeSeriesBar First
		{
			get { return myRecords == null ? null : myRecords.Values.FirstOrDefault(); }
		}

		public ZEDataTimeSeriesBar Last
		{
			get { return myRecords == null ? null : myRecords.Values.LastOrDefault(); }
		}

		public int Count
		{
			get { return myRecords.Count; }
		}

		private List<ZEDataTimeSeriesBar> recordList
		{
			get { return myRecords.Values.ToList(); }
		}

		public ZEDataTimeSeriesBar this[int index]
		{
			get
			{
				ZEDataTimeSeriesBar bar = myRecords.Values.ElementAt(index);
				return bar;
			}
		}

		/// <summary>
		/// Enumerates a copied list, so adding bars during enumeration does not disturb the loop.
		/// </summary>
		public IEnumerator<ZEDataTimeSeriesBar> GetEnumerator()
		{
			return recordList.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
